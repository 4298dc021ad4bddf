using System.Collections.Generic;
using System.Linq;
using Branelor.MathTools.Statistics;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis
{
  /// <summary>
  /// Computes the alignment between two trains of spikes agains a maximum shift and random jitter.
  /// </summary>
  /// <remarks>
  /// See Victor and Purpura "Metric-space analysis of spike trains: theory, algorithms and application", 1997
  /// </remarks>
  public class SpikeTrainAlignment
  {
    /// <summary>
    /// A class to store the alignment between two spike trains, in particular
    /// the spike-by-spike alignment.
    /// </summary>
    public class Alignment
    {
      /// <summary>
      /// The number of spikes of the alignment that were coincident within the given time jitter
      /// </summary>
      public int NumberCoincidentSpikes => CoincidentSpikes.Count;

      /// <summary>
      /// Groups of aligned spikes. Each group if a tuple of the spike index (from the position in the original 
      /// list of spikes) and the spike time, one for train 1 and one for train 2.
      /// </summary>
      public List<System.Tuple<KeyValuePair<int, long>, KeyValuePair<int, long>>> CoincidentSpikes { get; }


      /// <summary>
      /// Constructor of class Alignment
      /// </summary>
      public Alignment()
      {
        CoincidentSpikes = new List<System.Tuple<KeyValuePair<int, long>, KeyValuePair<int, long>>>();
      }
    }

    private readonly long maxShift;
    private readonly long jitter;
    private readonly long tick;

    /// <summary>
    /// Creates an instance of class <see cref="SpikeTrainAlignment"/>
    /// </summary>
    /// <param name="tick">The binning size to be used for the temporal partition prior to shift detection</param>
    /// <param name="maxShift">The maximum shift to be resolved between the trains</param>
    /// <param name="jitter">The maximum allowed jitter in the alignment of the spikes</param>
    public SpikeTrainAlignment(long tick, long maxShift, long jitter)
    {
      this.maxShift = maxShift;
      this.jitter = jitter;
      this.tick = tick;
    }

    /// <summary>
    /// Computes the alignment of an input train to a train that
    /// serves as a template.
    /// </summary>
    /// <param name="timeStamps1">A train of time stamps representing the template.</param>
    /// <param name="timeStamps2">A train of time stamps of some unit that should be
    /// aligned to the template.</param>
    /// <returns>An <see cref="Alignment"/> class</returns>
    public Alignment Compute(List<long> timeStamps1, List<long> timeStamps2)
    {
      var result = new Alignment();

      // With either train empty the result is an empty alignment; the lists are then also left
      // unsorted.
      if (timeStamps1.Count == 0 || timeStamps2.Count == 0)
      {
        return result;
      }

      // Since time stamps could be unordered in time
      timeStamps1.Sort();
      // Sorting mutates the caller's lists, so the indices in the result refer to the sorted
      // order, not the order passed in.
      timeStamps2.Sort();

      var t1 = Vector<double>.Build.DenseOfEnumerable(timeStamps1.Select(x => (double)x));
      var t2 = Vector<double>.Build.DenseOfEnumerable(timeStamps2.Select(x => (double)x));

      // The shift is a whole number of ticks, so any residual offset below one tick must be
      // absorbed by the jitter window.
      var shift = GetShift(t1, t2);

      // We apply the shift to the second train.
      t2.Add(shift, t2);

      // We find the nearest neighbour of each spike in train 2
      // within the jitter for train 1
      return ComputeAlignmentOnShifted(t1, t2);
    }

    /// <summary>
    /// Computes the shift needed to align the given trains
    /// </summary>
    /// <param name="d1">Train 1</param>
    /// <param name="d2">Train 2</param>
    /// <returns>The estimated shift to align the trains</returns>
    private double GetShift(Vector<double> d1, Vector<double> d2)
    {
      // Both trains are binned over the same span so that bin i means the same time interval in
      // each.
      var start = System.Math.Min(d1.Min(), d2.Min());
      var end = System.Math.Max(d1.Max(), d2.Max());

      // Perform a CCH of the binned trains, given the maximum possible shift
      var binned1 = KernelDensityEstimation.Bin(d1, start, tick, end);
      var binned2 = KernelDensityEstimation.Bin(d2, start, tick, end);
      // The shift range is rounded up to whole bins; for example maxShift 25 with tick 10 gives 3
      // steps, so lags of -3 to +3 bins are searched.
      var maxSteps = (int)(System.Math.Ceiling((double)maxShift / tick));
      var cch = CrossCorrelation.Compute(binned1, binned2, maxSteps);

      // Calculate the exact shift of train 2 to align it to train 1
      return (cch.Correlation.AbsoluteMaximumIndex() - maxSteps) * tick;
    }

    /// <summary>
    /// Computes the spike alignment on train 1 and train 2 (shifted)
    /// </summary>
    /// <param name="d1">Train 1</param>
    /// <param name="d2">Train 2</param>
    /// <returns>An <see cref="Alignment"/> class with the coincident spikes occurred</returns>
    private Alignment ComputeAlignmentOnShifted(Vector<double> d1, Vector<double> d2)
    {
      var alignment = new Alignment();

      // For each spike in train 1
      int j = 0;
      // Both trains are sorted, so j only moves forward and the whole pass is linear in the total
      // spike count.
      for (int k = 0; k < d1.Count; k++)
      {
        var x = d1[k];

        // Forward track of spikes in train 2 until its time stamp is outside the jitter window
        while (j < d2.Count && d2[j] + jitter < x)
        {
          j++;
        }

        // If no spikes are found in train 2 after the jitter window,
        // it means all the rest of spikes in train 1 won't have a pair
        if (j == d2.Count)
        {
          break;
        }

        // For the rest of spikes in train 1, we need to chech if there is possibly more than
        // one spike in train 2 within the jitter window. If yes, then we cannot say which is 
        // the nearest neighbour so we skip the step
        if (j < (d2.Count - 1) && d2[j + 1] <= x + jitter)
        {
          continue;
        }

        // We finally check if train 2 has a spike within the jitter for train 1, both sides
        if (d2[j] <= x + jitter && d2[j] >= x - jitter)
        {
          // The method returns the pair of train2 along with their indices
          var tuple = new System.Tuple<KeyValuePair<int, long>, KeyValuePair<int, long>>(
            new KeyValuePair<int, long>(k, (long)x),
            new KeyValuePair<int, long>(j, (long)d2[j]));

          alignment.CoincidentSpikes.Add(tuple);
          // A spike of train 2 is paired at most once
          j++;
        }
      }

      return alignment;
    }
  }
}
