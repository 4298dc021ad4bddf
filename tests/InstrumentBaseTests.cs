/*
 * Exercises the instrument base, its unit converter and its selection grid from a caller's side. A
 * Recorder subclass logs the packets and threads its DoWork sees, and its Gate and Entered events
 * let a test hold a packet inside DoWork while it calls Break, Finish or Start again. State events
 * are collected before Start so the whole sequence is seen. The converter tests pin the integer
 * base units implied by the expected numbers, and the grid tests feed synthetic mouse events and
 * check the one-based cells reported through EvtSelect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Xunit;
using BConvert = Branelor.InstrumentBase.Convert;

namespace Branelor.Tests
{
  public class InstrumentBaseTests
  {
    // A caller's instrument: records the packets it is handed and the thread it runs on.
    class Recorder : Instrument<short>
    {
      /// <summary>
      /// Packet start values in the order DoWork received them; in asynchronous mode it is written
      /// off the test thread, hence the lock in DoWork.
      /// </summary>
      public readonly List<long> Seen = new List<long>();
      /// <summary>
      /// Distinct managed thread ids DoWork ran on, used to tell a synchronous run from a queued
      /// one.
      /// </summary>
      public readonly HashSet<int> Threads = new HashSet<int>();
      /// <summary>
      /// Starts open so DoWork never waits; tests that need a packet held in DoWork replace it with
      /// a closed event and open it later.
      /// </summary>
      public ManualResetEventSlim Gate = new ManualResetEventSlim(true);
      /// <summary>
      /// Set at the top of DoWork, so a test waiting on it knows the first packet has been taken
      /// and is now blocked on Gate.
      /// </summary>
      public ManualResetEventSlim Entered = new ManualResetEventSlim(false);
      /// <summary>
      /// Counts Initialize calls; the synchronous test expects exactly one after Start and two Work
      /// calls.
      /// </summary>
      public int Initialized;

      public Recorder(bool asynchron) : base(7, "recorder", asynchron) { }

      public override void Initialize() { Initialized++; }

      public override void DoWork(Dictionary<int, RawDataPacket<short>> packets)
      {
        Entered.Set();
        // The 5000 ms timeout keeps a test that never opens Gate from hanging forever.
        Gate.Wait(5000);
        lock (Seen)
        {
          Seen.Add(packets[0].From);
          Threads.Add(Thread.CurrentThread.ManagedThreadId);
        }
      }
    }

    /// <summary>
    /// Builds a one-entry packet keyed 0 whose single chunk on channel 0 holds three samples,
    /// spanning from to from + 3; DoWork reads packets[0].From back, so each packet is identified
    /// by from.
    /// </summary>
    static Dictionary<int, RawDataPacket<short>> Packet(long from)
    {
      var chunk = new DataChunk<short>(0, from, false, new short[] { 1, 2, 3 });
      return new Dictionary<int, RawDataPacket<short>> { { 0, new RawDataPacket<short>(from, from + 3, new Dictionary<int, DataChunk<short>> { { 0, chunk } }) } };
    }

    /// <summary>
    /// Subscribes before Start so no state change is missed; finished is set on DataQueueFinished,
    /// which is what the asynchronous tests wait on before inspecting Seen.
    /// </summary>
    static List<Recorder.enState> WatchStates(Recorder r, ManualResetEventSlim finished)
    {
      var states = new List<Recorder.enState>();
      r.EvtState += (s, e) =>
      {
        lock (states) states.Add(e.State);
        if (e.State == Recorder.enState.DataQueueFinished) finished.Set();
      };
      return states;
    }

    [Fact]
    public void Instrument_SynchronousWork_RunsDoWorkOnCallersThread()
    {
      // false selects synchronous work, so each Work call is expected to run DoWork before
      // returning.
      var r = new Recorder(false);
      r.Start();
      r.Work(Packet(10));
      r.Work(Packet(20));
      Assert.Equal(1, r.Initialized);
      Assert.Equal(new long[] { 10, 20 }, r.Seen);
      // Every DoWork call must have run on the test's own thread, so Threads holds only that id.
      Assert.Equal(new[] { Thread.CurrentThread.ManagedThreadId }, r.Threads);
    }

    [Fact]
    public void Instrument_AsynchronousWork_PassesPacketsInOrderThroughTheQueue()
    {
      var r = new Recorder(true);
      var finished = new ManualResetEventSlim();
      var states = WatchStates(r, finished);
      r.Start();
      // 200 packets with start values 0..199; Seen must hold them in exactly this order, showing
      // the queue is first in, first out.
      for (int i = 0; i < 200; i++) r.Work(Packet(i));
      // Finish lets the queue drain and end, which raises DataQueueFinished once the last packet
      // is done.
      r.Finish();

      Assert.True(finished.Wait(5000));
      Assert.Equal(200, r.Seen.Count);
      for (int i = 0; i < 200; i++) Assert.Equal(i, r.Seen[i]);
      Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, r.Threads);
      // Only these two states are expected for a plain start, fill and finish, with no clearing or
      // other state in between.
      Assert.Equal("DataQueueStarted,DataQueueFinished", string.Join(",", states));
    }

    [Fact]
    public void Instrument_Break_DropsQueuedPackets()
    {
      // A closed Gate holds the first packet in DoWork so the other 19 stay queued when Break is
      // called.
      var r = new Recorder(true) { Gate = new ManualResetEventSlim(false) };
      var finished = new ManualResetEventSlim();
      WatchStates(r, finished);
      r.Start();
      for (int i = 0; i < 20; i++) r.Work(Packet(i));
      // Waiting for Entered guarantees packet 0 has left the queue before Break, so the expected
      // result is deterministic.
      Assert.True(r.Entered.Wait(5000));
      r.Break();
      // Opening Gate only after Break lets packet 0 finish; the 19 still queued are expected to be
      // dropped, so Seen ends as just { 0 }.
      r.Gate.Set();

      Assert.True(finished.Wait(5000));
      Assert.Equal(new long[] { 0 }, r.Seen);
    }

    [Fact]
    public void Instrument_StartedAgainBeforeTheQueueEnds_KeepsWorking()
    {
      var r = new Recorder(true) { Gate = new ManualResetEventSlim(false) };
      var finished = new ManualResetEventSlim();
      WatchStates(r, finished);
      r.Start();
      r.Work(Packet(0));
      Assert.True(r.Entered.Wait(5000));
      // Finish is called while packet 0 is still blocked, and Start follows before the queue has
      // had a chance to end.
      r.Finish();
      r.Start();
      r.Gate.Set();
      // The renewed Start must cancel the pending finish: within 300 ms no DataQueueFinished may
      // arrive even though the queue is empty.
      Assert.False(finished.Wait(300));
      r.Work(Packet(1));
      // Only this second Finish ends the queue, after packet 1 has been processed on the same run.
      r.Finish();

      Assert.True(finished.Wait(5000));
      Assert.Equal(new long[] { 0, 1 }, r.Seen);
    }

    [Fact]
    public void Instrument_QueueLimit_WatchdogReportsAndClearsTheQueue()
    {
      // Gate is closed so DoWork blocks on the first packet and the remaining 29 pile up past the
      // limit of 5.
      var r = new Recorder(true) { Gate = new ManualResetEventSlim(false) };
      var finished = new ManualResetEventSlim();
      var states = WatchStates(r, finished);
      Recorder.QueueLimitEventArgs limit = null;
      // Captures the arguments of the limit change so its flag and size can be checked once the
      // queue has finished.
      r.EvtQueueLimit += e => limit = e;
      var reported = new List<long>();
      var cleared = new ManualResetEventSlim();
      // Collects every queue size the watchdog reports; the lock is needed because the callback
      // may run on another thread.
      r.EvtWatchdog += e => { lock (reported) reported.Add(e.DataQueueSize); };
      r.EvtState += (s, e) => { if (e.State == Recorder.enState.DataQueueCleared) cleared.Set(); };

      // Limit is enabled with a maximum of 5 before Start.
      r.SetDataQueueLimit(true, 5);
      r.Start();
      for (int i = 0; i < 30; i++) r.Work(Packet(i));

      // Waiting for DataQueueCleared before opening Gate shows the watchdog cleared the queue
      // while DoWork was still blocked.
      Assert.True(cleared.Wait(5000));
      r.Gate.Set();
      r.Finish();
      Assert.True(finished.Wait(5000));

      Assert.True(limit.DataQueueLimited);
      Assert.Equal(5, limit.DataQueueMaxSize);
      // 29 is the queue size with 30 packets sent and one held in DoWork, so the watchdog must
      // have seen the full backlog.
      lock (reported) Assert.Contains(29L, reported);
      // Clearing dropped queued packets, so fewer than the 30 sent reach DoWork.
      Assert.True(r.Seen.Count < 30);
      Assert.Contains(Recorder.enState.DataQueueCleared, states);
    }

    [Fact]
    public void Convert_UnitStringsToNumbersAndBack()
    {
      // Expected values show the base units: distance in micrometres (45 cm is 450000 µm),
      // frequency in hertz, time in microseconds (35 min is 2100 s, so 2100000000 µs), voltage in
      // nanovolts (45 mV is 45000000 nV) and current in nanoamperes (3 µA is 3000 nA).
      Assert.Equal(450000, BConvert.Distance("45 cm"));
      Assert.Equal("45 cm", BConvert.Distance(450000));
      // 3000 µm is a whole number of millimetres and prints as 3 mm, while 1500 µm is not and
      // stays in µm.
      Assert.Equal("3 mm", BConvert.Distance(3000));
      Assert.Equal("1500 \u00b5m", BConvert.Distance(1500));
      Assert.Equal(10000, BConvert.Frequency("10 kHz"));
      Assert.Equal("10 kHz", BConvert.Frequency(10000));
      Assert.Equal(1500, BConvert.Frequency(BConvert.Frequency(1500)));
      Assert.Equal(2100000000L, BConvert.Time("35 min"));
      Assert.Equal("35 min", BConvert.Time(2100000000L));
      Assert.Equal("1500 ms", BConvert.Time(1500000L));
      // With a unit named, the value is cut rather than rounded: 2999999 µs gives 2 s, and 45999
      // nV gives 45 µV.
      Assert.Equal("2 s", BConvert.Time(2999999L, "s"));
      Assert.Equal(45000000L, BConvert.Voltage("45 mV"));
      Assert.Equal("-2 mV", BConvert.Voltage(-2000000L));
      Assert.Equal("45 \u00b5V", BConvert.Voltage(45999L, "\u00b5V"));
      Assert.Equal(3000L, BConvert.Current("3 \u00b5A"));
      Assert.Equal("3 A", BConvert.Current(3000000000L));
      Assert.Equal("7 mA", BConvert.Current(7000000L, "mA"));
    }

    [Fact]
    public void Convert_TimeOfWholeThousandsOfSecondsTakesTheLargestFittingUnit()
    {
      // 3000000000 µs is 3000 s, a whole 50 min; 1000 s is not a whole number of minutes and stays
      // in seconds; 216000 s is 3600 min and so a whole 60 h.
      Assert.Equal("50 min", BConvert.Time(3000000000L));
      Assert.Equal("1000 s", BConvert.Time(1000000000L));
      Assert.Equal("60 h", BConvert.Time(216000000000L));
    }

    [Fact]
    public void Convert_ToleranceDoublesAndMalformedTextThrows()
    {
      // A leading ± doubles the value: ± 5 ms gives 10000 µs and ± 1 µV gives 2000 nV.
      Assert.Equal(10000L, BConvert.Time("\u00b1 5 ms"));
      Assert.Equal(2000L, BConvert.Voltage("\u00b1 1 \u00b5V"));
      // Each of these is expected to throw ArgumentException: a value with no space before its
      // unit, an unsupported unit such as kV, a frequency of 1000000 Hz, and 5 µs asked for in
      // hours.
      Assert.Throws<ArgumentException>(() => BConvert.Distance("450\u00b5m"));
      Assert.Throws<ArgumentException>(() => BConvert.Voltage("45 kV"));
      Assert.Throws<ArgumentException>(() => BConvert.Frequency(1000000));
      Assert.Throws<ArgumentException>(() => BConvert.Time(5L, "h"));
    }

    // A caller's grid that hands mouse input to the control as WinForms would.
    class Grid : SelectionGrid
    {
      /// <summary>
      /// Calling the protected mouse handlers directly lets the test drive selection without a real
      /// window message loop.
      /// </summary>
      public void Press(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
      public void Move(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y, 0)); }
      public void Release(int x, int y) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
    }

    [Fact]
    public void SelectionGrid_ClickAndDragRaiseEvtSelectWithOneBasedCells()
    {
      Gui.Run(() =>
      {
        using (var form = new Form())
        {
          // Selection must be enabled or no EvtSelect would be expected from the clicks.
          var grid = new Grid { EnableSelection = true };
          form.Controls.Add(grid);
          // 8 columns by 6 rows of 10 x 10 cells, so the grid is expected to size itself to 80 px
          // wide.
          grid.CreateGrid(8, 6, new Size(10, 10), SelectionGrid.enStyle.Rectangles);
          var selections = new List<SelectionGrid.SelectEventArgs>();
          grid.EvtSelect += e => selections.Add(e);

          // cell (3, 2) spans pixels 21..30 × 11..20
          grid.Press(25, 15);
          // Press and release in the same cell select that single cell, so Left equals Right and
          // Top equals Bottom.
          grid.Release(25, 15);
          // drag from cell (2, 2) to cell (5, 4)
          grid.Press(15, 15);
          // Moving to (45, 35) extends the drag into cell (5, 4), which becomes the selection's
          // bottom-right corner.
          grid.Move(45, 35);
          grid.Release(45, 35);

          Assert.Equal(80, grid.Width);
          Assert.Equal(2, selections.Count);
          Assert.Equal(new[] { 3, 2, 3, 2 }, new[] { selections[0].Left, selections[0].Top, selections[0].Right, selections[0].Bottom });
          Assert.Equal(new[] { 2, 2, 5, 4 }, new[] { selections[1].Left, selections[1].Top, selections[1].Right, selections[1].Bottom });
          Assert.Equal(SelectionGrid.enType.GridElement, selections[1].Type);
        }
      });
    }

    [Fact]
    public void SelectionGrid_HeadersAndAutoSizedCellsStayInLine()
    {
      Gui.Run(() =>
      {
        using (var form = new Form())
        {
          // The interactive border adds clickable row and column headers; the 5 px gap offsets the
          // headers from the grid by one pixel, as the header and row spans below show.
          var grid = new Grid { EnableSelection = true, InteractiveBorder = true, InteractiveBorderGap = 5 };
          form.Controls.Add(grid);
          var selections = new List<SelectionGrid.SelectEventArgs>();
          grid.EvtSelect += e => selections.Add(e);
          Func<int, int, string> click = (x, y) =>
          {
            selections.Clear();
            grid.Press(x, y);
            grid.Release(x, y);
            // Formats the first selection as its type and top-left cell, or "none" when a click
            // raised no event.
            return selections.Count == 0 ? "none" : selections[0].Type + " " + selections[0].Left + "," + selections[0].Top;
          };

          // 20x10 cells: row header 2 spans y 25..34, beside grid row 2 (y 26..35)
          grid.CreateGrid(4, 3, new Size(20, 10), SelectionGrid.enStyle.Rectangles);
          // A click in the header area at y 30 lies inside header row 2 and is reported as column
          // 0, row 2.
          Assert.Equal("RowElement 0,2", click(5, 30));

          // resized to 20x20 cells: the placeholder (1,1) spans 26..45, row header 2 spans y 45..64
          var cells = new List<Point>();
          // Every cell except (1, 1) is listed, since 1 + 1 is not greater than 2, leaving (1, 1)
          // as a placeholder.
          for (int column = 1; column <= 4; column++)
            for (int row = 1; row <= 3; row++)
              if (column + row > 2) cells.Add(new Point(column, row));
          grid.CreateGrid(cells, new Size(10, 10), SelectionGrid.enStyle.Rectangles);
          grid.AutoSizeElements = true;
          // With AutoSizeElements on, an 80 x 60 control turns the 10 x 10 cells into 20 x 20
          // ones; the click at (30, 30) must still map to the missing (1, 1) cell.
          grid.Size = new Size(80, 60);
          Assert.Equal("GridElement 1,1", click(30, 30));
          Assert.Equal("RowElement 0,2", click(10, 50));

          // an empty grid resizes without cells
          grid.CreateGrid(new List<Point>(), new Size(10, 10), SelectionGrid.enStyle.Rectangles);
          // Resizing an empty grid must not fail, and clicks on it must raise no selection.
          grid.Size = new Size(90, 70);
          Assert.Equal("none", click(30, 30));
        }
      });
    }
  }
}
