namespace PRL0HA216V2.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Threading;
	using PRL0HA216V2.Device;

	/// <summary>
	/// A serial line made of two pseudo-terminals joined by socat, with the terminal stand-in on
	/// one end; Port is the other end, for the SDK. Events collects what the tests' handlers saw.
	/// </summary>
	internal class Line : IDisposable
	{
		public const uint Address = 0xFFFFFFFF;

		public string Port { get; private set; }

		public Terminal Terminal { get; private set; }

		public List<string> Events { get; private set; }

		private StringWriter Printed { get; set; }

		private TextWriter Log { get; set; }

		private Process Socat { get; set; }

		public Line()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			Port = Path.Combine(folder, "sdk");
			string device = Path.Combine(folder, "terminal");
			Socat = Process.Start("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + device);
			Wait(() => File.Exists(Port) && File.Exists(device));
			Printed = new StringWriter();
			Log = TextWriter.Synchronized(Printed);
			Terminal = new Terminal(device, Address, 7, Log);
			Terminal.Start();
			Events = new List<string>();
		}

		public SDK Sdk(uint Address = Address, string CardSourceFile = null)
		{
			return new SDK(Address, Port, 9600, 1, CardSourceFile);
		}

		public void Note(string Event)
		{
			lock (Events) Events.Add(Event);
		}

		public bool Saw(string Event)
		{
			return Wait(() => { lock (Events) return Events.Contains(Event); });
		}

		/// <summary>
		/// Whether the terminal printed Text.
		/// </summary>
		public bool Showed(string Text)
		{
			return Wait(() => { lock (Log) return Printed.ToString().Contains(Text); });
		}

		public static bool Wait(Func<bool> Condition)
		{
			return SpinWait.SpinUntil(Condition, 10000);
		}

		public void Dispose()
		{
			Terminal.Dispose();
			Socat.Kill();
			Socat.WaitForExit();
		}
	}
}
