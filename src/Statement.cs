/*
 * Pairs one queued command with its result and a volatile Executed flag, which callers spin on
 * while Timer1's thread sets it.
 */
namespace PRL0HA216V2
{
	internal class Statement
	{
		public ICommand Command { get; set; }

		public bool Result { get; set; }

		private volatile bool executed;

		public bool Executed { get { return executed; } set { executed = value; } }

		public Statement(ICommand Command)
		{
			this.Command = Command;
		}
	}
}
