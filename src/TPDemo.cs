using System;
using System.Threading;

namespace ThreadPoolDemo
{
	class TPDemo
	{
		public WaitCallback callback = null;

		private TPDemo()
		{
			lock(this)
			{
				// The event is created signaled, so it must be reset before Main waits; otherwise
				// wait() would return at once.
				ev.Reset();
				// Each job adds one to the shared count when it is created, before Main queues it;
				// callbackHandler takes one off on report.
				Interlocked.Increment(ref refCount_);
				rand_ = new Random();
			}
		}
		private static void wait()
		{
			ev.WaitOne();
		}

		//Callback Method
		private void threadProc(Object message)
		{   // thread start method
			int num;

			lock(typeof(TPDemo))
			{
				// Next(9) yields 0..8, so a job takes 1 to 9 steps, which is 0.5 to 4.5 seconds.
				num = rand_.Next(9) + 1;
			}

			// simulate doing number of work iterations. Actually, the thread is going to sleep for 500 milliseconds
			// and when the thread is awake, it's going to count one more of the iterations that the thread's going to stay 
			for(int iterations = 0; iterations < num; ++iterations)
			{
				Console.Write("\n  Thread #{0} working", Thread.CurrentThread.GetHashCode());
				Thread.Sleep(500);
			}
			string msg = "finished after " + num.ToString() + " iterations\n";
			// With no callback assigned, the count never drops back and Main waits forever.
			if(callback != null)
				callback(msg);
		}
		private static void callbackHandler(Object message)
		{
			string rcvdMsg = "";
			lock(rcvdMsg)
			{
				rcvdMsg = (string)message;
			}
			Console.Write("\n  Thread #{0} calling back with message: {1}", Thread.CurrentThread.GetHashCode(), rcvdMsg);
			// Only the report that brings the count to zero signals the event.
			if(Interlocked.Decrement(ref refCount_) == 0)
			{
				lock(ev)
				{
					ev.Set();
				}
			}
		}
		static void Main(string[] args)
		{
			Console.Write("\n  Processing Dispatched to ThreadPool Threads");
			Console.Write("\n =============================================\n");

			// assign a callback method
			TPDemo tp1 = new TPDemo();
			tp1.callback += new WaitCallback(callbackHandler);
			// dispatch to pool thread
			WaitCallback cb1 = new WaitCallback(tp1.threadProc);
			ThreadPool.QueueUserWorkItem(cb1, null);

			// assign a callback method
			TPDemo tp2 = new TPDemo();
			tp2.callback += new WaitCallback(callbackHandler);
			// dispatch to pool thread
			WaitCallback cb2 = new WaitCallback(tp2.threadProc);
			ThreadPool.QueueUserWorkItem(cb2, null);

			// assign a callback method
			TPDemo tp3 = new TPDemo();
			tp3.callback += new WaitCallback(callbackHandler);
			// dispatch to pool thread
			WaitCallback cb3 = new WaitCallback(tp3.threadProc);
			ThreadPool.QueueUserWorkItem(cb3, null);

			// Pool threads are background threads, so returning from Main without waiting would
			// end them unfinished.
			wait(); // waits until the work items are all done
			Console.Write("\n\n");
		}

		// This counter tracks the completion of the three WaitCallback methods queued to the ThreadPool
		private static int refCount_ = 0; 
		// Manual Reset Event
		private static ManualResetEvent ev = new ManualResetEvent(true);

		private static Random rand_;
	}
}
