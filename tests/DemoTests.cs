/*
 * Runs the demo assembly's entry point once on a background thread, captures everything it writes
 * to the console, and checks that text section by section. All three tests share the lazily built
 * output. Each test cuts out the text between two headings, checks that given phrases appear in
 * order, and compares thread ids parsed from it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace LocalAsynch
{
  public class DemoTests
  {
    //----< runs the program once through its entry point, bounded >------

    private static readonly Lazy<string> output = new Lazy<string>(() =>
    {
      StringWriter sw = new StringWriter();
      TextWriter old = Console.Out;
      // Console output is process-wide, so it is redirected before the thread starts to capture
      // every write from Main.
      Console.SetOut(sw);
      Thread main = new Thread(() =>
        Assembly.Load("demo").EntryPoint.Invoke(null, new object[] { new string[0] }));
      // As a background thread, a Main that never returns cannot keep the test process alive after
      // the 30-second join gives up.
      main.IsBackground = true;
      main.Start();
      bool done = main.Join(30000);
      Console.SetOut(old);
      Assert.True(done, "Main did not return within 30 seconds");
      return sw.ToString();
    });

    //----< text of one section, from its heading to the next >-------------

    private static string Section(string heading, string next)
    {
      string text = output.Value;
      int start = text.IndexOf(heading, StringComparison.Ordinal);
      Assert.True(start >= 0, heading + " missing");
      // The next heading is searched from start onward, so an earlier occurrence of it cannot end
      // the section.
      int end = next == null ? text.Length : text.IndexOf(next, start, StringComparison.Ordinal);
      return text.Substring(start, end - start);
    }

    private static string Id(string section, string who)
    {
      // Yields an empty string when no line matches the pattern.
      return Regex.Match(section, who + @" thread id = (\d+)").Groups[1].Value;
    }

    private static void InOrder(string section, params string[] parts)
    {
      int at = -1;
      foreach (string part in parts)
      {
        // Each search begins just past the previous match, so parts found at 5 then 12 pass, while
        // a part found only before the previous one gives -1 and fails.
        int next = section.IndexOf(part, at + 1, StringComparison.Ordinal);
        Assert.True(next > at, part + " not in order in:" + section);
        at = next;
      }
    }

    [Fact]
    public void SynchronousCallRunsOnCallersThread()
    {
      string s = Section("Synchronous Call:", "Asynchronous Call:");
      InOrder(s, "caller thread id", "starting call at", "called thread id", "ending call at");
      Assert.Equal(Id(s, "caller"), Id(s, "called"));
    }

    [Fact]
    public void AsynchronousCallDoesNotBlockCaller()
    {
      string s = Section("Asynchronous Call:", "Asynchronous Call with Callback:");
      InOrder(s, "caller thread id", "after asynch call time", "ending call at");
      Assert.NotEqual(Id(s, "caller"), Id(s, "called"));
    }

    [Fact]
    public void CallbackSignalsEventAndReleasesMain()
    {
      string s = Section("Asynchronous Call with Callback:", null);
      InOrder(s, "caller thread id", "after asynch call time", "ending call at", "callback at", "CallBack thread id");
      Assert.NotEqual(Id(s, "caller"), Id(s, "CallBack"));
    }
  }
}
