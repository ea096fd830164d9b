/*
 * Event data naming the Lock whose open state changed in a status poll.
 */
namespace PRL0HA216V2
{
	using System;

	public class LockEventArgs : EventArgs
	{
		public Lock Lock { get; set; }

		public LockEventArgs(Lock Lock)
		{
			this.Lock = Lock;
		}
	}
}
