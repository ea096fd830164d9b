// Drives one terminal: loads the cards, prints every event, runs each kind of command once and
// stops on Enter. Usage: Example PORT ADDRESS CARDFILE, the address in decimal or as 0x and hex.
using System;
using System.Collections.Generic;
using PRL0HA216V2;

if (args.Length != 3)
{
	Console.WriteLine("usage: Example PORT ADDRESS CARDFILE");
	return;
}
uint address = args[1].StartsWith("0x") ? Convert.ToUInt32(args[1], 16) : uint.Parse(args[1]);
SDK sdk = new SDK(address, args[0], 9600, 1, args[2]);
sdk.Load();
Console.WriteLine((sdk.Cards == null ? 0 : sdk.Cards.Count) + " cards loaded");

sdk.CardReceived += (s, e) => Console.WriteLine("CardReceived " + e.Number);
sdk.FingerPrintReceived += (s, e) => Console.WriteLine("FingerPrintReceived, " + e.Template.Length + " bytes");
sdk.LockOpened += (s, e) => Console.WriteLine("LockOpened " + e.Lock);
sdk.LockClosed += (s, e) => Console.WriteLine("LockClosed " + e.Lock);
sdk.SensorDetected += (s, e) => Console.WriteLine("SensorDetected " + e.Sensor);
sdk.SensorNotDetected += (s, e) => Console.WriteLine("SensorNotDetected " + e.Sensor);
sdk.MessageResultReceived += (s, e) => Console.WriteLine("MessageResultReceived " + e.Button);
sdk.SelectionResultReceived += (s, e) => Console.WriteLine("SelectionResultReceived " + e.Button);
sdk.CommandExecuted += (s, e) => Console.WriteLine("CommandExecuted " + e.Command.GetType().Name + " " +
	e.Result + " " + e.ExecutionTime.ToString("0") + " ms" + (e.Command.Fault == null ? "" : ", " + e.Command.Fault.Message));

sdk.Start();
byte version;
Console.WriteLine("GetApplicationVersion " + sdk.GetApplicationVersion(out version) + ", version " + version);
Console.WriteLine("OpenLock " + sdk.OpenLock(Lock.Lock1, Delay.ThreeSecond));

// A box keeps the screen busy for its delay, and the next box waits for it.
Delay delay = Delay.FiveSecond;
void WaitForScreen() => System.Threading.Thread.Sleep(SDK.DelayToSecond(delay) * 1000);
Console.WriteLine("ShowAlert " + sdk.ShowAlert(MessageIcon.Information, Direction.LTR, "Welcome", "OK", delay));
WaitForScreen();
Console.WriteLine("ShowConfirm " + sdk.ShowConfirm(MessageIcon.Question, Direction.LTR, "Open cabinet 5?", "Yes", "No", delay));
WaitForScreen();
Console.WriteLine("ShowSelection " + sdk.ShowSelection(Direction.LTR, delay, new List<string> { "Cabinet 1", "Cabinet 2" }));
WaitForScreen();
Console.WriteLine("ShowSession " + sdk.ShowSession(Direction.LTR, delay, Lock.Lock2, Delay.ThreeSecond,
	1, (ushort)DateTime.Now.Year, (byte)DateTime.Now.Month, (byte)DateTime.Now.Day, 5, "Session 1"));

Console.WriteLine("Press Enter to stop.");
Console.ReadLine();
sdk.Stop();
