using System.Collections.Generic;

using Branelor.Hdf5.FileIO;



namespace Branelor.CMOS.Base
{
  public abstract class CMosAnalysisToolBase : CMosToolBase
  {
    protected AnalysisInfo analysisDone;
    /// <summary>
    /// -1 means no current interval, so SetIntervalTimeStamp does nothing until SetInterval is
    /// called.
    /// </summary>
    private int currentIntervalID = -1;

    /// <summary>
    /// Create new instance.
    /// </summary>
    public CMosAnalysisToolBase(Identifier id) : base(id)
    {
      analysisDone = new AnalysisInfo();
    }

    /// <summary>
    /// Set new interval as basis for comparison during live acquisition.
    /// </summary>
    public void SetInterval(AnalysisInfo.Interval interval)
    {
      if (!analysisDone.Intervals.ContainsKey(interval.ID))
      {
        analysisDone.Intervals.Add(interval.ID, new AnalysisInfo.Interval());
      }
      // The copy keeps the caller's object unchanged.
      analysisDone.Intervals[interval.ID].DeepCopy(interval);
      // To is reset to From so the interval starts empty and grows through SetIntervalTimeStamp
      // during live acquisition.
      analysisDone.Intervals[interval.ID].To = analysisDone.Intervals[interval.ID].From;
      currentIntervalID = interval.ID;
    }
    /// <summary>
    /// Clean all intervals.
    /// </summary>
    public void ClearIntervals()
    {
      analysisDone.Intervals.Clear();
      currentIntervalID = -1;
    }

    /// <summary>
    /// Set current timestamp for current ID.
    /// </summary>
    protected void SetIntervalTimeStamp(long to)
    {
      if (analysisDone.Intervals.ContainsKey(currentIntervalID))
      {
        analysisDone.Intervals[currentIntervalID].To = to;
      }
    }
    /// <summary>
    /// Determine if analysis is completed by checking if all intervals are listed and equal.
    /// </summary>
    public bool IsAnalysisComplete(Dictionary<int, AnalysisInfo.Interval> intervals)
    {
      // Complete only if both hold the same interval IDs and every pair compares equal.
      if (intervals.Count != analysisDone.Intervals.Count)
      {
        return false;
      }
      foreach (int id in intervals.Keys)
      {
        if (!analysisDone.Intervals.ContainsKey(id))
        {
          return false;
        }
        if (!analysisDone.Intervals[id].Equals(intervals[id]))
        {
          return false;
        }
      }
      return true;
    }
  }
}
