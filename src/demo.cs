using System;
using System.Threading;

namespace LocalAsynch
{
  class demo
  {
    private delegate ManualResetEvent SlowCallDel(int millisecs);

    //----< make manual reset event available to whole class >---------------

    public ManualResetEvent ev;

    //----< constructor >----------------------------------------------------

    public demo()
    {
      ev = new ManualResetEvent(false);
    }
    //----< simulates a long running function call >-------------------------

    public ManualResetEvent SlowCall(int millisecs)
    {
      DateTime now = DateTime.Now;
      Console.Write("\n  starting call at {0}", now.TimeOfDay);
      ShowThread("called");
      Thread.Sleep(millisecs);
      now = DateTime.Now;
      Console.Write("\n    ending call at {0}", now.TimeOfDay);
      return ev;
    }
    //----< function called at end of async call >---------------------------

    public void CallBack(IAsyncResult ar)
    {
      DateTime now = DateTime.Now;
      Console.Write("\n  callback at {0}", now.TimeOfDay);
      ShowThread("CallBack");
      // Setting the event is what releases Main's wait after EndInvoke. The event is created
      // unsignaled and never reset, so this is the only thing that opens it.
      ev.Set();
    }
    //----< display hash code of current thread >----------------------------

    public void ShowThread(string str)
    {
      // The hash code serves as a per-thread label, so the caller, the call and the callback can
      // be compared.
      int threadID = Thread.CurrentThread.GetHashCode();
      Console.Write("\n  {0} thread id = {1}", str, threadID);
    }
    //----< demonstrate async property of slow function >--------------------

    [STAThread]
    static void Main(string[] args)
    {
      Console.Write("\n  Demonstrate Asynchronous operations ");
      Console.Write("\n =====================================\n");
      Console.Write("\n  Synchronous Call:");
      Console.Write("\n -------------------");

      demo app = new demo();

      app.ShowThread("caller");
      app.SlowCall(1000);
      Console.Write("\n\n");

      Console.Write("\n  Asynchronous Call:");
      Console.Write("\n --------------------");

      app.ShowThread("caller");
      SlowCallDel scd = new SlowCallDel(app.SlowCall);
      // The delegate runs SlowCall on a pool thread. The time printed next appears before "ending
      // call", which shows the caller was not blocked.
      IAsyncResult ar = scd.BeginInvoke(1000, null, null);
      DateTime now = DateTime.Now;
      Console.Write("\n  after asynch call time is {0}", now.TimeOfDay);
      // Waiting here gives no return value. It is there so the callback demo that follows does not
      // interleave with this call's output.
      ar.AsyncWaitHandle.WaitOne();  // wait for operation to complete
      scd.EndInvoke(ar);             // end the call, releasing its result
      Console.Write("\n\n");

      Console.Write("\n  Asynchronous Call with Callback:");
      Console.Write("\n ----------------------------------");

      app.ShowThread("caller");
      AsyncCallback pfnCallBack = new AsyncCallback(app.CallBack);
      ar = scd.BeginInvoke(1000, pfnCallBack, null);
      now = DateTime.Now;
      Console.Write("\n  after asynch call time is {0}", now.TimeOfDay);
      ManualResetEvent mr = scd.EndInvoke(ar); // get return value and 
                                             // wait for operation to complete
      mr.WaitOne();
      Console.Write("\n\n");
    }
  }
}
