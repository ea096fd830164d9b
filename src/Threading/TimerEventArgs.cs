/*
 * Event data carrying the tick number, counted from 1, passed to each Timer Tick.
 */
namespace PRL0HA216V2.Threading
{
	using System;

	public class TimerEventArgs : EventArgs
	{
		public long Step { get; set; }

		public TimerEventArgs(long Step)
		{
			this.Step = Step;
		}
	}
}
