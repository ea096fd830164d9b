/*
 * Event data carrying the template bytes returned by a GetFinger command.
 */
namespace PRL0HA216V2
{
	using System;

	public class FingerPrintEventArgs : EventArgs
	{
		public byte[] Template { get; set; }

		public FingerPrintEventArgs(byte[] Template)
		{
			this.Template = Template;
		}
	}
}
