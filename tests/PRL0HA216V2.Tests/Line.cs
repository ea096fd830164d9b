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

		private string Folder { get; set; }

		private List<SDK> Sdks { get; set; }

		public Line()
		{
			Folder = Directory.CreateTempSubdirectory().FullName;
			Port = Path.Combine(Folder, "sdk");
			string device = Path.Combine(Folder, "terminal");
			Socat = Process.Start("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + device);
			Wait(() => File.Exists(Port) && File.Exists(device));
			Printed = new StringWriter();
			Log = TextWriter.Synchronized(Printed);
			Terminal = new Terminal(device, Address, 7, Log);
			Terminal.Start();
			Events = new List<string>();
			Sdks = new List<SDK>();
		}

		/// <summary>
		/// An SDK on Port, stopped when the line is disposed.
		/// </summary>
		public SDK Sdk(uint Address = Address, string CardSourceFile = null)
		{
			SDK sdk = new SDK(Address, Port, 9600, 1, CardSourceFile);
			Sdks.Add(sdk);
			return sdk;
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
			return SpinWait.SpinUntil(Condition, 20000);
		}

		/// <summary>
		/// Deleting the folder drops socat's links, so an SDK still finishing its last command
		/// cannot reach a later line that gets the same pseudo-terminals.
		/// </summary>
		public void Dispose()
		{
			foreach (SDK sdk in Sdks) if (sdk.Enabled) sdk.Stop();
			Terminal.Dispose();
			Socat.Kill();
			Socat.WaitForExit();
			Directory.Delete(Folder, true);
		}
	}
}
