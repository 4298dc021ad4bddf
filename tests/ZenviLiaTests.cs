using System;
using System.Linq;
using Branelor.DataStream;
using Xunit;
using ZenviLia;
using ZenviLia.BlockAggregation;
using ZenviLia.SpaceAggregation;
using ZenviLia.SpaceFilter;
using ZenviLia.TimeAggregation;
using ZenviLia.TimeFilter;

namespace Branelor.Tests
{
  public class ZenviLiaTests
  {
    // A block {frames, cols, rows} with value f(frame, col, row); Tick 1000 µs gives 1 kHz.
    static DataBlock<double> Block(int frames, int cols, int rows, Func<int, int, int, double> f)
    {
      var data = new double[frames * cols * rows];
      for (int t = 0; t < frames; t++)
        for (int c = 0; c < cols; c++)
          for (int r = 0; r < rows; r++)
            data[(t * cols + c) * rows + r] = f(t, c, r);
      return new DataBlock<double>(ref data, new[] { frames, cols, rows }, new DataBlockMeta { Tick = 1000 });
    }

    static double Sin(double hz, int t) => Math.Sin(2 * Math.PI * hz * t / 1000);

    // Amplitude of the hz component over the last second (1000 samples) of a trace.
    static double Amp(double[] y, double hz)
    {
      double re = 0, im = 0;
      for (int t = y.Length - 1000; t < y.Length; t++)
      {
        re += y[t] * Math.Cos(2 * Math.PI * hz * t / 1000);
        im += y[t] * Math.Sin(2 * Math.PI * hz * t / 1000);
      }
      return 2 * Math.Sqrt(re * re + im * im) / 1000;
    }

    [Fact]
    public void TimeFilters_KeepTheirBandAndCarryStateAcrossBlocks()
    {
      // Channel k = col*2+row carries amplitude k+1 of each tone.
      var tones = Block(2000, 2, 2, (t, c, r) => (c * 2 + r + 1) * (Sin(10, t) + Sin(200, t)));
      var before = (double[])tones.Data.Clone();
      var low = new FilterPipeline { new ButterLowPass(4, 50) }.Apply(tones);
      Assert.Equal(before, tones.Data);
      for (int k = 0; k < 4; k++)
      {
        var y = low.Get(k / 2, k % 2);
        Assert.InRange(Amp(y, 10), 0.98 * (k + 1), 1.02 * (k + 1));
        Assert.True(Amp(y, 200) < 0.01 * (k + 1));
      }

      // offset 5 and a slow drift under a 100 Hz tone
      var drift = Block(2000, 2, 2, (t, c, r) => 5 + 3 * Sin(0.3, t) + Sin(100, t));
      new FilterPipeline { new BesselHighPass(2, 10) }.ApplyInplace(drift);
      var h = drift.Get(1, 0).Skip(1000).ToArray();
      Assert.True(Math.Abs(h.Average()) < 0.02);
      Assert.InRange(Math.Sqrt(h.Average(v => v * v)), 0.97 / Math.Sqrt(2), 1.02 / Math.Sqrt(2));

      var band = new FilterPipeline { new ButterBandPass(2, 100, 40) }.Apply(Block(2000, 1, 1, (t, c, r) => Sin(20, t) + Sin(100, t) + Sin(300, t)));
      var b = band.Get(0, 0);
      Assert.InRange(Amp(b, 100), 0.98, 1.02);
      Assert.True(Amp(b, 20) < 0.02 && Amp(b, 300) < 0.02);

      // two consecutive blocks filter as one long one
      var whole = new FilterPipeline { new BesselLowPass(4, 50) }.Apply(tones);
      var split = new FilterPipeline { new BesselLowPass(4, 50) };
      var first = Block(1000, 2, 2, (t, c, r) => tones.Get(t, c, r));
      var second = Block(1000, 2, 2, (t, c, r) => tones.Get(t + 1000, c, r));
      split.ApplyInplace(first);
      split.ApplyInplace(second);
      for (int i = 0; i < whole.Data.Length; i++)
        Assert.Equal(whole.Data[i], i < first.Data.Length ? first.Data[i] : second.Data[i - first.Data.Length], 9);
    }

    [Fact]
    public void SpaceFilters_SpreadOneBrightSensor()
    {
      // Uniform(2): 5 taps of 1/5. A bright 9 at col 0, row 0 of frame 1 spreads to a[col]*g[row]/25,
      // a and g being the (x5) results of the column pass on {9,0,0,0} and the row pass on {1,0,0}.
      var expected = new[]
      {
        (BorderHandlingMethod.ConstantZero, new[] { 9, 9, 9, 0.0 }, new[] { 1, 1, 1.0 }),
        (BorderHandlingMethod.Nearest, new[] { 27, 18, 9, 0.0 }, new[] { 3, 2, 1.0 }),
        (BorderHandlingMethod.Mirror, new[] { 18, 18, 9, 0.0 }, new[] { 2, 2, 1.0 }),
        (BorderHandlingMethod.Wrap, new[] { 9, 9, 18, 9.0 }, new[] { 1, 2, 2.0 }),
        (BorderHandlingMethod.ConstantMean, new[] { 13.5, 11.25, 11.25, 4.5 }, new[] { 5 / 3.0, 5 / 3.0, 5 / 3.0 }),
      };
      foreach (var (method, a, g) in expected)
      {
        var block = Block(2, 4, 3, (t, c, r) => t == 1 && c == 0 && r == 0 ? 9 : 0);
        new Uniform(2, method).Apply(block);
        for (int c = 0; c < 4; c++)
          for (int r = 0; r < 3; r++)
          {
            Assert.Equal(0, block.Get(0, c, r), 12);
            Assert.True(Math.Abs(a[c] * g[r] / 25 - block.Get(1, c, r)) < 1e-12, $"{method} at {c},{r}: {block.Get(1, c, r)}");
          }
      }

      // Gaussian (sigma 1, 9 taps) of a unit centre in a 9x9 frame keeps its mass, falls by e^-1/2 per step
      var gauss = Block(1, 9, 9, (t, c, r) => c == 4 && r == 4 ? 1 : 0);
      Gaussian.ApplyStatic(gauss, 1, BorderHandlingMethod.ConstantZero);
      Assert.Equal(1, gauss.Data.Sum(), 12);
      Assert.Equal(Math.Exp(0.5), gauss.Get(0, 4, 4) / gauss.Get(0, 5, 4), 12);
      Assert.Equal(Math.Exp(0.5), gauss.Get(0, 4, 4) / gauss.Get(0, 4, 3), 12);
      Assert.Equal(Math.Exp(1), gauss.Get(0, 4, 4) / gauss.Get(0, 3, 5), 12);
      Assert.Throws<ArgumentException>(() => new Gaussian(0, BorderHandlingMethod.ConstantZero));

      // Laplacian = original minus smoothed
      var lap = Block(1, 9, 9, (t, c, r) => c == 4 && r == 4 ? 1 : 0);
      new Laplacian(1, BorderHandlingMethod.ConstantZero).Apply(lap);
      Assert.Equal(0, lap.Data.Sum(), 12);
      for (int i = 0; i < lap.Data.Length; i++)
        Assert.Equal((i == 4 * 9 + 4 ? 1 : 0) - gauss.Data[i], lap.Data[i], 12);
    }

    [Fact]
    public void TraceCorrections_OffsetScalingAndOutliers()
    {
      // offsets 10*col+row measured on the first block, reused on the next
      var offset = new OffsetFilter(0);
      var first = Block(4, 2, 3, (t, c, r) => 10 * c + r + (t % 2 == 0 ? -1 : 1));
      offset.Apply(first);
      Assert.All(first.Data, v => Assert.Equal(1, Math.Abs(v), 12));
      var next = Block(4, 2, 3, (t, c, r) => 100 + t);
      offset.Apply(next);
      Assert.Equal(100 + 3 - (10 * 1 + 2), next.Get(3, 1, 2), 12);
      Assert.Equal(100 - (10 * 0 + 1), next.Get(0, 0, 1), 12);
      // along columns (axis 1) and along rows (axis 2) of 4 frames; the row offsets are reused
      var byCol = Block(4, 2, 3, (t, c, r) => 10 * t + r + (c == 0 ? -1 : 1));
      new OffsetFilter(1).Apply(byCol);
      Assert.All(byCol.Data, v => Assert.Equal(1, Math.Abs(v), 12));
      var rowOffset = new OffsetFilter(2);
      var byRow = Block(4, 2, 3, (t, c, r) => 10 * t + c + r);
      rowOffset.Apply(byRow);
      Assert.Equal(new double[] { -1, 0, 1 }, Enumerable.Range(0, 3).Select(r => byRow.Get(3, 1, r)));
      var nextRow = Block(4, 2, 3, (t, c, r) => 100);
      rowOffset.Apply(nextRow);
      Assert.Equal(100 - (10 * 3 + 1 + 1), nextRow.Get(3, 1, 2), 12);

      // std scaling: every trace gets std 1, a constant trace stays as it is
      var std = Block(4, 2, 3, (t, c, r) => c == 1 && r == 2 ? 7 : 5 + (c * 3 + r + 1) * (t % 2 == 0 ? -1 : 1));
      new StdScalingFilter(0).Apply(std);
      Assert.Equal(5 / 1.0 + 1, std.Get(1, 0, 0), 12);
      Assert.Equal(5 / 4.0 + 1, std.Get(1, 1, 0), 12);
      Assert.Equal(7, std.Get(3, 1, 2), 12);

      var dScaled = Block(3, 2, 3, (t, c, r) => t + 1);
      new ScalingFilter(new double[,] { { 0.5, 1, 2 }, { 3, 4, 5 } }).Apply(dScaled);
      var lScaled = Block(3, 2, 3, (t, c, r) => t + 1);
      new ScalingFilter(new long[,] { { 1, 2, 3 }, { 4, 5, 6 } }).Apply(lScaled);
      Assert.Equal(3 * 2.0, dScaled.Get(2, 0, 2), 12);
      Assert.Equal(2 * 4.0, dScaled.Get(1, 1, 1), 12);
      Assert.Equal(3 * 4.0, lScaled.Get(2, 1, 0), 12);
      Assert.Equal(1 * 3.0, lScaled.Get(0, 0, 2), 12);

      // 36 channels of std 9..11; in the second block channel (2,3) has std 100
      Func<int, int, int, double> calm = (t, c, r) => (9 + 2 * (c * 6 + r) / 35.0) * (t % 2 == 0 ? -1 : 1);
      var quiet = Block(10, 6, 6, calm);
      var quietBefore = (double[])quiet.Data.Clone();
      new OutlierFilter().Apply(quiet);
      Assert.Equal(quietBefore, quiet.Data);
      var noisy = Block(10, 6, 6, (t, c, r) => c == 2 && r == 3 ? 100 * (t % 2 == 0 ? -1 : 1) : calm(t, c, r));
      new OutlierFilter().Apply(noisy);
      for (int c = 0; c < 6; c++)
        for (int r = 0; r < 6; r++)
          Assert.Equal(c == 2 && r == 3 ? new double[10] : Enumerable.Range(0, 10).Select(t => calm(t, c, r)).ToArray(), noisy.Get(c, r));
    }

    [Fact]
    public void Aggregations_LabelBlobsAndReduceTimeAndSpace()
    {
      // frames 4, cols 5, rows 3. Blob A: a U in frame 0 (cols 0 and 2, rows 0-1, joined along row 2)
      // going on at (col 0, row 0) in frame 1. Blob B: col 4, rows 0-1 in frames 2-3.
      Func<int, int, int, bool> inA = (t, c, r) => t == 0 && (r == 2 ? c <= 2 : c == 0 || c == 2) || t == 1 && c == 0 && r == 0;
      Func<int, int, int, bool> inB = (t, c, r) => t >= 2 && c == 4 && r <= 1;
      var source = Block(4, 5, 3, (t, c, r) => inA(t, c, r) || inB(t, c, r) ? 5 : 0.5);
      var labels = new ConnectedComponents(ConnectedComponents.ConnectionType.SpaceTime).Apply(new Threshold(1, true).Apply(source));
      int labelA = labels.Get(0, 0, 0), labelB = labels.Get(2, 4, 0);
      Assert.True(labelA > 0 && labelB > 0 && labelA != labelB);
      for (int t = 0; t < 4; t++)
        for (int c = 0; c < 5; c++)
          for (int r = 0; r < 3; r++)
            Assert.Equal(inA(t, c, r) ? labelA : inB(t, c, r) ? labelB : 0, labels.Get(t, c, r));

      // frame t, channel k = col*3+row: t + s*(t+1) with s = -1 for even k, +1 for odd k
      var block = Block(4, 2, 3, (t, c, r) => t + ((c * 3 + r) % 2 == 0 ? -1 : 1) * (t + 1));
      var mean = new TimeMean().Apply(block);
      var std = new TimeStd().Apply(block);
      var count = new TimeSum().Apply(new Threshold(2, true).Apply(block));
      for (int c = 0; c < 2; c++)
        for (int r = 0; r < 3; r++)
        {
          var odd = (c * 3 + r) % 2 == 1;
          Assert.Equal(odd ? 4 : -1, mean[c, r], 12);
          Assert.Equal(odd ? Math.Sqrt(5) : 0, std[c, r], 12);
          Assert.Equal(odd ? 3 : 0, count[c, r]);
        }
      Assert.Equal(new double[] { 0, 1, 2, 3 }, new SpaceMean().Apply(block));
      Assert.Equal(new double[] { 1, 2, 3, 4 }, new SpaceStd().Apply(block));
    }

    // Keeps the lowest and the highest percentage reported.
    class Percent : IProgress<int>
    {
      public int Min = int.MaxValue, Max = int.MinValue;
      public void Report(int value) { Min = Math.Min(Min, value); Max = Math.Max(Max, value); }
    }

    [Fact]
    public void ApplyToAll_ReportsPercentagesOfALongBlock()
    {
      // 5100 frames of a 65x65 chip: 100 times the index of the last elements passes int.MaxValue
      var block = new DataBlock<short>(new[] { 5100, 65, 65 }, new DataBlockMeta());
      var percent = new Percent();
      block.ApplyToAll(x => (short)(x + 1), percent);
      Assert.Equal((0, 99), (percent.Min, percent.Max));
    }

    [Fact]
    public void GenTestData_PutsItsBlobAtColumnAndRowNine()
    {
      // The 9x9 blob starts at col 5, row 5 in every frame; over 100 frames the sine part averages
      // out and the noise mean (about 50) varies by a few units, while the blob centre adds 159.
      var mean = new TimeMean().Apply(Utils.GenTestData(100, 20, 16));
      var flat = FilterMath.Flatten(mean);
      Assert.Equal(9 * 16 + 9, FilterMath.ArgMax(flat));
      Assert.True(mean[9, 9] - mean[0, 0] > 100);
    }
  }
}
