// Stands in for Android's main Looper (the UI thread's message queue), with a virtual clock: installed as the host thread's
// SynchronizationContext, it runs posted work and async continuations on that thread; delayed work (Handler.PostDelayed,
// Device.StartTimer) fires only when the host advances the clock. Exceptions of posted work (async void included) reach the caller.
// The loop is not idle while an HTTP request of the process is in flight.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Stubs.Host
{
	public sealed class MainLoop : SynchronizationContext
	{
		public static new MainLoop Current { get; private set; }

		readonly object _lock = new object();
		readonly Queue<Action> _queue = new Queue<Action>();
		readonly List<(long Due, long Seq, Action Work)> _timers = new List<(long, long, Action)>();
		long _seq;
		int _asyncVoids;

		public Thread Thread { get; private set; }
		public long Now { get; private set; }
		// Real time to wait for work from other threads before calling the loop idle; longer while async void methods are running.
		public int QuietMs { get; set; } = 50;
		public int BusyQuietMs { get; set; } = 1000;
		public int TimeoutMs { get; set; } = 30000;

		static int _httpInFlight;

		// HttpClient (System.Net.WebRequest included) tells its requests' start and stop to its diagnostic listener.
		static MainLoop() => DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
		{
			if (listener.Name == "HttpHandlerDiagnosticListener")
				listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
				{
					if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref _httpInFlight);
					else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") { Interlocked.Decrement(ref _httpInFlight); lock (Current._lock) Monitor.PulseAll(Current._lock); }
				}));
		}));

		sealed class Observer<T> : IObserver<T>
		{
			readonly Action<T> _next;
			public Observer(Action<T> next) => _next = next;
			public void OnNext(T value) => _next(value);
			public void OnError(Exception error) { }
			public void OnCompleted() { }
		}

		public static MainLoop Install() => (Current = new MainLoop()).Enter();

		// The calling thread becomes the main thread: it runs the loop, and its awaits come back to the loop.
		public MainLoop Enter()
		{
			Thread = Thread.CurrentThread;
			SetSynchronizationContext(this);
			return this;
		}

		public bool IsMainThread => Thread.CurrentThread == Thread;

		public void Post(Action work)
		{
			lock (_lock) { _queue.Enqueue(work); Monitor.PulseAll(_lock); }
		}

		public void PostDelayed(Action work, long ms)
		{
			lock (_lock) { _timers.Add((Now + Math.Max(0, ms), _seq++, work)); Monitor.PulseAll(_lock); }
		}

		public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
		public override SynchronizationContext CreateCopy() => this;
		public override void OperationStarted() => Interlocked.Increment(ref _asyncVoids);
		public override void OperationCompleted() => Interlocked.Decrement(ref _asyncVoids);

		Action Next()
		{
			lock (_lock)
			{
				if (_queue.Count > 0) return _queue.Dequeue();
				var due = _timers.Where(t => t.Due <= Now).OrderBy(t => t.Due).ThenBy(t => t.Seq).ToList();
				if (due.Count == 0) return null;
				_timers.Remove(due[0]);
				return due[0].Work;
			}
		}

		public void RunUntilIdle() => RunUntil(null, TimeoutMs);

		public bool RunUntil(Func<bool> done, int timeoutMs = 30000)
		{
			Enter();
			var clock = Stopwatch.StartNew();
			while (true)
			{
				for (var work = Next(); work != null; work = Next())
				{
					work();
					if (done != null && done()) return true;
				}
				if (done != null && done()) return true;
				if (clock.ElapsedMilliseconds > timeoutMs)
				{
					if (done != null) return false;
					throw new TimeoutException($"The main loop is still busy after {timeoutMs} ms.");
				}
				lock (_lock)
				{
					if (_queue.Count == 0 && !Monitor.Wait(_lock, _asyncVoids > 0 ? BusyQuietMs : QuietMs)
						&& done == null && ThreadPool.PendingWorkItemCount == 0 && _httpInFlight == 0)
						return true;
				}
			}
		}

		public void Advance(long ms)
		{
			long end = Now + ms;
			RunUntilIdle();
			while (true)
			{
				long? due;
				lock (_lock) due = _timers.Where(t => t.Due <= end).Select(t => (long?)t.Due).Min();
				if (due == null) break;
				Now = Math.Max(Now, due.Value);
				RunUntilIdle();
			}
			Now = end;
			RunUntilIdle();
		}
	}
}
