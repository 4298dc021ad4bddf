using System;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Statistics
{
  /// <summary>
  /// Binning of event times.
  /// </summary>
  public static class KernelDensityEstimation
  {
    /// <summary>
    /// Counts the values in bins of binWidth from lo up to and including hi; values outside are left out.
    /// </summary>
    public static Vector<double> Bin(Vector<double> values, double lo, long binWidth, double hi)
    {
      var bins = Vector<double>.Build.Dense((int)Math.Floor((hi - lo) / binWidth) + 1);
      foreach (var v in values)
      {
        if (v < lo || v > hi)
        {
          continue;
        }
        bins[(int)Math.Floor((v - lo) / binWidth)] += 1;
      }
      return bins;
    }
  }

  /// <summary>
  /// Cross-correlation of two sequences over a range of lags.
  /// </summary>
  public class CrossCorrelation
  {
    /// <summary>
    /// Correlation[maxLag + lag] = sum over i of a[i]·b[i - lag], for lag = -maxLag..maxLag.
    /// </summary>
    public Vector<double> Correlation { get; private set; }

    public static CrossCorrelation Compute(Vector<double> a, Vector<double> b, int maxLag)
    {
      var c = Vector<double>.Build.Dense(2 * maxLag + 1);
      for (int lag = -maxLag; lag <= maxLag; lag++)
      {
        double sum = 0;
        for (int i = Math.Max(0, lag); i < a.Count && i - lag < b.Count; i++)
        {
          sum += a[i] * b[i - lag];
        }
        c[lag + maxLag] = sum;
      }
      return new CrossCorrelation { Correlation = c };
    }
  }
}
