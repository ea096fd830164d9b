/*
 * Drives a device through a single command queue. Public calls wrap a command in a Statement,
 * append it to Statements and spin until it is marked executed or Enabled turns false. Timer1's
 * thread is the only consumer, running the head statement with the Address, Port and BaudRate
 * settings on each tick. Timer2's thread polls with GetStatus and pushes the PC clock every 20th
 * tick. It also updates the lock, sensor, screen and result properties, raises events on changes,
 * and queues GetCard or GetFinger when the status reports them. Before Start, command methods
 * return false at once, and their statements stay queued until the timers run.
 */
namespace PRL0HA216V2
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
		using PRL0HA216V2.Threading;
	using PRL0HA216V2.Command;
	using Timer = PRL0HA216V2.Threading.Timer;

	public class SDK
	{
		/// <summary>
		/// Passed with Port and BaudRate to every command's Execute call on Timer1's thread.
		/// </summary>
		public uint Address { get; set; }
		
		public string Port { get; set; }
		
		public int BaudRate { get; set; }
		
		public byte ReadCardTime { get; set; }

		/// <summary>
		/// Database file that Load reads the accepted card numbers from, through Card.GetList.
		/// </summary>
		public string CardSourceFile { get; set; }

		/// <summary>
		/// A read card must match one of these numbers exactly to raise CardReceived. The list is
		/// null after Load when the file is missing, unreadable or empty, and then every card is
		/// dropped.
		/// </summary>
		public List<string> Cards { get; set; }
		
		/// <summary>
		/// True between Start and Stop. Each blocking call stops waiting once it turns false and
		/// returns the statement's Result, which is false if the command never ran.
		/// </summary>
		public bool Enabled { get; private set; }

		private Timer Timer1 { get; set; }

		private Timer Timer2 { get; set; }

		/// <summary>
		/// FIFO of pending commands shared by caller threads and both timer threads. Additions and
		/// removals lock the list.
		/// </summary>
		private List<Statement> Statements { get; set; }

		/// <summary>
		/// Lock and sensor statuses start as Unknown, so the first successful poll raises an
		/// opened/closed or detected/not-detected event for each of them.
		/// </summary>
		public LockStatus Lock1Status { get; private set; }

		public SensorStatus Sensor1Status { get; private set; }

		public LockStatus Lock2Status { get; private set; }

		public SensorStatus Sensor2Status { get; private set; }

		public LockStatus Lock3Status { get; private set; }

		public SensorStatus Sensor3Status { get; private set; }

		public LockStatus Lock4Status { get; private set; }

		public SensorStatus Sensor4Status { get; private set; }

		public ScreenStatus ScreenStatus { get; private set; }

		/// <summary>
		/// Device clock from the latest successful poll, or the local time when the device reports
		/// an impossible date.
		/// </summary>
		public DateTime DateTime { get; private set; }

		/// <summary>
		/// Last message box button, 1 or 2. It is only updated while MessageResultReceived has a
		/// handler.
		/// </summary>
		public Button MessageResult { get; private set; }

		/// <summary>
		/// Last selection button, 1 to 8. It is only updated while SelectionResultReceived has a
		/// handler.
		/// </summary>
		public Button SelectionResult { get; private set; }

		public event EventHandler<CardEventArgs> CardReceived;

		public event EventHandler<FingerPrintEventArgs> FingerPrintReceived;

		public event EventHandler<LockEventArgs> LockOpened;

		public event EventHandler<LockEventArgs> LockClosed;

		public event EventHandler<SensorEventArgs> SensorDetected;

		public event EventHandler<SensorEventArgs> SensorNotDetected;

		/// <summary>
		/// Raised on Timer1's thread after each command. A blocking SDK call made from its handler
		/// therefore spins until Enabled turns false, because Timer1 cannot run the new statement
		/// meanwhile.
		/// </summary>
		public event EventHandler<CommandEventArgs> CommandExecuted;

		public event EventHandler<ButtonEventArgs> MessageResultReceived;

		public event EventHandler<ButtonEventArgs> SelectionResultReceived;

		/// <summary>
		/// Only stores settings and resets the statuses. No timer runs and Cards stays null until
		/// Start and Load are called.
		/// </summary>
		public SDK(uint Address, string Port, int BaudRate, byte ReadCardTime, string CardSourceFile)
		{
			this.Address = Address;
			this.Port = Port;
			this.BaudRate = BaudRate;
			this.ReadCardTime = ReadCardTime;
			this.CardSourceFile = CardSourceFile;

			Statements = new List<Statement>();

			Lock1Status = LockStatus.Unknown;
			Lock2Status = LockStatus.Unknown;
			Lock3Status = LockStatus.Unknown;
			Lock4Status = LockStatus.Unknown;

			Sensor1Status = SensorStatus.Unknown;
			Sensor2Status = SensorStatus.Unknown;
			Sensor3Status = SensorStatus.Unknown;
			Sensor4Status = SensorStatus.Unknown;

			this.ScreenStatus = ScreenStatus.Unknown;

			SelectionResult = Button.None;
			MessageResult = Button.None;
		}

		/// <summary>
		/// Creates both timers only when Timer1 is null, so a repeated Start is ignored. After
		/// Stop, Start takes effect only once Timer1's thread has finished and cleared the field.
		/// </summary>
		public void Start()
		{
			if (Timer1 == null)
			{
				Timer1 = new Timer(100);
				Timer2 = new Timer(100);

				Timer1.Tick += Timer1_Tick;
				Timer1.Finished += Timer1_Finished;
				Timer1.Start();

				Timer2.Tick += Timer2_Tick;
				Timer2.Finished += Timer2_Finished;
				Timer2.Start();

				Enabled = true;
			}
		}
		/// <summary>
		/// Only signals the timers. Their threads leave after the current tick, and callers
		/// spinning on a statement return as soon as Enabled is false.
		/// </summary>
		public void Stop()
		{
			if (Timer1 != null)
			{
				// Each timer's own thread clears it when it finishes, which can happen after the check.
				Timer1?.Stop();
				Timer2?.Stop();
				Enabled = false;
			}
		}

		/// <summary>
		/// Sends the Lock enum value plus one and the Delay enum value plus four, the same offsets
		/// the display methods use. The caller is blocked until Timer1 runs the command.
		/// </summary>
		public bool OpenLock(Lock Lock, Delay Delay)
		{
			Command.OpenLock command = new Command.OpenLock((byte)(Lock + 1), (byte)(Delay + 4));
			Statement item = new Statement(command);
			lock (Statements) Statements.Add(item);
			while (Enabled && !item.Executed) ;
			return item.Result;
		}

		/// <summary>
		/// Version is read from the command even when the command failed or never ran, so check the
		/// return value before using it.
		/// </summary>
		public bool GetApplicationVersion(out byte Version)
		{
			GetVersion command = new GetVersion();
			Statement item = new Statement(command);
			lock (Statements) Statements.Add(item);
			while (Enabled && !item.Executed) ;
			Version = ((GetVersion)item.Command).Version;
			return item.Result;
		}

		/// <summary>
		/// Values go to the device as given. Timer2 calls this every 20th tick with the two-digit
		/// year of the PC clock.
		/// </summary>
		public bool SetDateTime(byte Year, byte Month, byte Day, byte Hour, byte Minute, byte Second)
		{
			Command.SetDateTime command = new Command.SetDateTime(Year, Month, Day, Hour, Minute, Second);
			Statement item = new Statement(command);
			lock (Statements) Statements.Add(item);
			while (Enabled && !item.Executed) ;
			return item.Result;
		}

		public bool ShowAlert(MessageIcon Icon, Direction Direction, string Text,
			string ButtonText, Delay Delay)
		{
			// The direction is sent as its enum value, LTR 0 and RTL 1.
			ShowMessage command = new ShowMessage((byte)MessageType.Alert,
				(byte)Icon, (byte)Direction, (byte)(Delay + 4),
				Text, ButtonText, "");
			Statement item = new Statement(command);
			lock (Statements) Statements.Add(item);
			while (Enabled && !item.Executed) ;
			// Clears any earlier message result only after the alert has run, whereas ShowConfirm
			// clears it before queuing.
			MessageResult = Button.None;
			return item.Result;
		}

		public bool ShowSession(Direction Direction, Delay Delay, Lock Lock, Delay LockDelay, 
			ushort SessionCount, ushort Year, byte Month, byte Day, ushort CabinetNumber, string Text)
		{
			Command.ShowSession command = new Command.ShowSession((byte)Direction,
				(byte)(Delay + 4), (byte)(Lock + 1), (byte)(LockDelay + 4), SessionCount, Year,
				Month, Day, CabinetNumber, Text);
			Statement item = new Statement(command);
			lock (Statements) Statements.Add(item);
			while (Enabled && !item.Executed) ;
			return item.Result;
		}

		public bool ShowConfirm(MessageIcon Icon, Direction Direction, string Text,
			string Button1Text, string Button2Text, Delay Delay)
		{
			// Cleared before queuing, so MessageResult stays None until a poll reports button 1 or
			// 2.
			MessageResult = Button.None;
			ShowMessage command = new ShowMessage((byte)MessageType.Confirm,
				(byte)Icon, (byte)Direction, (byte)(Delay + 4),
				Text, Button1Text, Button2Text);
			Statement item = new Statement(command);
			lock (Statements) Statements.Add(item);
			while (Enabled && !item.Executed) ;
			return item.Result;
		}

		/// <summary>
		/// Items are passed to the command unchanged. SelectionResult is reset to None after the
		/// command has run.
		/// </summary>
		public bool ShowSelection(Direction Direction, Delay Delay, List<string> Items)
		{
			Command.ShowSelection command = new Command.ShowSelection((byte)Direction,
				(byte)(Delay + 4), Items);
			Statement item = new Statement(command);
			lock (Statements) Statements.Add(item);
			while (Enabled && !item.Executed) ;
			SelectionResult = Button.None;
			return item.Result;
		}

		/// <summary>
		/// Replaces Cards with the decoded list from CardSourceFile, or with null when the file
		/// cannot be read or holds no rows. Call again after the file changes.
		/// </summary>
		public void Load()
		{
			Cards = Card.GetList(CardSourceFile);
		}

		/// <summary>
		/// Maps ThreeSecond through NineSecond to 3 through 9 seconds; any other value gives 0.
		/// </summary>
		public static int DelayToSecond(Delay Delay)
		{
			int second = 0;
			switch (Delay)
			{
				case Delay.ThreeSecond: second = 3; break;
				case Delay.FourSecond: second = 4; break;
				case Delay.FiveSecond: second = 5; break;
				case Delay.SixSecond: second = 6; break;
				case Delay.SevenSecond: second = 7; break;
				case Delay.EightSecond: second = 8; break;
				case Delay.NineSecond: second = 9; break;
			}
			return second;
		}
		
		/// <summary>
		/// Inverse of DelayToSecond for 3 to 9. Any other number, e.g. 0 or 10, falls back to
		/// ThreeSecond.
		/// </summary>
		public static Delay SecondToDelay(int Second)
		{
			Delay value = Delay.ThreeSecond;
			switch (Second)
			{
				case 3: value = Delay.ThreeSecond; break;
				case 4: value = Delay.FourSecond; break;
				case 5: value = Delay.FiveSecond; break; 
				case 6: value = Delay.SixSecond; break;
				case 7: value = Delay.SevenSecond; break;
				case 8: value = Delay.EightSecond; break;
				case 9: value = Delay.NineSecond; break;
			}
			return value;
		}

		/// <summary>
		/// Runs on Timer1's own thread as it exits; clearing the field lets Start create new
		/// timers.
		/// </summary>
		private void Timer1_Finished(object sender, EventArgs e)
		{
			Timer1 = null;
		}

		/// <summary>
		/// Runs at most one statement per tick. The Timer waits its 100 ms interval after this
		/// handler returns, so commands run no faster than one per 100 ms plus their own duration.
		/// </summary>
		private void Timer1_Tick(object sender, TimerEventArgs e)
		{
			if (Statements.Count > 0)
			{
				Statement item = Statements[0];
				// A null entry at the head empties the whole queue and drops every pending
				// statement. Those callers keep waiting until Enabled turns false.
				if (item == null)
				{
					lock (Statements) Statements.Clear();
				}
				else
				{
					double time = 0;
					DateTime start = DateTime.Now;
					// Executed is set before the event and the removal, so the waiting caller may
					// resume while the statement is still at the head of the queue.
					item.Result = item.Command.Execute(Address, Port, BaudRate);
					item.Executed = true;
					DateTime end = DateTime.Now;
					time = (end - start).TotalMilliseconds;
					if (CommandExecuted != null) CommandExecuted(this,
						new CommandEventArgs(item.Command, item.Result, time));
					lock (Statements) Statements.Remove(item);
					// Display commands hold the queue for another 1.5 s after running. A command
					// queued behind a ShowAlert therefore waits at least 1.5 s plus the 100 ms
					// interval.
					if (item.Executed && (item.Command.GetType() == typeof(ShowMessage) ||
						item.Command.GetType() == typeof(Command.ShowSelection) ||
						item.Command.GetType() == typeof(Command.ShowSession)))
					{
						Thread.Sleep(1500);
					}
				}
			}
		}

		/// <summary>
		/// Runs on Timer2's own thread as it exits.
		/// </summary>
		private void Timer2_Finished(object sender, EventArgs e)
		{
			Timer2 = null;
		}

		/// <summary>
		/// Runs on Timer2's thread, so every event raised here runs there, and the next poll starts
		/// only 100 ms after this handler returns.
		/// </summary>
		private void Timer2_Tick(object sender, TimerEventArgs e)
		{
			// Step starts at 1, so the clock is pushed on ticks 20, 40, 60 and so on. SetDateTime
			// blocks this poll until Timer1 runs it.
			if (e.Step % 20 == 0)
			{
				byte y = (byte)(DateTime.Now.Year % 100);
				byte m = (byte)DateTime.Now.Month;
				byte d = (byte)DateTime.Now.Day;
				byte h = (byte)DateTime.Now.Hour;
				byte i = (byte)DateTime.Now.Minute;
				byte s = (byte)DateTime.Now.Second;
				SetDateTime(y, m, d, h, i, s);
			}
			Statement item = new Statement(new GetStatus());
			lock (Statements) Statements.Add(item);
			// Waits at most 100 × 20 ms = 2 s. On timeout the GetStatus stays queued and still
			// runs later, but its result is ignored.
			int counter = 0;
			while (Enabled && !item.Executed)
			{
				counter++;
				Thread.Sleep(20);
				if (counter == 100)
				{
					return;
				}
			}
			// Nothing below changes when the poll failed, so every status property keeps its
			// previous value.
			if (item.Result)
			{
				byte year = ((GetStatus)item.Command).Year;
				byte month = ((GetStatus)item.Command).Month;
				byte day = ((GetStatus)item.Command).Day;
				byte hour = ((GetStatus)item.Command).Hour;
				byte minute = ((GetStatus)item.Command).Minute;
				byte second = ((GetStatus)item.Command).Second;
				// The device's two-digit year is offset by 2000. An impossible value such as month
				// 0 throws, and the local time is stored instead.
				try { DateTime = new DateTime(2000 + year, month, day, hour, minute, second); }
				catch (Exception exc)
				{
					Console.WriteLine(exc.Message);
					DateTime = DateTime.Now;
				}
				if (((GetStatus)item.Command).ScreenBusy) ScreenStatus = ScreenStatus.Busy;
				if (!((GetStatus)item.Command).ScreenBusy) ScreenStatus = ScreenStatus.Free;
				// Each sensor and lock pair of checks fires only on a transition, so repeated
				// identical polls raise nothing.
				if (((GetStatus)item.Command).Sensor1Detected && Sensor1Status != SensorStatus.Detect)
				{
					Sensor1Status = SensorStatus.Detect;
					if (SensorDetected != null) SensorDetected(this, new SensorEventArgs(Sensor.Sensor1));
				}
				if (!((GetStatus)item.Command).Sensor1Detected && Sensor1Status != SensorStatus.NotDetect)
				{
					Sensor1Status = SensorStatus.NotDetect;
					if (SensorNotDetected != null) SensorNotDetected(this, new SensorEventArgs(Sensor.Sensor1));
				}
				if (((GetStatus)item.Command).Sensor2Detected && Sensor2Status != SensorStatus.Detect)
				{
					Sensor2Status = SensorStatus.Detect;
					if (SensorDetected != null) SensorDetected(this, new SensorEventArgs(Sensor.Sensor2));
				}
				if (!((GetStatus)item.Command).Sensor2Detected && Sensor2Status != SensorStatus.NotDetect)
				{
					Sensor2Status = SensorStatus.NotDetect;
					if (SensorNotDetected != null) SensorNotDetected(this, new SensorEventArgs(Sensor.Sensor2));
				}
				if (((GetStatus)item.Command).Sensor3Detected && Sensor3Status != SensorStatus.Detect)
				{
					Sensor3Status = SensorStatus.Detect;
					if (SensorDetected != null) SensorDetected(this, new SensorEventArgs(Sensor.Sensor3));
				}
				if (!((GetStatus)item.Command).Sensor3Detected && Sensor3Status != SensorStatus.NotDetect)
				{
					Sensor3Status = SensorStatus.NotDetect;
					if (SensorNotDetected != null) SensorNotDetected(this, new SensorEventArgs(Sensor.Sensor3));
				}
				if (((GetStatus)item.Command).Sensor4Detected && Sensor4Status != SensorStatus.Detect)
				{
					Sensor4Status = SensorStatus.Detect;
					if (SensorDetected != null) SensorDetected(this, new SensorEventArgs(Sensor.Sensor4));
				}
				if (!((GetStatus)item.Command).Sensor4Detected && Sensor4Status != SensorStatus.NotDetect)
				{
					Sensor4Status = SensorStatus.NotDetect;
					if (SensorNotDetected != null) SensorNotDetected(this, new SensorEventArgs(Sensor.Sensor4));
				}
				if (((GetStatus)item.Command).Lock1IsOpen && Lock1Status != LockStatus.Open)
				{
					Lock1Status = LockStatus.Open;
					if (LockOpened != null) LockOpened(this, new LockEventArgs(Lock.Lock1));
				}
				if (!((GetStatus)item.Command).Lock1IsOpen && Lock1Status != LockStatus.Close)
				{
					Lock1Status = LockStatus.Close;
					if (LockClosed != null) LockClosed(this, new LockEventArgs(Lock.Lock1));
				}
				if (((GetStatus)item.Command).Lock2IsOpen && Lock2Status != LockStatus.Open)
				{
					Lock2Status = LockStatus.Open;
					if (LockOpened != null) LockOpened(this, new LockEventArgs(Lock.Lock2));
				}
				if (!((GetStatus)item.Command).Lock2IsOpen && Lock2Status != LockStatus.Close)
				{
					Lock2Status = LockStatus.Close;
					if (LockClosed != null) LockClosed(this, new LockEventArgs(Lock.Lock2));
				}
				if (((GetStatus)item.Command).Lock3IsOpen && Lock3Status != LockStatus.Open)
				{
					Lock3Status = LockStatus.Open;
					if (LockOpened != null) LockOpened(this, new LockEventArgs(Lock.Lock3));
				}
				if (!((GetStatus)item.Command).Lock3IsOpen && Lock3Status != LockStatus.Close)
				{
					Lock3Status = LockStatus.Close;
					if (LockClosed != null) LockClosed(this, new LockEventArgs(Lock.Lock3));
				}
				if (((GetStatus)item.Command).Lock4IsOpen && Lock4Status != LockStatus.Open)
				{
					Lock4Status = LockStatus.Open;
					if (LockOpened != null) LockOpened(this, new LockEventArgs(Lock.Lock4));
				}
				if (!((GetStatus)item.Command).Lock4IsOpen && Lock4Status != LockStatus.Close)
				{
					Lock4Status = LockStatus.Close;
					if (LockClosed != null) LockClosed(this, new LockEventArgs(Lock.Lock4));
				}
				// Without a subscriber MessageResult is never updated. With one, every poll that
				// reports 1 or 2 sets it and raises the event again, and other codes leave it
				// unchanged.
				if (MessageResultReceived != null)
				{
					switch (((GetStatus)item.Command).MessageBoxResult)
					{
						case 1:
							MessageResult = Button.Button1;
							MessageResultReceived(this, new ButtonEventArgs(MessageResult)); break;
						case 2:
							MessageResult = Button.Button2;
							MessageResultReceived(this, new ButtonEventArgs(MessageResult)); break;
					}
				}
				// Codes 1 to 8 map to Button1 through Button8 with the same repeat behavior; other
				// codes leave SelectionResult unchanged.
				if (SelectionResultReceived != null)
				{
					switch (((GetStatus)item.Command).SelectionBoxResult)
					{
						case 1:
							SelectionResult = Button.Button1;
							SelectionResultReceived(this, new ButtonEventArgs(SelectionResult)); break;
						case 2:
							SelectionResult = Button.Button2;
							SelectionResultReceived(this, new ButtonEventArgs(SelectionResult)); break;
						case 3:
							SelectionResult = Button.Button3;
							SelectionResultReceived(this, new ButtonEventArgs(SelectionResult)); break;
						case 4:
							SelectionResult = Button.Button4;
							SelectionResultReceived(this, new ButtonEventArgs(SelectionResult)); break;
						case 5:
							SelectionResult = Button.Button5;
							SelectionResultReceived(this, new ButtonEventArgs(SelectionResult)); break;
						case 6:
							SelectionResult = Button.Button6;
							SelectionResultReceived(this, new ButtonEventArgs(SelectionResult)); break;
						case 7:
							SelectionResult = Button.Button7;
							SelectionResultReceived(this, new ButtonEventArgs(SelectionResult)); break;
						case 8:
							SelectionResult = Button.Button8;
							SelectionResultReceived(this, new ButtonEventArgs(SelectionResult)); break;
					}
				}
				// The status flag triggers a GetCard command on the queue. This wait lasts until
				// Timer1 runs it or Enabled turns false.
				if (((GetStatus)item.Command).CardReceived)
				{
					Statement item2 = new Statement(new GetCard());
					lock (Statements) Statements.Add(item2);
					while (Enabled && !item2.Executed) ;
					if (item2.Result)
					{
						string card = ((GetCard)item2.Command).Number;
						// The card is reported only if Cards holds the same string. Unknown cards,
						// and any card while the list is null, raise nothing.
						if (Cards != null && Cards.IndexOf(card) > -1)
						{
							if (CardReceived != null) CardReceived(this, new CardEventArgs(card));
						}
					}
				}
				// Fingerprint templates are reported without filtering, and the GetFinger wait has
				// no timeout.
				if (((GetStatus)item.Command).FingerPrintReceived)
				{
					Statement item2 = new Statement(new GetFinger());
					lock (Statements) Statements.Add(item2);
					while (Enabled && !item2.Executed) ;
					if (item2.Result)
					{
						byte[] template = ((GetFinger)item2.Command).Template;
						if (FingerPrintReceived != null) FingerPrintReceived(this, new FingerPrintEventArgs(template));
					}
				}
			}
		}
	}
}
