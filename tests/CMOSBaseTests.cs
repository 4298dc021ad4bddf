/*
 * Tests the queue-based pipeline stages, the cancellable analysis tool and the data buffers of the
 * CMOS base library, using small subclasses declared here. Stage and Source record each packet
 * their HandleData receives. The States helper collects queue state events and releases a waiting
 * test thread on the finished state. Gate and Step events hold a worker inside a packet or a step,
 * so queue limits, Break and cancellation can be seen while work is still pending. The buffer test
 * fills spike, timestamp, sensor and STA buffers and checks their contents, their byte round trips
 * and the order of their state events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.DataTypes;
using Branelor.Hdf5.FileIO;
using Xunit;

namespace Branelor.Tests
{
  public class CMOSBaseTests
  {
    // A caller's pipeline stage: records what it is handed.
    class Stage : ToolInQueueBase<int>
    {
      /// <summary>
      /// In asynchronous mode this list is filled on the worker thread, so HandleData adds to it
      /// under a lock.
      /// </summary>
      public readonly List<int> Seen = new List<int>();
      /// <summary>
      /// It starts set, so packets pass at once. A test that swaps in an unset event keeps the
      /// first packet inside HandleData, and later packets wait in the queue until the test sets
      /// it.
      /// </summary>
      public ManualResetEventSlim Gate = new ManualResetEventSlim(true);
      /// <summary>
      /// Counts Initialize calls; the asynchronous test expects exactly one after Start and 100
      /// packets.
      /// </summary>
      public int Initialized;

      /// <summary>
      /// asynchron chooses between handling Work on the caller's thread (false) and queuing it for
      /// a worker (true), as the first test shows.
      /// </summary>
      public Stage(bool asynchron) : base(3, "stage", Guid.NewGuid(), asynchron) { }

      public override void Initialize() { Initialized++; }

      protected override void HandleData(int packet)
      {
        // The 5000 ms timeout keeps a handler from blocking for ever if a test never opens the
        // gate.
        Gate.Wait(5000);
        lock (Seen) Seen.Add(packet);
      }
    }

    // A caller's source stage: what it produces goes through its own queue.
    class Source : ToolOutQueueBase<int>
    {
      public readonly List<int> Seen = new List<int>();
      public Source() : base(4, "source", Guid.NewGuid()) { }
      public override void Initialize() { }
      /// <summary>
      /// AddToQueue is the producing side: values go into the source's own queue and come back
      /// through HandleData in the order produced, 7 then 8 in the test.
      /// </summary>
      public void Produce(int value) { AddToQueue(value); }
      protected override void HandleData(int packet) { lock (Seen) Seen.Add(packet); }
    }

    /// <summary>
    /// Call this before Start so the first state event is not missed. The returned list is filled
    /// on whichever thread raises the event, hence the lock.
    /// </summary>
    static List<enQueueState> States(ToolQueueBase<int> tool, ManualResetEventSlim finished)
    {
      var states = new List<enQueueState>();
      tool.EvtQueueState += e =>
      {
        lock (states) states.Add(e.State);
        // Finished is the last state of a run, so setting the event here tells the test that
        // handling is over before it reads Seen.
        if (e.State == enQueueState.DataQueueFinished) finished.Set();
      };
      return states;
    }

    [Fact]
    public void ToolQueue_SynchronousAndAsynchronousWork()
    {
      var direct = new Stage(false);
      direct.Start();
      // With asynchron false, Work hands the packet straight to HandleData, so Seen holds it as
      // soon as Work returns, without Finish.
      direct.Work(5);
      Assert.Equal(new[] { 5 }, direct.Seen);

      var stage = new Stage(true);
      var finished = new ManualResetEventSlim();
      var states = States(stage, finished);
      stage.Start();
      // Packets 0 to 99 are queued faster than the worker may take them; the assertion below
      // requires that they arrive in queue order.
      for (int i = 0; i < 100; i++) stage.Work(i);
      // Finish lets the queue drain before the finished state is raised, and the test waits on
      // that event rather than sleeping before it compares.
      stage.Finish();
      Assert.True(finished.Wait(5000));
      Assert.Equal(Enumerable.Range(0, 100), stage.Seen);
      Assert.Equal(1, stage.Initialized);
      // A normal drained run raises exactly these two states, with no Cleared between them.
      Assert.Equal(new[] { enQueueState.DataQueueStarted, enQueueState.DataQueueFinished }, states.ToArray());

      var source = new Source();
      var sourceFinished = new ManualResetEventSlim();
      States(source, sourceFinished);
      source.Start();
      source.Produce(7);
      source.Produce(8);
      source.Finish();
      Assert.True(sourceFinished.Wait(5000));
      Assert.Equal(new[] { 7, 8 }, source.Seen);
    }

    [Fact]
    public void ToolQueue_LimitClearsAndBreakDrops()
    {
      // The gate starts closed, so packet 0 stays inside HandleData and every later packet piles
      // up in the queue.
      var stage = new Stage(true) { Gate = new ManualResetEventSlim(false) };
      var finished = new ManualResetEventSlim();
      var states = States(stage, finished);
      var cleared = new ManualResetEventSlim();
      var sizes = new List<long>();
      QueueLimitEventArgs limit = null;
      stage.EvtQueueLimit += e => limit = e;
      stage.EvtQueueWatchdog += e => { lock (sizes) sizes.Add(e.DataQueueSize); };
      stage.EvtQueueState += e => { if (e.State == enQueueState.DataQueueCleared) cleared.Set(); };
      // Sets a limit of 10 queued packets with clearing turned on; passing it raises EvtQueueLimit
      // and clears the queue.
      stage.SetDataQueueLimit(true, 10);
      stage.Start();
      for (int i = 0; i < 50; i++) stage.Work(i);
      Assert.True(cleared.Wait(5000));
      // 49 matches packets 1 to 49 waiting behind the held packet 0 before the clear.
      lock (sizes) Assert.Contains(49L, sizes);
      Assert.True(limit.DataQueueLimited);

      // more work queues up behind the blocked handler, then Break drops it
      for (int i = 50; i < 60; i++) stage.Work(i);
      // Break is called while the handler is still blocked, so packets 50 to 59 never reach
      // HandleData. Opening the gate afterwards lets packet 0 finish and the run end.
      stage.Break();
      stage.Gate.Set();
      Assert.True(finished.Wait(5000));
      // Only packet 0, which was already inside HandleData, is recorded; the limit clear and Break
      // dropped all the others.
      Assert.Equal(new[] { 0 }, stage.Seen);
      Assert.Contains(enQueueState.DataQueueCleared, states);
    }

    /// <summary>
    /// Report is called on the thread running Process, not the test thread, so the values are added
    /// under a lock.
    /// </summary>
    class Progress : IProgress<int>
    {
      public readonly List<int> Values = new List<int>();
      public void Report(int value) { lock (Values) Values.Add(value); }
    }

    // A caller's analysis tool: ten steps, then it marks its interval done up to 1000.
    class Tool : CMosAnalysisToolBase
    {
      /// <summary>
      /// Managed thread id of the thread that ran Process, compared with the test thread to show
      /// that ProcessAsync runs it elsewhere.
      /// </summary>
      public int Thread;
      /// <summary>
      /// Counts OnSetState calls: the two SetState calls in Process give 2.
      /// </summary>
      public int StateCalls;
      /// <summary>
      /// Set by default. The cancellation test starts it unset, so Process waits before its first
      /// step.
      /// </summary>
      public ManualResetEventSlim Step = new ManualResetEventSlim(true);
      public Tool() : base(new Identifier("Tool", Guid.NewGuid(), "1", Guid.NewGuid())) { }

      protected override void Process(CancellationToken token, IProgress<int> progress)
      {
        Thread = System.Threading.Thread.CurrentThread.ManagedThreadId;
        SetState(enState.BusyProcessing);
        for (int i = 1; i <= 10; i++)
        {
          Step.Wait(5000);
          // The token is checked after each wait and before Report, so a token cancelled during
          // the wait stops the loop before any progress value is reported.
          token.ThrowIfCancellationRequested();
          progress.Report(i * 10);
        }
        // Marks the tool's interval as processed up to time 1000, which makes an interval from 0
        // to 1000 count as complete.
        SetIntervalTimeStamp(1000);
        SetState(enState.Idle);
      }
      protected override void OnSetState() { StateCalls++; }
      protected override void OnModeChanged(enProcessingMode newMode) { }
      public override void HandleOpenFile() { }
    }

    [Fact]
    public void CMosTool_ProcessAsyncProgressCancellationAndIntervals()
    {
      var tool = new Tool();
      var states = new List<CMosToolBase.enState>();
      tool.EvtState += e => states.Add(e.State);
      tool.SetInterval(new AnalysisInfo.Interval { ID = 1, From = 0, To = 1000 });
      // The wanted interval has the same ID and bounds as the tool's own, and it stays incomplete
      // until Process stamps 1000.
      var wanted = new Dictionary<int, AnalysisInfo.Interval> { { 1, new AnalysisInfo.Interval { ID = 1, From = 0, To = 1000 } } };
      Assert.False(tool.IsAnalysisComplete(wanted));

      var progress = new Progress();
      // The assertions below depend on Process having finished within this 5 s wait.
      tool.ProcessAsync(CancellationToken.None, progress).Wait(5000);
      Assert.NotEqual(System.Threading.Thread.CurrentThread.ManagedThreadId, tool.Thread);
      // Ten steps report 10, 20, up to 100, in order.
      Assert.Equal(Enumerable.Range(1, 10).Select(i => i * 10), progress.Values);
      Assert.Equal(new[] { CMosToolBase.enState.BusyProcessing, CMosToolBase.enState.Idle }, states.ToArray());
      Assert.Equal(2, tool.StateCalls);
      Assert.True(tool.IsAnalysisComplete(wanted));
      // ClearIntervals drops the recorded progress, so the same wanted interval is incomplete
      // again.
      tool.ClearIntervals();
      Assert.False(tool.IsAnalysisComplete(wanted));

      // cancelled while running: the task ends cancelled before the last step
      var running = new Tool { Step = new ManualResetEventSlim(false) };
      var cts = new CancellationTokenSource();
      var partial = new Progress();
      var task = running.ProcessAsync(cts.Token, partial);
      // The token is cancelled before Step is set, so when Process passes its first wait the token
      // is already cancelled, whether the task had started or not.
      cts.Cancel();
      running.Step.Set();
      // Task.Wait wraps the cancellation in an AggregateException. Rethrowing the inner exception
      // lets ThrowsAny match OperationCanceledException or its TaskCanceledException subtype.
      Assert.ThrowsAny<OperationCanceledException>(() => { try { task.Wait(5000); } catch (AggregateException e) { throw e.InnerException; } });
      Assert.Empty(partial.Values);
    }

    [Fact]
    public void DataBuffers_AddGetAndRaiseTheirStates()
    {
      var owner = new Identifier("Owner", Guid.NewGuid(), "1", Guid.NewGuid());
      var spikes = new DataBufferSpike(owner, "spikes");
      var spikeStates = new List<DataBufferBase.enState>();
      spikes.EvtState += e => spikeStates.Add(e.State);
      spikes.Add(new Spike(5, 100, new[] { 1.0, 2.0 }));
      spikes.Add(new List<Spike> { new Spike(5, 300, new[] { 3.0, 4.0 }), new Spike(9, 200, new[] { 5.0, 6.0 }) });
      spikes.Add(9, new List<Spike> { new Spike(9, 400, new[] { 7.0, 8.0 }) });
      // Count is taken over all sensors: two spikes each on sensors 5 and 9. Every waveform has
      // two samples.
      Assert.Equal(4, spikes.Count);
      Assert.Equal(2, spikes.WaveformLength);
      // Get returns a sensor's spikes in the order they were added, 100 then 300, and an empty
      // list, not null, for a sensor with none.
      Assert.Equal(new long[] { 100, 300 }, spikes.Get(5).Select(s => s.TimeStamp));
      Assert.Empty(spikes.Get(6));

      var bytes = spikes.ToArray();
      var copy = new DataBufferSpike(owner, "copy");
      // ToData reads the bytes into a fresh buffer. Sensor 9 is checked because its spikes came
      // through both the list overload and the per-sensor overload.
      copy.ToData(bytes, bytes.Length / 4);
      Assert.Equal(new long[] { 200, 400 }, copy.Get(9).Select(s => s.TimeStamp));
      Assert.Equal(new[] { 7.0, 8.0 }, copy.Get(9)[1].Waveform);
      // a buffer without spikes, or whose first sensor has none, writes what it holds
      var sparse = new DataBufferSpike(owner, "sparse");
      Assert.Empty(sparse.ToArray());
      // An empty list for sensor 1 adds nothing to the bytes, so the buffer writes exactly the one
      // spike added after it.
      sparse.Add(1, new List<Spike>());
      sparse.Add(copy.Get(9)[1]);
      Assert.Equal(copy.Get(9)[1].ToArray(), sparse.ToArray());
      spikes.Clear();
      // Each of the three Add calls raises a single Modified, even when it adds several spikes,
      // and Clear raises Cleared.
      Assert.Equal(new[] { DataBufferBase.enState.Modified, DataBufferBase.enState.Modified, DataBufferBase.enState.Modified, DataBufferBase.enState.Cleared }, spikeStates.ToArray());

      var stamps = new DataBufferTimestamp(owner, "stamps");
      var stampStates = new List<DataBufferBase.enState>();
      stamps.EvtState += e => stampStates.Add(e.State);
      stamps.Add(2, 10);
      stamps.Add(new Dictionary<int, List<long>> { { 2, new List<long> { 30, 20 } }, { 4, new List<long> { 5 } } });
      // Timestamps keep insertion order per sensor; 30 before 20 shows that they are not sorted.
      Assert.Equal(new long[] { 10, 30, 20 }, stamps.Get(2));
      // Count sums over sensors: three for sensor 2 and one for sensor 4.
      Assert.Equal(4, stamps.Count);
      stamps.NotifyFinished();
      Assert.Equal(new[] { DataBufferBase.enState.Modified, DataBufferBase.enState.Modified, DataBufferBase.enState.Finished }, stampStates.ToArray());
      // Get() hands out a copy: adding while walking it is safe
      foreach (var pair in stamps.Get()) stamps.Add(pair.Key + 10, pair.Value);
      // Sensors 12 and 14 get the same lists as 2 and 4, doubling the count from 4 to 8.
      Assert.Equal(8, stamps.Count);

      var sensors = new DataBufferSensor<short>(owner, "sensors");
      var sensorStates = new List<DataBufferBase.enState>();
      sensors.EvtState += e => sensorStates.Add(e.State);
      Assert.False(sensors.HasData());
      // Setting Entities directly raises Modified and makes HasData true.
      sensors.Entities = new Dictionary<int, DataBlock<short>> { { 1, new DataBlock<short>(new[] { 2, 2, 2 }, new DataBlockMeta()) } };
      Assert.True(sensors.HasData());
      sensors.Clear();
      Assert.Equal(new[] { DataBufferBase.enState.Modified, DataBufferBase.enState.Cleared }, sensorStates.ToArray());

      // STA: two triggers on a ramp block average to the window around them
      var sta = new DataBufferSta(owner, "sta");
      var staStates = new List<DataBufferBase.enState>();
      sta.EvtState += e => staStates.Add(e.State);
      var data = Enumerable.Range(0, 20).Select(i => (double)i).ToArray();
      // A ramp of values 0 to 19 spread over 0 to 1000 at tick 50, so sample i sits at time 50 *
      // i.
      var block = new DataBlock<double>(ref data, new[] { 20, 1, 1 }, new DataBlockMeta { From = 0, To = 1000, Tick = 50 });
      // Four samples per sweep, which fits 100 before plus 100 after the trigger at tick 50.
      sta.Create(7, new DataBlockMeta { Tick = 50 }, new[] { 4, 1, 1 });
      // Trigger 300 is sample 6; the window from 100 before covers samples 4 to 7.
      sta.Sum(7, block, 300, 100, 100);
      // Trigger 500 covers samples 8 to 11. Averaged with the first sweep this gives (4 + 8) / 2 =
      // 6, then 7, 8 and 9.
      sta.Sum(7, block, 500, 100, 100);
      // Trigger 980 needs data up to 1080, past the block's end at 1000, so it is not summed and
      // the sweep count stays 2.
      sta.Sum(7, block, 980, 100, 100);
      Assert.Equal(2, sta.GetN(7));
      Assert.Equal(new[] { 6.0, 7.0, 8.0, 9.0 }, sta.Get(7).Data);
      // Four doubles of 8 bytes each.
      Assert.Equal(4 * 8, sta.ToArray(7).Length);
      var exported = new double[4];
      Buffer.BlockCopy(sta.ToArray(7), 0, exported, 0, 4 * 8);
      Assert.Equal(sta.Get(7).Data, exported);
      // a created block with no sweep yet averages to zeros
      sta.Create(3, new DataBlockMeta { Tick = 50 }, new[] { 4, 1, 1 });
      // No sweep has been summed into block 3, so its average is four zeros.
      Assert.Equal(new double[4], sta.Get(3).Data);
      Assert.Equal(new ulong[] { 4, 1, 1 }, sta.GetDimension(7));
      Assert.Null(sta.Get(8));
      Assert.Equal(3, staStates.Count(s => s == DataBufferBase.enState.Modified));
    }
  }
}
