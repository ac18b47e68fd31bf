// The headless phone's UI thread: one thread running a queue under its own SynchronizationContext,
// as Android's main looper does.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;

namespace StandIn
{
	public class UiLoop : SynchronizationContext
	{
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action> ();
		readonly Thread thread;
		readonly Action<Exception> crash;
		int running;
		long lastWork = Environment.TickCount64;

		public UiLoop (Action<Exception> onCrash)
		{
			crash = onCrash;
			thread = new Thread (Loop) { IsBackground = true, Name = "main" };
			thread.Start ();
		}

		public bool OnThread { get { return Thread.CurrentThread == thread; } }

		void Loop ()
		{
			SetSynchronizationContext (this);
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo ("fr-FR");
			foreach (var action in queue.GetConsumingEnumerable ()) {
				Interlocked.Exchange (ref running, 1);
				try {
					action ();
				} catch (Exception e) {
					crash (e);
				} finally {
					Interlocked.Exchange (ref lastWork, Environment.TickCount64);
					Interlocked.Exchange (ref running, 0);
				}
			}
		}

		public void Post (Action action)
		{
			Interlocked.Exchange (ref lastWork, Environment.TickCount64);
			if (!queue.IsAddingCompleted)
				queue.Add (action);
		}

		/// <summary>Runs at once on the UI thread, or is posted from another thread.</summary>
		public void Run (Action action)
		{
			if (OnThread)
				action ();
			else
				Post (action);
		}

		/// <summary>Runs on the UI thread and waits for the result.</summary>
		public T Call<T> (Func<T> f)
		{
			if (OnThread)
				return f ();
			T result = default (T);
			Exception error = null;
			using (var done = new ManualResetEventSlim ()) {
				Post (() => {
					try { result = f (); } catch (Exception e) { error = e; } finally { done.Set (); }
				});
				done.Wait ();
			}
			if (error != null)
				throw error;
			return result;
		}

		public override void Post (SendOrPostCallback d, object state) { Post (() => d (state)); }
		public override void Send (SendOrPostCallback d, object state) { Call (() => { d (state); return 0; }); }
		public override SynchronizationContext CreateCopy () { return this; }

		/// <summary>Nothing queued nor running, and nothing ran for the given time.</summary>
		public bool IdleFor (int ms)
		{
			return queue.Count == 0 && Interlocked.CompareExchange (ref running, 0, 0) == 0 && Environment.TickCount64 - Interlocked.Read (ref lastWork) >= ms;
		}

		public void Stop () { queue.CompleteAdding (); }
	}
}
