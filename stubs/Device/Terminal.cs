// Stand-in for the terminal (a device): it speaks the frame protocol on the device end of a
// serial line and answers each command from its own state: four locks that open for their delay
// and close again, four sensors, a screen kept busy for a box's delay, button and selection
// results, a waiting card and fingerprint, a running clock and a version given at its start.
// Control lines (card, finger, sensor, button, select) stand for what a user does at it.
namespace PRL0HA216V2.Device
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.Ports;
	using System.Linq;
	using System.Text;
	using System.Threading;

	public class Terminal : IDisposable
	{
		public uint Address { get; private set; }

		public byte Version { get; private set; }

		private SerialPort Port { get; set; }

		private TextWriter Log { get; set; }

		private Thread Reader { get; set; }

		private volatile bool Running;

		private readonly object Sync = new object();

		private readonly DateTime[] LockUntil = new DateTime[4];

		private readonly bool[] Sensors = new bool[4];

		private DateTime ScreenUntil;

		// The instruction that showed the box on the screen, and its buttons or items.
		private byte Box;

		private int Choices;

		private byte MessageResult;

		private byte SelectionResult;

		private byte[] CardWaiting;

		private byte[] FingerWaiting;

		private TimeSpan ClockOffset;

		public Terminal(string Port, uint Address, byte Version, TextWriter Log)
		{
			this.Port = new SerialPort(Port, 9600);
			this.Address = Address;
			this.Version = Version;
			this.Log = Log;
		}

		public void Start()
		{
			Port.ReadTimeout = 100;
			Port.Open();
			Running = true;
			Reader = new Thread(Run);
			Reader.Start();
		}

		public void Dispose()
		{
			Running = false;
			if (Reader != null) Reader.Join();
			Port.Close();
		}

		public void Control(string Line)
		{
			string[] words = Line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			switch (words.Length > 0 ? words[0] : "")
			{
				case "card": Card(words[1]); break;
				case "finger": Finger(File.ReadAllBytes(words[1])); break;
				case "sensor": Sensor(int.Parse(words[1]), words[2] == "on"); break;
				case "button": Button(int.Parse(words[1])); break;
				case "select": Select(int.Parse(words[1])); break;
				default: Log.WriteLine("unknown line: " + Line); break;
			}
		}

		/// <summary>
		/// The card number's first ten characters wait for GetCard, followed by two zero bytes.
		/// </summary>
		public void Card(string Number)
		{
			byte[] values = new byte[12];
			Encoding.ASCII.GetBytes(Number, 0, Math.Min(Number.Length, 10), values, 0);
			lock (Sync) CardWaiting = values;
			Log.WriteLine("card " + Number + " waiting");
		}

		public void Finger(byte[] Template)
		{
			if (Template.Length != 400)
			{
				Log.WriteLine("a template has 400 bytes, not " + Template.Length);
				return;
			}
			byte[] values = new byte[420];
			values[0] = 2;
			values[1] = 64;
			values[12] = 144;
			values[13] = 1;
			values[19] = (byte)Template.Sum(b => b);
			Array.Copy(Template, 0, values, 20, 400);
			lock (Sync) FingerWaiting = values;
			Log.WriteLine("fingerprint waiting");
		}

		public void Sensor(int Number, bool Detected)
		{
			lock (Sync) Sensors[Number - 1] = Detected;
			Log.WriteLine("sensor " + Number + (Detected ? " detects" : " detects nothing"));
		}

		public void Button(int Number)
		{
			Press(0x08, "message box with button ", Number, ref MessageResult);
		}

		public void Select(int Number)
		{
			Press(0x09, "selection box with item ", Number, ref SelectionResult);
		}

		/// <summary>
		/// A press on a shown box is kept for the next status reply and closes the box.
		/// </summary>
		private void Press(byte Instruction, string What, int Number, ref byte Result)
		{
			lock (Sync)
			{
				if (Box != Instruction || DateTime.Now >= ScreenUntil || Number < 1 || Number > Choices)
				{
					Log.WriteLine("no " + What + Number);
					return;
				}
				Result = (byte)Number;
				ScreenUntil = DateTime.Now;
			}
			Log.WriteLine(What + Number + " pressed");
		}

		/// <summary>
		/// Collects bytes into frames: header, address, identifier, length, then length bytes. A
		/// pause in the middle of a frame drops it.
		/// </summary>
		private void Run()
		{
			List<byte> frame = new List<byte>();
			while (Running)
			{
				try { frame.Add((byte)Port.ReadByte()); }
				catch (TimeoutException) { frame.Clear(); continue; }
				if (frame.Count == 2 && (frame[0] != 0xEF || frame[1] != 0x01)) frame.RemoveAt(0);
				if (frame.Count >= 9 && frame.Count == 9 + (frame[7] << 8 | frame[8]))
				{
					Answer(frame.ToArray());
					frame.Clear();
				}
			}
		}

		private void Answer(byte[] Frame)
		{
			uint address = (uint)(Frame[2] << 24 | Frame[3] << 16 | Frame[4] << 8 | Frame[5]);
			if (address != Address)
			{
				Log.WriteLine("frame for address 0x" + address.ToString("X8") + " ignored");
				return;
			}
			int sum = 0;
			for (int i = 6; i < Frame.Length - 2; i++) sum += Frame[i];
			if (Frame[6] != 0x01 || Frame.Length < 12 || (ushort)sum != (Frame[Frame.Length - 2] << 8 | Frame[Frame.Length - 1]))
			{
				Log.WriteLine("wrong packet");
				Acknowledge(1);
				return;
			}
			byte[] p = Frame.Skip(10).Take(Frame.Length - 12).ToArray();
			lock (Sync)
			{
				try { Execute(Frame[9], p); }
				catch (Exception exc) when (exc is IndexOutOfRangeException || exc is ArgumentException)
				{
					Log.WriteLine("wrong data");
					Acknowledge(2);
				}
			}
		}

		private void Execute(byte Instruction, byte[] p)
		{
			DateTime now = DateTime.Now;
			bool busy = now < ScreenUntil;
			switch (Instruction)
			{
				case 0x01:
					Log.Write("GetCard: ");
					if (CardWaiting == null) { Log.WriteLine("no card"); Acknowledge(4); break; }
					Log.WriteLine(Encoding.ASCII.GetString(CardWaiting, 0, 10));
					Transfer(CardWaiting);
					CardWaiting = null;
					break;
				case 0x02:
					Log.Write("GetFinger: ");
					if (FingerWaiting == null) { Log.WriteLine("no finger"); Acknowledge(4); break; }
					Log.WriteLine("template sent");
					Transfer(FingerWaiting);
					FingerWaiting = null;
					break;
				case 0x03:
					Log.WriteLine("GetVersion: " + Version);
					Transfer(Version);
					break;
				case 0x04:
					DateTime clock = now + ClockOffset;
					Log.WriteLine("GetStatus");
					Transfer(Flag(busy), Flag(FingerWaiting != null), Flag(CardWaiting != null),
						SelectionResult, MessageResult,
						Flag(now < LockUntil[0]), Flag(now < LockUntil[1]), Flag(now < LockUntil[2]), Flag(now < LockUntil[3]),
						Flag(Sensors[0]), Flag(Sensors[1]), Flag(Sensors[2]), Flag(Sensors[3]),
						(byte)(clock.Year % 100), (byte)clock.Month, (byte)clock.Day,
						(byte)clock.Hour, (byte)clock.Minute, (byte)clock.Second);
					SelectionResult = 0;
					MessageResult = 0;
					break;
				case 0x06:
					DateTime set = new DateTime(2000 + p[0], p[1], p[2], p[3], p[4], p[5]);
					ClockOffset = set - now;
					Log.WriteLine("SetDateTime: " + set.ToString("yyyy-MM-dd HH:mm:ss"));
					Acknowledge(0);
					break;
				case 0x08:
					if (busy) { Log.WriteLine("ShowMessageBox: busy"); Acknowledge(5); break; }
					Log.WriteLine("ShowMessageBox: type " + p[0] + ", icon " + p[1] + ", direction " + p[2] +
						", " + (p[3] - 1) + " s, text [" + Glyphs(p, 25, p[24]) + "], buttons [" +
						Glyphs(p, 4, 10) + "] [" + Glyphs(p, 14, 10) + "]");
					Show(0x08, p[3], p[0] == 1 ? 2 : 1);
					break;
				case 0x09:
					if (busy) { Log.WriteLine("ShowSelectionBox: busy"); Acknowledge(5); break; }
					Log.Write("ShowSelectionBox: direction " + p[1] + ", " + (p[2] - 1) + " s, items");
					for (int i = 0; i < p[0]; i++) Log.Write(" [" + Glyphs(p, 3 + 10 * i, 10) + "]");
					Log.WriteLine();
					Show(0x09, p[2], p[0]);
					break;
				case 0x0A:
					if (busy) { Log.WriteLine("ShowSessionBox: busy"); Acknowledge(5); break; }
					Log.WriteLine("ShowSessionBox: direction " + p[0] + ", " + (p[1] - 1) + " s, session " +
						(p[4] << 8 | p[5]) + ", " + (p[6] << 8 | p[7]) + "-" + p[8] + "-" + p[9] + ", cabinet " +
						(p[10] << 8 | p[11]) + ", text [" + Glyphs(p, 13, p[12]) + "]");
					Open(p[2], p[3]);
					Show(0x0A, p[1], 0);
					break;
				case 0x0B:
					Log.WriteLine("OpenLock: lock " + p[0] + ", " + (p[1] - 1) + " s");
					Open(p[0], p[1]);
					Acknowledge(0);
					break;
				default:
					Log.WriteLine("unknown instruction " + Instruction);
					Acknowledge(1);
					break;
			}
		}

		private static byte Flag(bool Value)
		{
			return (byte)(Value ? 1 : 0);
		}

		/// <summary>
		/// The label slots are padded with zeros, which are left out.
		/// </summary>
		private static string Glyphs(byte[] p, int Start, int Count)
		{
			return string.Join(" ", new ArraySegment<byte>(p, Start, Count).Reverse().SkipWhile(b => b == 0).Reverse());
		}

		/// <summary>
		/// A delay byte d lasts d - 1 seconds. A lock outside 1-4 is wrong data.
		/// </summary>
		private void Open(byte Lock, byte Delay)
		{
			if (Lock < 1 || Lock > 4) throw new ArgumentException("lock " + Lock);
			LockUntil[Lock - 1] = DateTime.Now.AddSeconds(Delay - 1);
		}

		private void Show(byte Instruction, byte Delay, int Choices)
		{
			Box = Instruction;
			this.Choices = Choices;
			ScreenUntil = DateTime.Now.AddSeconds(Delay - 1);
			Acknowledge(0);
		}

		/// <summary>
		/// Command complete, ready to transfer with the count of values, then the values.
		/// </summary>
		private void Transfer(params byte[] Values)
		{
			Acknowledge(0);
			Acknowledge(3, (byte)(Values.Length >> 8), (byte)Values.Length);
			Send(0x04, Values);
		}

		private void Acknowledge(byte Confirmation, params byte[] Parameters)
		{
			Send(0x02, new[] { Confirmation }.Concat(Parameters).ToArray());
		}

		/// <summary>
		/// Header, the terminal's address, identifier, length = body + 2, body, then the 16-bit
		/// sum of identifier, length and body.
		/// </summary>
		private void Send(byte Identifier, byte[] Body)
		{
			int length = Body.Length + 2;
			List<byte> frame = new List<byte> { 0xEF, 0x01, (byte)(Address >> 24), (byte)(Address >> 16),
				(byte)(Address >> 8), (byte)Address, Identifier, (byte)(length >> 8), (byte)length };
			frame.AddRange(Body);
			int sum = 0;
			for (int i = 6; i < frame.Count; i++) sum += frame[i];
			frame.Add((byte)(sum >> 8));
			frame.Add((byte)sum);
			Port.Write(frame.ToArray(), 0, frame.Count);
		}
	}
}
