using System;
using System.Linq;

namespace Branelor.MathTools
{
  /// <summary>
  /// Mean and standard deviation of a set of samples.
  /// </summary>
  public class AveResult
  {
    public double mean;
    public double stdDev;
  }

  public static class TBUtil
  {
    /// <summary>
    /// Mean and standard deviation of the data without its outliers: samples farther than
    /// outlier standard deviations from the mean are left out and both are computed again.
    /// </summary>
    public static AveResult Ave(double[] data, int outlier)
    {
      var all = Compute(data);
      if (outlier <= 0 || all.stdDev == 0)
      {
        return all;
      }
      var kept = data.Where(x => Math.Abs(x - all.mean) <= outlier * all.stdDev).ToArray();
      return Compute(kept);
    }

    private static AveResult Compute(double[] data)
    {
      var result = new AveResult();
      if (data.Length == 0)
      {
        return result;
      }
      result.mean = data.Average();
      result.stdDev = Math.Sqrt(data.Sum(x => (x - result.mean) * (x - result.mean)) / data.Length);
      return result;
    }
  }
}
