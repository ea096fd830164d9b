/*
 * Event data reporting a queued command after it ran, with its success flag and the milliseconds
 * its Execute call took.
 */
namespace PRL0HA216V2
{
	using System;

	public class CommandEventArgs : EventArgs
	{
		public ICommand Command { get; set; }

		public bool Result { get; set; }

		public double ExecutionTime { get; set; }

		public CommandEventArgs(ICommand Command, bool Result, double ExecutionTime)
		{
			this.Command = Command;
			this.Result = Result;
			this.ExecutionTime = ExecutionTime;
		}
	}
}
