using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Branelor.Tests
{
  /// <summary>
  /// Runs test bodies that use WinForms controls on one thread, as an application's UI thread
  /// would: Mono's WinForms posts asynchronous continuations to the thread that created the
  /// first control, so every control must be made and pumped there.
  /// </summary>
  static class Gui
  {
    static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

    static Gui()
    {
      var thread = new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true, Name = "GUI" };
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
    }

    public static void Run(Action body)
    {
      Exception error = null;
      var done = new ManualResetEventSlim();
      work.Add(() =>
      {
        try { body(); }
        catch (Exception e) { error = e; }
        finally { done.Set(); }
      });
      done.Wait();
      if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
    }
  }
}
