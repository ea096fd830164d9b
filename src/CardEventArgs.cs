/*
 * Event data carrying a card number that matched the loaded Cards list.
 */
namespace PRL0HA216V2
{
	using System;

	public class CardEventArgs : EventArgs
	{
		public string Number { get; set; }

		public CardEventArgs(string Number)
		{
			this.Number = Number;
		}
	}
}
