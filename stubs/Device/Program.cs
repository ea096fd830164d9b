// Stand-in for the terminal (a device): runs Terminal on the device end of a serial line and
// passes it the control lines typed on standard input.
// Usage: Device PORT ADDRESS VERSION, the address in decimal or as 0x followed by hex digits.
namespace PRL0HA216V2.Device
{
	using System;

	public static class Program
	{
		public static void Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.WriteLine("usage: Device PORT ADDRESS VERSION");
				return;
			}
			uint address = args[1].StartsWith("0x") ? Convert.ToUInt32(args[1], 16) : uint.Parse(args[1]);
			using (Terminal terminal = new Terminal(args[0], address, byte.Parse(args[2]), Console.Out))
			{
				terminal.Start();
				Console.WriteLine("Terminal " + args[1] + " on " + args[0] + ". Lines: card NUMBER, finger FILE, sensor N on|off, button N, select N.");
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					try { terminal.Control(line); }
					catch (Exception exc) { Console.WriteLine(exc.Message); }
				}
			}
		}
	}
}
