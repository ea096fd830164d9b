/*
 * Holds a byte identifier and a message text, both settable after construction.
 */
namespace PRL0HA216V2
{
	public class Fault
	{
		public byte ID { get; set; }

		public string Message { get; set; }

		public Fault(byte ID, string Message)
		{
			this.ID = ID;
			this.Message = Message;
		}
	}
}
