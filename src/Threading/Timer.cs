/*
 * Runs Tick handlers on a dedicated thread. After an optional initial Delay, it raises Tick with a
 * step number starting at 1. It then waits Interval milliseconds, measured after the handler
 * returns, and repeats until stopped, or until Count ticks when Count is positive. Stop and Pause
 * only set flags that the loop polls every millisecond. When the loop ends, the thread clears
 * Thread and raises Finished.
 */
namespace PRL0HA216V2.Threading
{
	using System;
	using System.Diagnostics;
	using System.Threading;

	public class Timer
	{
		public Thread Thread { get; set; }

		private long Count { get; set; }
		private int Interval { get; set; }
		private int Delay { get; set; }
		private bool Paused { get; set; }
		private bool Stoped { get; set; }

		public event EventHandler Started;
		public event EventHandler<TimerEventArgs> Tick;
		public event EventHandler Finished;

		public Timer(int Interval)
		{
			this.Interval = Interval;
			this.Delay = 0;
			this.Count = 0;
			this.Stoped = true;
		}
		public Timer(int Delay, int Interval)
		{
			this.Delay = Delay;
			this.Interval = Interval;
			this.Count = 0;
			this.Stoped = true;
		}
		public Timer(int Interval, long Count)
		{
			this.Delay = 0;
			this.Interval = Interval;
			this.Count = Count;
			this.Stoped = true;
		}
		public Timer(int Delay, int Interval, long Count)
		{
			this.Delay = Delay;
			this.Interval = Interval;
			this.Count = Count;
			this.Stoped = true;
		}

		~Timer() { if (!Stoped) Stop(); }

		/// <summary>
		/// Resumes a paused timer while its thread exists; otherwise starts a new thread.
		/// </summary>
		public void Start()
		{
			// After a Stop the old thread may not have ended yet; wait for it, unless this is it.
			Thread Old = Thread;
			if (Stoped && Old != null && Old != Thread.CurrentThread) Old.Join();
			if (Thread == null)
			{
				Thread = new Thread(new ThreadStart(Run));
				Stoped = false;
				Paused = false;
				Thread.Start();
			}
			else Paused = false;
		}
		public void Stop()
		{
			Stoped = true;
		}
		public void Pause()
		{
			Paused = true;
		}

		private void Run()
		{
			if (Started != null) Started(this, new EventArgs());
			Stopwatch sw = new Stopwatch();
			sw.Start();
			while (Delay > 0 && !Stoped &&
				sw.Elapsed.TotalMilliseconds < Delay)
				Thread.Sleep(1);
			sw.Stop();
			long Step = 1;
			// With Count 3, ticks 1, 2 and 3 fire, then Step becomes 4 and the loop exits. With
			// Count 0 or less, only Stop ends it.
			while (!Stoped)
			{
				// While paused, Step is kept and the loop sleeps 1 ms at a time. After resuming,
				// the next Tick fires at once with the following step number.
				if (Paused)
				{
					Thread.Sleep(1);
				}
				else
				{
					if (Tick != null) Tick(this, new TimerEventArgs(Step));
					sw.Reset();
					sw.Start();
					while (Interval > 0 && !Stoped &&
						sw.Elapsed.TotalMilliseconds < Interval)
						Thread.Sleep(1);
					sw.Stop();
					Step++;
					if (Count > 0 && Step > Count)
						break;
				}
			}
			Stoped = true;
			Paused = true;
			// Clearing Thread before Finished lets a Finished handler or a later Start create a
			// fresh thread without joining this one.
			Thread = null;
			if (Finished != null) Finished(this, new EventArgs());
		}
	}
}
