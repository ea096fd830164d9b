namespace PRL0HA216V2.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO.Ports;
	using System.Linq;
	using PRL0HA216V2.Command;
	using PRL0HA216V2.RS232;
	using Xunit;

	/// <summary>
	/// SDK's calls and events, run against the terminal stand-in.
	/// </summary>
	public class SDKTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test has its own line, which Dispose
		/// tears down.
		/// </summary>
		private readonly Line line = new Line();

		public void Dispose()
		{
			line.Dispose();
		}

		/// <summary>
		/// Waits for the fourth sensor's event, which the first poll raises, so later assertions
		/// see a state already read once.
		/// </summary>
		private SDK Started(string CardSourceFile = null)
		{
			SDK sdk = line.Sdk(Line.Address, CardSourceFile);
			sdk.LockOpened += (s, e) => line.Note("opened " + e.Lock);
			sdk.LockClosed += (s, e) => line.Note("closed " + e.Lock);
			sdk.SensorDetected += (s, e) => line.Note("detected " + e.Sensor);
			sdk.SensorNotDetected += (s, e) => line.Note("not detected " + e.Sensor);
			// Notes take the form "type result fault", with nothing after the last space when
			// there is no fault, which is why Saw looks for strings such as "GetVersion True ".
			sdk.CommandExecuted += (s, e) => line.Note(e.Command.GetType().Name + " " + e.Result +
				" " + (e.Command.Fault == null ? "" : e.Command.Fault.ID.ToString()));
			sdk.Start();
			Assert.True(line.Saw("not detected Sensor4"));
			return sdk;
		}

		[Fact]
		public void StartRaisesTheFirstPollsEventsAndStopReleasesWaiters()
		{
			SDK sdk = Started();
			Assert.True(sdk.Enabled);
			foreach (string n in new[] { "1", "2", "3", "4" })
			{
				Assert.True(line.Saw("closed Lock" + n));
				Assert.True(line.Saw("not detected Sensor" + n));
			}
			Assert.Equal(ScreenStatus.Free, sdk.ScreenStatus);
			Assert.Equal(LockStatus.Close, sdk.Lock1Status);
			Assert.True(sdk.ShowAlert(MessageIcon.Information, Direction.LTR, "1", "OK", Delay.ThreeSecond));
			sdk.Stop();
			// The poller has ended while the queue is still held for 1.5 s after the box.
			System.Threading.Thread.Sleep(300);
			// The second Stop, after the first, must not throw; afterwards the SDK is disabled and
			// commands return false.
			sdk.Stop();
			Assert.False(sdk.Enabled);
			Assert.False(sdk.OpenLock(Lock.Lock1, Delay.ThreeSecond));
		}

		[Fact]
		public void OpenLockOpensItThenItClosesAfterTheDelay()
		{
			SDK sdk = Started();
			// Clearing the list leaves only the events raised after the lock is opened.
			lock (line.Events) line.Events.Clear();
			Assert.True(sdk.OpenLock(Lock.Lock2, Delay.ThreeSecond));
			Assert.True(line.Showed("OpenLock: lock 2, 3 s"));
			Assert.True(line.Saw("opened Lock2"));
			Assert.True(line.Saw("closed Lock2"));
			// Lock 2 must open exactly once and then close, in that order.
			lock (line.Events) Assert.Equal(new[] { "opened Lock2", "closed Lock2" }, line.Events.Where(e => e.EndsWith("Lock2")));
		}

		[Fact]
		public void GetApplicationVersionReadsTheTerminalsVersion()
		{
			SDK sdk = Started();
			byte version;
			Assert.True(sdk.GetApplicationVersion(out version));
			Assert.Equal(7, version);
			Assert.True(line.Saw("GetVersion True "));
		}

		[Fact]
		public void SetDateTimeIsReadBackAndThePcClockIsPushedAgain()
		{
			SDK sdk = Started();
			// Every 20th poll pushes the PC clock, which may come between the set and the poll.
			bool read = false;
			// Up to three tries, because a pushed PC clock can overwrite the set time before a
			// poll reads it.
			for (int i = 0; i < 3 && !read; i++)
			{
				Assert.True(sdk.SetDateTime(30, 1, 2, 3, 4, 5));
				read = Line.Wait(() => sdk.DateTime.Year == 2030);
			}
			Assert.True(read);
			// The seconds are dropped because the terminal's clock keeps running between the set
			// and the read.
			Assert.Equal(new DateTime(2030, 1, 2, 3, 4, 0), sdk.DateTime.AddSeconds(-sdk.DateTime.Second));
			Assert.True(Line.Wait(() => sdk.DateTime.Year == DateTime.Now.Year));

			Assert.False(sdk.SetDateTime(26, 13, 1, 0, 0, 0));
			Assert.True(line.Saw("SetDateTime False 8"));
		}

		[Fact]
		public void ShowAlertShowsTheBoxAndABoxWhileBusyIsRefused()
		{
			SDK sdk = Started();
			Assert.True(sdk.ShowAlert(MessageIcon.Information, Direction.RTL, "12", "OK", Delay.SixSecond));
			// RTL digits use the second digit set.
			Assert.True(line.Showed("ShowMessageBox: type 0, icon 1, direction 1, 6 s, text [97 98], buttons [48 44] []"));
			Assert.True(Line.Wait(() => sdk.ScreenStatus == ScreenStatus.Busy));
			Assert.False(sdk.ShowAlert(MessageIcon.Error, Direction.LTR, "again", "OK", Delay.ThreeSecond));
			Assert.True(line.Saw("ShowMessage False 15"));
		}

		[Fact]
		public void ShowConfirmReportsThePressedButton()
		{
			SDK sdk = Started();
			List<Button> pressed = new List<Button>();
			sdk.MessageResultReceived += (s, e) => { lock (pressed) pressed.Add(e.Button); };
			Assert.True(sdk.ShowConfirm(MessageIcon.Question, Direction.LTR, "Open?", "Yes", "No", Delay.NineSecond));
			// Button 2 is accepted because a confirm box has two buttons; the press waits for the
			// next status reply.
			line.Terminal.Button(2);
			Assert.True(Line.Wait(() => { lock (pressed) return pressed.Count > 0; }));
			Assert.Equal(Button.Button2, pressed[0]);
			Assert.Equal(Button.Button2, sdk.MessageResult);
		}

		[Fact]
		public void ShowSelectionReportsTheSelectedItem()
		{
			SDK sdk = Started();
			List<Button> selected = new List<Button>();
			sdk.SelectionResultReceived += (s, e) => { lock (selected) selected.Add(e.Button); };
			Assert.True(sdk.ShowSelection(Direction.LTR, Delay.NineSecond, new List<string> { "A", "B", "C" }));
			// Delay.NineSecond shows as 9 s, and the three items fill three label slots.
			Assert.True(line.Showed("ShowSelectionBox: direction 0, 9 s, items [34] [35] [36]"));
			// Item 3 is accepted because the box has three items.
			line.Terminal.Select(3);
			Assert.True(Line.Wait(() => { lock (selected) return selected.Count > 0; }));
			Assert.Equal(Button.Button3, selected[0]);
			Assert.Equal(Button.Button3, sdk.SelectionResult);
		}

		[Fact]
		public void ShowSessionShowsTheSessionAndOpensItsLock()
		{
			SDK sdk = Started();
			Assert.True(sdk.ShowSession(Direction.LTR, Delay.ThreeSecond, Lock.Lock3, Delay.ThreeSecond,
				12, 2026, 12, 14, 5, "Hi"));
			Assert.True(line.Showed("session 12, 2026-12-14, cabinet 5, text [41 74]"));
			Assert.True(line.Saw("opened Lock3"));
		}

		[Fact]
		public void SensorChangesRaiseTheirEvents()
		{
			SDK sdk = Started();
			line.Terminal.Sensor(2, true);
			Assert.True(line.Saw("detected Sensor2"));
			Assert.Equal(SensorStatus.Detect, sdk.Sensor2Status);
			line.Terminal.Sensor(2, false);
			Assert.True(Line.Wait(() => sdk.Sensor2Status == SensorStatus.NotDetect));
		}

		[Fact]
		public void AListedCardRaisesCardReceivedAndAnUnlistedOneNothing()
		{
			SDK sdk = Started(CardFile.Make("0001234567"));
			// Load must run before a card can be matched against the file's list.
			sdk.Load();
			sdk.CardReceived += (s, e) => line.Note("card " + e.Number);
			line.Terminal.Card("0001234567");
			Assert.True(line.Saw("card 0001234567"));
			lock (line.Events) line.Events.Clear();
			line.Terminal.Card("0009999999");
			// The unlisted card is still read from the terminal, but no CardReceived follows it.
			Assert.True(line.Saw("GetCard True "));
			lock (line.Events) Assert.DoesNotContain(line.Events, e => e.StartsWith("card "));
		}

		[Fact]
		public void AFingerprintRaisesFingerPrintReceivedWithTheTemplate()
		{
			SDK sdk = Started();
			byte[] template = Enumerable.Range(0, 400).Select(i => (byte)(i * 7)).ToArray();
			byte[] received = null;
			sdk.FingerPrintReceived += (s, e) => received = e.Template;
			line.Terminal.Finger(template);
			Assert.True(Line.Wait(() => received != null));
			Assert.Equal(template, received);
		}

		[Fact]
		public void GetCardReadsTheWaitingCardOrFaultsWithNone()
		{
			GetCard command = new GetCard();
			Assert.False(command.Execute(Line.Address, line.Port, 9600));
			Assert.Equal(9, command.Fault.ID);
			line.Terminal.Card("0001234567");
			Assert.True(command.Execute(Line.Address, line.Port, 9600));
			Assert.Equal("0001234567", command.Number);
			Assert.Null(command.Fault);
		}

		[Fact]
		public void HelperWritesAFrameAndAShortReplyTimesOut()
		{
			byte[] frame;
			new Packet.Command(0xEF01, Line.Address, 0x01, 0x03, null).ToArray(out frame);
			using (SerialPort port = new SerialPort(line.Port, 9600))
			{
				port.Open();
				Assert.True(Helper.Write(port, 2000, frame));
				byte[] reply;
				// A plain acknowledge is 12 bytes: 9 of header and length, the confirmation and
				// the checksum.
				Assert.True(Helper.Read(port, 2000, 12, out reply));
				Packet.Acknowledge acknowledge;
				Assert.True(Packet.Acknowledge.Parse(reply, out acknowledge));
				Assert.Equal(0, acknowledge.Confirmation);
				// The second acknowledge is 14 bytes, as it also carries the two-byte count of
				// values that follow.
				Assert.True(Helper.Read(port, 1000, 14, out reply));
				// The version's data frame has 12 bytes.
				Assert.False(Helper.Read(port, 500, 13, out reply));
				Assert.Null(reply);
				// Timeouts of ten seconds and more end too.
				bool counted = true, collected = false;
				// With the line silent, the read that counts bytes must fail and the read that
				// collects must succeed, and both must end within 20 s.
				System.Threading.Thread count = new System.Threading.Thread(() => counted = Helper.Read(port, 10000, 1, out _));
				System.Threading.Thread collect = new System.Threading.Thread(() => collected = Helper.Read(port, 10000, out _));
				count.Start();
				collect.Start();
				Assert.True(count.Join(20000) && collect.Join(20000));
				Assert.False(counted);
				Assert.True(collected);
			}
		}

		[Fact]
		public void AnAddressTheTerminalDoesNotHaveTimesOut()
		{
			SDK sdk = line.Sdk(1);
			Fault fault = null;
			sdk.CommandExecuted += (s, e) => { if (e.Command is GetVersion) fault = e.Command.Fault; };
			sdk.Start();
			byte version;
			Assert.False(sdk.GetApplicationVersion(out version));
			Assert.True(Line.Wait(() => fault != null));
			Assert.Equal(3, fault.ID);
			Assert.True(line.Showed("frame for address 0x00000001 ignored"));
		}

		[Fact]
		public void APortThatDoesNotExistFaultsWithOne()
		{
			SDK sdk = line.Sdk();
			// Changing the port before Start makes opening it fail, which is reported as fault 1.
			sdk.Port = "/dev/no-such-port";
			Fault fault = null;
			sdk.CommandExecuted += (s, e) => { if (e.Command is Command.OpenLock) fault = e.Command.Fault; };
			sdk.Start();
			Assert.False(sdk.OpenLock(Lock.Lock1, Delay.ThreeSecond));
			Assert.True(Line.Wait(() => fault != null));
			Assert.Equal(1, fault.ID);
		}
	}
}
