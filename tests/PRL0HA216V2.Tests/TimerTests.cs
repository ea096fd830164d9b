/*
 * Exercises the Timer through its events, counting Tick raises, reading each tick's Step, and
 * waiting with timeouts so a stalled timer fails rather than hangs.
 */
namespace PRL0HA216V2.Tests
{
	using System.Threading;
	using Xunit;
	using Timer = PRL0HA216V2.Threading.Timer;

	public class TimerTests
	{
		[Fact]
		public void TicksCountTimesThenFinishes()
		{
			// With 3L, exactly three ticks must arrive before Finished fires.
			Timer timer = new Timer(10, 3L);
			int ticks = 0;
			ManualResetEventSlim finished = new ManualResetEventSlim();
			timer.Tick += (s, e) => Interlocked.Increment(ref ticks);
			timer.Finished += (s, e) => finished.Set();
			timer.Start();
			Assert.True(finished.Wait(5000));
			Assert.Equal(3, ticks);
			// A delay of ten seconds and more ends too.
			Timer late = new Timer(10000, 10, 1L);
			// The same event is reused, so it must be cleared first or Wait would return at once.
			finished.Reset();
			late.Finished += (s, e) => finished.Set();
			late.Start();
			Assert.True(finished.Wait(20000));
		}

		[Fact]
		public void StartRightAfterStopTicksAgainFromOne()
		{
			Timer timer = new Timer(5);
			int starts = 0;
			// Only Step 1 ticks are counted, showing each Start after Stop restarts numbering.
			timer.Tick += (s, e) => { if (e.Step == 1) Interlocked.Increment(ref starts); };
			timer.Start();
			Assert.True(SpinWait.SpinUntil(() => starts == 1, 5000));
			timer.Stop();
			timer.Start();
			Assert.True(SpinWait.SpinUntil(() => starts == 2, 5000));
			timer.Stop();
		}

		[Fact]
		public void PauseHoldsTicksAndStartResumesTheCount()
		{
			Timer timer = new Timer(5);
			long step = 0;
			timer.Tick += (s, e) => Interlocked.Exchange(ref step, e.Step);
			timer.Start();
			Assert.True(SpinWait.SpinUntil(() => Interlocked.Read(ref step) >= 2, 5000));
			timer.Pause();
			// This first sleep lets a tick already in flight land before the held value is read.
			Thread.Sleep(50);
			long held = Interlocked.Read(ref step);
			Thread.Sleep(200);
			Assert.Equal(held, Interlocked.Read(ref step));
			timer.Start();
			Assert.True(SpinWait.SpinUntil(() => Interlocked.Read(ref step) > held, 5000));
			// The upper bound shows Start resumed the held count instead of jumping ahead.
			Assert.True(Interlocked.Read(ref step) <= held + 3);
			timer.Stop();
		}
	}
}
