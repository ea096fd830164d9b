/*
 * Event data naming the Button reported in a message or selection result.
 */
namespace PRL0HA216V2
{
	using System;

	public class ButtonEventArgs : EventArgs
	{
		public Button Button { get; set; }

		public ButtonEventArgs(Button Button)
		{
			this.Button = Button;
		}
	}
}
