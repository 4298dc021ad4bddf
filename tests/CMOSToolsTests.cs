/*
 * Tests the CMOS analysis tools on synthetic data: spike detection, spike-triggered averaging,
 * activity windows, trace extraction, spike peak search, the analysis runners and settings
 * persistence. Block builds a DataBlock over a sensor region from seeded noise plus three-sample
 * spikes at chosen positions, with metadata giving its time span, region and sensor IDs from Id.
 * Shorts fixes a 3×3 region at (10, 20) of 400 frames at 50 µs. Sink gathers progress reports
 * under a lock, Detect runs a SpikeDetector on one region, and Xml and Row round-trip settings
 * through XML and through their array form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.Tools;
using Branelor.DataStream;
using Branelor.DataTypes;
using Branelor.Hdf5.FileIO;
using Xunit;

namespace Branelor.Tests
{
  public class CMOSToolsTests
  {
    // Chip sensor ID of grid position (x, y), as 013/011 number them.
    static int Id(int x, int y) => (x - 1) * 65 + y;

    // A block of the region (left, top) .. +cols/rows with noise of ±noise around offset(col, row)
    // and spikes (col, row, frame, peak) drawn as 0.25·peak, peak, 0.5·peak on three samples.
    static DataBlock<T> Block<T>(int left, int top, int cols, int rows, int frames, long from, long tick, int noise,
      Func<double, T> cast, Func<int, int, int> offset, params int[][] spikes)
    {
      // Seeding from position and start keeps each block repeatable: Shorts(0, …) seeds 10·7 + 20
      // + 0 = 90, so equal calls give equal noise.
      var rnd = new Random(left * 7 + top + (int)from);
      var data = new T[frames * cols * rows];
      var v = new double[frames, cols, rows];
      // Next's upper bound is exclusive, hence noise + 1; noise 4 draws integers in -4..4.
      for (int t = 0; t < frames; t++)
        for (int c = 0; c < cols; c++)
          for (int r = 0; r < rows; r++)
            v[t, c, r] = offset(c, r) + rnd.Next(-noise, noise + 1);
      foreach (var s in spikes)
      {
        // A spike {col, row, frame, peak} needs 1 ≤ frame ≤ frames − 2. Peak −120 adds −30 on the
        // frame before and −60 on the frame after, both on top of noise, while the peak frame is
        // set to offset + peak with its noise removed.
        v[s[2] - 1, s[0], s[1]] += 0.25 * s[3];
        v[s[2], s[0], s[1]] = offset(s[0], s[1]) + s[3];
        v[s[2] + 1, s[0], s[1]] += 0.5 * s[3];
      }
      // Casting only after the spikes are added rounds each sample once; samples lie frame-major
      // with rows fastest, matching the dims {frames, cols, rows}.
      for (int t = 0; t < frames; t++)
        for (int c = 0; c < cols; c++)
          for (int r = 0; r < rows; r++)
            data[(t * cols + c) * rows + r] = cast(v[t, c, r]);
      // To is From plus the span, e.g. 400 frames × 50 = 20000; the region's right and bottom
      // corners are inclusive.
      var meta = new DataBlockMeta
      {
        From = from, To = from + frames * tick, Tick = tick,
        Region = new Frame(left, top, left + cols - 1, top + rows - 1),
        ConversionFactor = new long[cols, rows], SensorID = new int[cols, rows]
      };
      for (int c = 0; c < cols; c++)
        for (int r = 0; r < rows; r++)
        {
          meta.ConversionFactor[c, r] = 1000;
          // Sensors are numbered in columns of 65: Id(11, 22) = 10·65 + 22 = 672 and Id(12, 20) =
          // 735, which is how the tests address results.
          meta.SensorID[c, r] = Id(left + c, top + r);
        }
      return new DataBlock<T>(ref data, new[] { frames, cols, rows }, meta);
    }

    /// <summary>
    /// Region (10,20)–(12,22) with offset 0, so samples are noise plus spikes; spike {1, 2, …}
    /// lands on sensor Id(11, 22).
    /// </summary>
    static DataBlock<short> Shorts(long from, int noise, params int[][] spikes) =>
      Block(10, 20, 3, 3, 400, from, 50, noise, x => (short)Math.Round(x), (c, r) => 0, spikes);

    class Sink<T> : IProgress<T>
    {
      public readonly List<T> Items = new List<T>();
      /// <summary>
      /// Report and the runner test's reads both lock Items, so a report arriving during a read
      /// doesn't overlap it.
      /// </summary>
      public void Report(T value) { lock (Items) Items.Add(value); }
    }

    /// <summary>
    /// One region keyed 1; progress goes to a throwaway Sink.
    /// </summary>
    static Dictionary<int, List<Spike>> Detect(SpikeDetector d, DataBlock<short> b) =>
      d.Process(new Dictionary<int, DataBlock<short>> { { 1, b } }, CancellationToken.None, new Sink<int>());

    [Fact]
    public void SpikeDetector_FindsInjectedSpikes_KeepsNoiseBetweenBlocks()
    {
      // a puts peak −120 at frame 100 on Id(11, 22); b puts peak −120 at frame 250 on Id(12, 20).
      int[] a = { 1, 2, 100, -120 }, b = { 2, 0, 250, -120 };
      var det = new SpikeDetector();
      det.Settings.NoiseMeasureDuration = 1000;
      var spikes = Detect(det, Shorts(0, 4, a, b));
      Assert.Equal(new[] { Id(11, 22), Id(12, 20) }, spikes.Keys.OrderBy(k => k));
      var s = spikes[Id(11, 22)].Single();
      // The timestamp is the block's From plus frame × tick: 0 + 100 · 50 = 5000.
      Assert.Equal(100 * 50, s.TimeStamp);
      Assert.Equal(60, s.Waveform.Length); // 1000 µs + 2000 µs at 50 µs
      // 1000 / 50 = 20 samples come before the peak, so the minimum sits at index 20 of the cut
      // waveform.
      Assert.Equal(s.Waveform.Min(), s.Waveform[20]);
      Assert.InRange(s.Waveform[20], -122, -118);
      Assert.Equal(250 * 50, spikes[Id(12, 20)].Single().TimeStamp);

      // Crossing aligns on the first sample past threshold, one before the peak (-30 > 3 sigma).
      det.Settings.Threshold = 3;
      det.Settings.SpikeAlignment = enSpikeAlignment.Crossing;
      Assert.Equal(99 * 50, Detect(det, Shorts(0, 4, a)).Values.Single().Single().TimeStamp);
      det.Settings.SpikeAlignment = enSpikeAlignment.Min;
      det.Settings.Polarity = enSpikePolarity.Positive;
      // The only spikes are negative, so Positive finds none and Absolute finds a.
      Assert.Empty(Detect(det, Shorts(0, 4, a)));
      det.Settings.Polarity = enSpikePolarity.Absolute;
      Assert.Single(Detect(det, Shorts(0, 4, a)));

      // The noise of the first (loud) block is kept, so a small spike in a quiet block stays
      // below threshold until the noise measure restarts.
      det.Settings.Threshold = 5;
      det.Settings.Polarity = enSpikePolarity.Negative;
      det.StartNoiseMeasure();
      Detect(det, Shorts(0, 60));
      Assert.Empty(Detect(det, Shorts(20000, 2, a)));
      det.StartNoiseMeasure();
      Assert.Single(Detect(det, Shorts(40000, 2, a)));

      // The double overload takes the noise of each trace itself.
      var dbl = Block(10, 20, 3, 3, 400, 1000, 50, 4, x => x, (c, r) => 0, a, b);
      var found = new SpikeDetector().Process(new Dictionary<int, DataBlock<double>> { { 1, dbl } }, CancellationToken.None, new Sink<int>());
      Assert.Equal(new[] { Id(11, 22), Id(12, 20) }, found.Keys.OrderBy(k => k));
      // From 1000 shifts the timestamp to 1000 + 100 · 50 = 6000; unrounded doubles keep the peak
      // at exactly −120.
      Assert.Equal(1000 + 100 * 50, found[Id(11, 22)].Single().TimeStamp);
      Assert.Equal(-120, found[Id(11, 22)].Single().Waveform[20]);
    }

    [Fact]
    public async Task SpikeDetector_SharedSensorsShortDeadTimeAndLateSensors()
    {
      // edge spikes at frame 10 (time 500) and a at frame 200 (time 10000), both on Id(11, 22).
      int[] edge = { 1, 2, 10, -120 }, a = { 1, 2, 200, -120 };
      Func<int[][], DataBlock<double>> dbl = spikes => Block(10, 20, 3, 3, 400, 0, 50, 4, x => x, (c, r) => 0, spikes);
      // A sensor in two ROIs is reported once by either overload.
      var b = Shorts(0, 4, a);
      var d = dbl(new[] { a });
      // The same block under regions 1 and 2 yields one spike for the shared sensor, not two.
      Assert.Equal(200 * 50, new SpikeDetector().Process(new Dictionary<int, DataBlock<short>> { { 1, b }, { 2, b } },
        CancellationToken.None, new Sink<int>())[Id(11, 22)].Single().TimeStamp);
      Assert.Equal(200 * 50, new SpikeDetector().Process(new Dictionary<int, DataBlock<double>> { { 1, d }, { 2, d } },
        CancellationToken.None, new Sink<int>())[Id(11, 22)].Single().TimeStamp);

      // A dead time below one sample moves on one sample, past a spike too near the start to cut
      // out, to the next one.
      var det = new SpikeDetector();
      det.Settings.DeadTime = 0;
      // Run on the pool and raced against five seconds, so the test fails rather than waits if
      // processing doesn't finish; First() being a's spike shows the edge spike was passed over.
      var shorts = Task.Run(() => Detect(det, Shorts(0, 4, edge, a)));
      Assert.Same(shorts, await Task.WhenAny(shorts, Task.Delay(5000)));
      Assert.Equal(200 * 50, (await shorts)[Id(11, 22)].First().TimeStamp);
      var doubles = Task.Run(() => det.Process(new Dictionary<int, DataBlock<double>> { { 1, dbl(new[] { edge, a }) } }, CancellationToken.None, new Sink<int>()));
      Assert.Same(doubles, await Task.WhenAny(doubles, Task.Delay(5000)));
      Assert.Equal(200 * 50, (await doubles)[Id(11, 22)].First().TimeStamp);

      // A region first seen after the noise window, and a first packet off the repeat interval,
      // take their noise from their first trace.
      det = new SpikeDetector();
      det.Settings.NoiseMeasureDuration = 1000;
      Detect(det, Shorts(0, 4));
      // Region (30,30)–(32,32) first appears at 20000, after the 1000 noise window ended, and its
      // spike on Id(31, 32) = 30·65 + 32 = 1982 is still found.
      Assert.Equal(Id(31, 32), Detect(det, Block(30, 30, 3, 3, 400, 20000, 50, 4, x => (short)Math.Round(x), (c, r) => 0, a)).Keys.Single());
      det = new SpikeDetector();
      det.Settings.NoiseMeasureTiming = enNoiseMeasureTiming.RepeatInterval;
      // A first block starting at 400000 under RepeatInterval timing still yields a's spike.
      Assert.Single(Detect(det, Shorts(400000, 4, a)));
    }

    [Fact]
    public void StaCreator_AveragesTheFramesAroundTheTriggers()
    {
      // Sensor (1,1) spikes at 5 times; its neighbour (2,1) follows one frame later at half size.
      var frames = new[] { 60, 130, 200, 270, 340 };
      // Each trigger frame f gives sensor (1,1) peak −100 at f and sensor (2,1) peak −50 at f + 1.
      var spikes = frames.SelectMany(f => new[] { new[] { 1, 1, f, -100 }, new[] { 2, 1, f + 1, -50 } }).ToArray();
      // With the region origin at (5,5), column 1 row 1 is Id(6,6) and column 2 row 1 is Id(7,6).
      var block = Block(5, 5, 3, 3, 400, 0, 50, 2, x => x, (c, r) => 0, spikes);
      var times = new DataBufferTimestamp(new Identifier(), "t");
      times.Add(Id(6, 6), frames.Select(f => f * 50L).ToList());
      // One trigger is fewer than MinimumEventCount 3, so Id(5,5) gets no average.
      times.Add(Id(5, 5), new List<long> { 5000 });
      var stas = new DataBufferSta();
      var sta = new StaCreator();
      sta.Settings.MinimumEventCount = 3;
      sta.Settings.PreSpikeInterval = 500;
      // 500 / 50 = 10 frames before and 1000 / 50 = 20 frames after give the 30-frame averages
      // checked below.
      sta.Settings.PostSpikeInterval = 1000;
      var progress = new Sink<int>();
      sta.Process(times, block, stas, CancellationToken.None, progress);
      // Progress counts the spikes of the sensors taken, up to 100.
      Assert.Equal(100, progress.Items.Max());

      Assert.False(stas.Exist(Id(5, 5)));
      Assert.Equal(5, stas.GetN(Id(6, 6)));
      var avg = stas.Get(Id(6, 6));
      Assert.Equal(new[] { 30, 3, 3 }, avg.Dims);
      // Index 10 is the trigger frame (−100); index 9 holds 0.25 · −100 = −25; index 12 in column
      // 2 is the frame after the neighbour's peak, 0.5 · −50 = −25; index 20 is averaged noise
      // only.
      Assert.InRange(avg.Get(10, 1, 1), -102, -98);
      Assert.InRange(avg.Get(9, 1, 1), -27, -23);
      Assert.InRange(avg.Get(12, 2, 1), -27, -23);
      Assert.InRange(avg.Get(20, 1, 1), -2, 2);
    }

    [Fact]
    public void ActivityExtractor_ReportsEachActivityTypePerWindow()
    {
      // Two regions, 2x2 sensors each, 200 µs per frame; windows of 100 frames, baseline 100 frames.
      var rois = new Dictionary<int, InfoFrame>();
      foreach (int id in new[] { 1, 2 })
        rois[id] = new InfoFrame { ID = id, Tick = 200, Frame = new Frame(id * 10, 5, id * 10 + 1, 6) };
      // Sensor offsets: (0,0) 100, (0,1) 110, (1,0) 120, (1,1) 130.
      Func<int, int, int> offset = (c, r) => 100 + 10 * (c * 2 + r);
      foreach (enActivityType type in new[] { enActivityType.MaxAmplitude, enActivityType.MeanAmplitude, enActivityType.SpikeCount })
      {
        var ax = new ActivityExtractor();
        ax.Settings.ActivityType = type;
        // 20000 / 200 = 100 frames per window; eight 50-frame blocks make 400 frames, hence four
        // windows.
        ax.Settings.UpdateWindow = 20000;
        ax.Settings.MeasureStdDevWindow = 20000;
        ax.Settings.ActivityThresholdFactor = 6;
        ax.SensorRois = rois;
        ax.Initialize();
        var windows = new List<ActivityExtractor.DataEventArgs>();
        var sums = new List<ActivityExtractor.SumActivityEventArgs>();
        ax.EvtData += windows.Add;
        ax.EvtSumActivity += sums.Add;
        for (int k = 0; k < 8; k++)
        {
          // Region 1 sensor (col 1, row 0) spikes at frames 160, 270 and 280; region 2 (0,1) at 360.
          var sp1 = new[] { 160, 270, 280 }.Where(f => f / 50 == k).Select(f => new[] { 1, 0, f % 50, -200 }).ToArray();
          var sp2 = new[] { 360 }.Where(f => f / 50 == k).Select(f => new[] { 0, 1, f % 50, -200 }).ToArray();
          // Block k covers frames 50k..50k+49, so frame 270 lands in block 5 at frame 20.
          ax.Process(new Dictionary<int, DataBlock<short>>
          {
            { 1, Block(10, 5, 2, 2, 50, k * 10000, 200, 3, x => (short)x, offset, sp1) },
            { 2, Block(20, 5, 2, 2, 50, k * 10000, 200, 3, x => (short)x, offset, sp2) }
          });
        }
        Assert.Equal(4, windows.Count);
        // 19800 = 99 · 200, the start of the window's last frame.
        Assert.Equal(19800, windows[0].Packets[1].Data[0].TimeStamp);
        // Window 3 covers frames 300–399, where region 1 has no spike, so its means rounded to
        // tens equal the offsets.
        var last = windows[3].Packets;
        if (type == enActivityType.MaxAmplitude)
        {
          // the peak sample: offset + (-200)
          Assert.Equal(-80, windows[1].Packets[1].Data[0].Data[2]);
          Assert.Equal(new[] { 0, 0, 0, 0 }, windows[1].Packets[2].Data[0].Data);
          Assert.Equal(-90, last[2].Data[0].Data[1]);
        }
        else if (type == enActivityType.MeanAmplitude)
          Assert.Equal(new[] { 100, 110, 120, 130 }, last[1].Data[0].Data.Select(m => (int)Math.Round(m / 10.0) * 10));
        else
        {
          // Region 1's sensor (1,0) reads 3 in the last window, counting its spikes at frames 160,
          // 270 and 280 from earlier windows too.
          Assert.Equal(new[] { 0, 0, 3, 0 }, last[1].Data[0].Data);
          Assert.Equal(new[] { 0, 1, 0, 0 }, last[2].Data[0].Data);
          // Per-frame running spike counts of both regions, summed: window 3 counts 2, window 4 counts 1.
          Assert.Equal(new[] { 0, 1, 2, 1 }, sums.Select(e => e.SumActivity.Last()));
          // One running-count entry per frame of the 100-frame window.
          Assert.Equal(100, sums[2].SumActivity.Length);
        }
      }
    }

    [Fact]
    public void ActivityExtractor_InitializeAndNewRoisStartAfresh()
    {
      var rois = new Dictionary<int, InfoFrame>();
      foreach (int id in new[] { 1, 2 })
        rois[id] = new InfoFrame { ID = id, Tick = 200, Frame = new Frame(id * 10, 5, id * 10 + 1, 6) };
      var one = new Dictionary<int, InfoFrame> { { 2, rois[2] } };
      // packet builds one block per listed region, all samples 100 ± 3, with region 2's spike at
      // column 0, row 0.
      int[] both = { 1, 2 }, two = { 2 };
      // Blocks of the regions ids around 100, region 2 with a spike at frame spike (0: none).
      Func<int[], long, int, int, Dictionary<int, DataBlock<short>>> packet = (ids, from, frames, spike) => ids.ToDictionary(id => id,
        id => Block(id * 10, 5, 2, 2, frames, from, 200, 3, x => (short)x, (c, r) => 100, id == 2 && spike > 0 ? new[] { new[] { 0, 0, spike, -200 } } : new int[0][]));

      // Windows and baseline of 100 frames. A sum round left open by region 2 alone is dropped by
      // Initialize and by new regions; regions set anew from EvtData get no sum from the old
      // worker still ending its block (a spike in its second window).
      var ax = new ActivityExtractor();
      ax.Settings.ActivityType = enActivityType.SpikeCount;
      ax.Settings.UpdateWindow = 20000;
      ax.Settings.MeasureStdDevWindow = 20000;
      ax.Settings.ActivityThresholdFactor = 6;
      ax.SensorRois = rois;
      var sums = new List<int>();
      ax.EvtSumActivity += e => sums.Add(e.SumActivity.Sum());
      ax.Process(packet(both, 0, 100, 0));
      ax.Process(packet(two, 20000, 100, 50));
      ax.Initialize();
      ax.Process(packet(both, 40000, 100, 0));
      ax.Process(packet(two, 60000, 100, 50));
      ax.SensorRois = rois;
      ax.Process(packet(both, 80000, 100, 0));
      ax.SensorRois = one;
      ax.Process(packet(two, 100000, 100, 0));
      bool drop = true;
      // On the first window of the next block, the handler resets SensorRois once, while that
      // block's worker still has its second window, with the spike at frame 150, to finish.
      ax.EvtData += e => { if (drop) { drop = false; ax.SensorRois = one; } };
      ax.Process(packet(two, 120000, 200, 150));
      // Five sums are emitted and each is zero, so no round holding region 2's spikes reached
      // EvtSumActivity.
      Assert.Equal(new[] { 0, 0, 0, 0, 0 }, sums);

      // A mean window cut by Initialize averages the samples after it.
      var mx = new ActivityExtractor();
      mx.Settings.ActivityType = enActivityType.MeanAmplitude;
      mx.Settings.UpdateWindow = 20000;
      mx.SensorRois = one;
      var means = new List<int>();
      mx.EvtData += e => means.AddRange(e.Packets[2].Data[0].Data);
      mx.Process(packet(two, 0, 50, 0));
      mx.Initialize();
      // Two 50-frame blocks fill one 100-frame window around the Initialize call.
      mx.Process(packet(two, 10000, 50, 0));
      Assert.Equal(new[] { 100, 100, 100, 100 }, means.Select(m => (int)Math.Round(m / 10.0) * 10));
    }

    [Fact]
    public void TraceExtractor_ReturnsOneTracePerRoiSensor()
    {
      var a = Block(1, 1, 2, 2, 20, 500, 50, 100, x => (short)x, (c, r) => 0);
      var b = Block(30, 40, 2, 2, 20, 500, 50, 100, x => (short)x, (c, r) => 0);
      var tx = new TraceExtractor();
      tx.Settings.AddRoi(7, new List<InfoSensor> { new InfoSensor { ID = 1, GridX = 2, GridY = 1 }, new InfoSensor { ID = 2, GridX = 31, GridY = 41 } });
      tx.Settings.AddRoi(8, new List<InfoSensor> { new InfoSensor { ID = 3, GridX = 1, GridY = 2 } });
      // The input blocks are keyed 0 and 1, yet the ROI sensors are found by grid position within
      // each block's region.
      var packets = tx.Process(new Dictionary<int, DataBlock<short>> { { 0, a }, { 1, b } }, CancellationToken.None, null);
      Assert.Equal(new[] { 1, 2 }, packets[7].Data.Keys.OrderBy(k => k));
      // Grid (2,1) in the block at (1,1) is column 1, row 0; grid (31,41) in the block at (30,40)
      // is column 1, row 1.
      Assert.Equal(a.Get(1, 0), packets[7].Data[1].Data);
      Assert.Equal(b.Get(1, 1), packets[7].Data[2].Data);
      Assert.Equal(a.Get(0, 1), packets[8].Data.Single().Value.Data);
      // The trace's timestamp is the block's From, 500.
      Assert.Equal(500, packets[8].Data[3].TimeStamp);
    }

    [Fact]
    public void SpikePeakActivity_ReturnsSensorsAtLocalMaxima()
    {
      var mea = new SettingsCMOSMea();
      mea.Reset(enChipType.nMos16, "chip", "1");
      var spikes = new Dictionary<int, List<Spike>>();
      Action<int, int, int> put = (x, y, n) => spikes[Id(x, y)] = Enumerable.Range(0, n).Select(i => new Spike(Id(x, y), i)).ToList();
      // (10,10) with 30 spikes outranks its neighbours with 15, 12 and 8; (40,50) with 20 outranks
      // (40,51) with 18.
      put(10, 10, 30); put(11, 10, 15); put(10, 11, 12); put(9, 9, 8);
      put(40, 50, 20); put(40, 51, 18);
      put(60, 5, 5); // a lone peak below MinimumSpikes
      var peaks = new SpikePeakActivity { SettingsCMosMea = mea }.Process(spikes);
      Assert.Equal(new[] { Id(10, 10), Id(40, 50) }, peaks.OrderBy(p => p));
    }

    /// <summary>
    /// Counts its runs and reports 50, then 100, through the handler it is given.
    /// </summary>
    class Tool : CMosToolBase
    {
      public int Runs;
      public Tool() : base(new Identifier()) { }
      protected override void Process(CancellationToken cancellationToken, IProgress<int> progressHandler)
      {
        Runs++;
        progressHandler.Report(50);
        progressHandler.Report(100);
      }
      protected override void OnSetState() { }
      protected override void OnModeChanged(enProcessingMode newMode) { }
      public override void HandleOpenFile() { }
    }

    class NoRunner : BaseAnalysisSettings
    {
      /// <summary>
      /// A settings entry with no runner; the list runner below still runs the entries after it.
      /// </summary>
      public override IAnalysisRunner CreateRunner() => null;
    }

    [Fact]
    public void Runners_RunTasksInOrder_ToolRunnerReportsAndHonoursCancel()
    {
      var log = new List<int>();
      Func<int, TaskAnalysisSettings> tasks = n =>
      {
        var t = new TaskAnalysisSettings();
        // The first task waits 20 ms before logging n, so n logged before n + 1 shows that each
        // task awaits the one before it.
        t.Tasks.Enqueue(async () => { await Task.Delay(20); lock (log) log.Add(n); });
        t.Tasks.Enqueue(() => { lock (log) log.Add(n + 1); return Task.FromResult(0); });
        return t;
      };
      Assert.True(AnalysisRunnerFactory.CreateAnalysisRunner(tasks(1)).RunAsync().Wait(5000));
      // The three entries run in list order: 3 and 4, then the NoRunner entry, then 5 and 6.
      Assert.True(AnalysisRunnerFactory.CreateAnalysisRunner(new BaseAnalysisSettings[] { tasks(3), new NoRunner(), tasks(5) }).RunAsync().Wait(5000));
      Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, log);

      var id = Guid.NewGuid();
      var tool = new Tool();
      var done = new Sink<Tuple<Guid, int>>();
      var task = new Sink<Tuple<Guid, int>>();
      var runner = new ToolRunner(new ToolAnalysisSettings(tool, id) { ToolProgressHandler = done, TaskProgressHandler = task });
      Assert.True(runner.ProcessAsync(42).Wait(5000));
      Assert.Equal(1, tool.Runs);
      // ToolProgressHandler gets the settings id paired with the value passed to ProcessAsync.
      Assert.Equal(Tuple.Create(id, 42), done.Items.Single());
      // The tool's two reports are waited for and sorted, so they may arrive after ProcessAsync
      // completes and in either order.
      Assert.True(SpinWait.SpinUntil(() => { lock (task.Items) return task.Items.Count == 2; }, 5000));
      Assert.Equal(new[] { 50, 100 }, task.Items.Select(t => t.Item2).OrderBy(p => p));

      // With a token already cancelled, ProcessAsync still completes without fault, the tool does
      // not run again and no completion is reported.
      var cancelled = new ToolRunner(new ToolAnalysisSettings(tool, id) { ToolProgressHandler = done, CancellationToken = new CancellationToken(true) });
      Assert.True(cancelled.ProcessAsync(99).Wait(5000));
      Assert.Equal(1, tool.Runs);
      Assert.Single(done.Items);
    }

    static T Xml<T>(Action<XmlWriter> write, Func<T> make, Action<T, XmlReader> read)
    {
      var sw = new StringWriter();
      // The writer is disposed before ToString so its output is flushed.
      using (var w = XmlWriter.Create(sw))
        write(w);
      var copy = make();
      using (var r = XmlReader.Create(new StringReader(sw.ToString())))
        read(copy, r);
      return copy;
    }

    static T Row<T>(SettingsBase s, T into) where T : SettingsBase
    {
      // A settings type with no H5 fields must give an empty row, and one with fields a non-empty
      // row.
      Assert.Equal(s.GetH5DataType().Count == 0, s.ToArray().Length == 0);
      into.ToObject(s.ToArray(), s.Version);
      return into;
    }

    [Fact]
    public void Settings_RoundTripThroughXmlRowsAndCopy()
    {
      var det = new SettingsSpikeDetector("d")
      {
        Threshold = 4.5, Polarity = enSpikePolarity.Absolute, DeadTime = 700, ExtractWaveform = false,
        PreDetectionInterval = 300, PostDetectionInterval = 900, SpikeAlignment = enSpikeAlignment.MaxSlope,
        NoiseMeasure = enNoiseMeasure.MedianAbsoluteDeviation, NoiseMeasureTiming = enNoiseMeasureTiming.RepeatInterval,
        NoiseMeasureDuration = 1234, NoiseMeasureRepeatInterval = 5678
      };
      // dkey covers every field set above plus SpikeDetectionMethod, so the XML copy, the row copy
      // and Copy must each match on all of them.
      Func<SettingsSpikeDetector, string> dkey = d => string.Join(",", d.Threshold, d.Polarity, d.DeadTime, d.ExtractWaveform,
        d.PreDetectionInterval, d.PostDetectionInterval, d.SpikeAlignment, d.NoiseMeasure, d.NoiseMeasureTiming,
        d.NoiseMeasureDuration, d.NoiseMeasureRepeatInterval, d.SpikeDetectionMethod);
      Assert.Equal(dkey(det), dkey(Xml(det.WriteTemplate, () => new SettingsSpikeDetector("d"), (c, r) => c.ReadTemplate(r))));
      Assert.Equal(dkey(det), dkey(Row(det, new SettingsSpikeDetector("x"))));
      var dc = new SettingsSpikeDetector("y");
      dc.Copy((SettingsBase)det);
      Assert.Equal(dkey(det), dkey(dc));

      var act = new SettingsActivityExtractor("a")
      {
        ActivityType = enActivityType.MeanAmplitude, UpdateWindow = 11, AccumulateWindow = 22, MeasureStdDevWindow = 33,
        MeasureStdDevWindowOffset = 44, ActivityThresholdFactor = 5.5m, MaxSamplingTick = 66, SpikeDetectionDeadTime = 77
      };
      // Passing false zeroes MaxSamplingTick on both sides, leaving the XML comparison to the
      // other fields.
      Func<SettingsActivityExtractor, bool, string> akey = (a, tick) => string.Join(",", a.ActivityType, a.UpdateWindow,
        a.AccumulateWindow, a.MeasureStdDevWindow, a.MeasureStdDevWindowOffset, a.ActivityThresholdFactor,
        a.SpikeDetectionDeadTime, tick ? a.MaxSamplingTick : 0);
      // The XML carries no MaxSamplingTick.
      Assert.Equal(akey(act, false), akey(Xml(act.Write, () => new SettingsActivityExtractor("b"), (c, r) => c.Read(r)), false));
      Assert.Equal(akey(act, true), akey(Row(act, new SettingsActivityExtractor("c")), true));
      var ac = new SettingsActivityExtractor("d");
      ac.Copy((SettingsBase)act);
      Assert.Equal(akey(act, true), akey(ac, true));

      var sta = new SettingsStaCreator("s") { MinimumEventCount = 3, PreSpikeInterval = 4, PostSpikeInterval = 5 };
      var sr = Row(sta, new SettingsStaCreator("t"));
      // STA and peak settings are checked by the row round trip only.
      Assert.Equal(new long[] { 3, 4, 5 }, new long[] { sr.MinimumEventCount, sr.PreSpikeInterval, sr.PostSpikeInterval });
      var peak = new SettingsSpikePeakActivity("p") { MinimumSpikes = 7, SpatialFilterSmoothing = 2.5m };
      var pr = Row(peak, new SettingsSpikePeakActivity("q"));
      Assert.Equal(Tuple.Create(7, 2.5m), Tuple.Create(pr.MinimumSpikes, pr.SpatialFilterSmoothing));

      var trace = new SettingsTraceExtractor();
      trace.AddRoi(3, new List<InfoSensor> { new InfoSensor { ID = 9 } });
      var tc = Row(trace, new SettingsTraceExtractor());
      tc.Copy(trace);
      Assert.True(tc.HasRoi(3));
      // After the original's RemoveRois, the copy still has ROI 3, so it does not share the
      // original's ROI store.
      trace.RemoveRois();
      Assert.True(tc.HasRoi(3));
    }
  }
}
