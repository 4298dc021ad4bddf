using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

using Steema.TeeChart.Styles;

namespace Branelor.TChart.FastLine
{
  /// <summary>
  /// Manages the chart series of a FastLine control, keyed by trace ID, alongside the per-trace
  /// settings in control.Settings. Removing and changing data is serialised with the paint mutex
  /// shared with the painting code.
  /// </summary>
  public class TraceTool
  {

    #region Constructors
    public TraceTool(
      FastLine fast,
      Branelor.InstrumentBase.Colors colors,
      Mutex paintMutex)
    {
      control = fast;
      automaticColors = colors;
      paintRemoveMutex = paintMutex;
    }
    #endregion

    #region Public methods
    #region SetXSpanMaximum
    /// <summary>
    /// Sets the maximum value of the x axis span. Given duration should be in x axis unit.
    /// </summary>
    public void SetXSpanMaximum(long duration)
    {
      control.ToolStripXSpanMaximum = duration;
    } 
    #endregion

    #region AddTrace
    /// <summary>
    /// No functionality here, but should be overwritten by derived classes
    /// </summary>
    public virtual void AddTrace(int traceID)
    {
      // A trace ID is rejected if either a trace or a marker already uses it.
      if (!traces.ContainsKey(traceID) && !control.Markers.ContainsKey(traceID) )
      {
      }
    }
    #endregion

    #region SetTraceConversionFactor 
    /// <summary>
    /// Control should know it as well 
    /// in order to keep it consistent with ringbuffer...
    /// </summary>
    public void SetTraceConversionFactor(int traceID, long conversionFactor)
    {
      if (control.Settings.SettingsTrace.ContainsKey(traceID))
      {
        control.Settings.SettingsTrace[traceID].ConversionFactor = conversionFactor;
      }
    }
    #endregion
    #region SetTraceColor
    /// <summary>
    /// Also changes the color of the trace
    /// </summary>
    public void SetTraceColor(int traceID, Color color)
    {
      if (control.Settings.SettingsTrace.ContainsKey(traceID))
      {
        control.Settings.SettingsTrace[traceID].Color = color;
        // Throws KeyNotFoundException if settings exist for the ID but no series does; the same
        // applies to width and label.
        traces[traceID].Color = color;
      }
    }
    #endregion
    #region SetTraceWidth
    /// <summary>
    /// Also changes the width of the trace
    /// </summary>
    public void SetTraceWidth(int traceID, int width)
    {
      if (control.Settings.SettingsTrace.ContainsKey(traceID))
      {
        control.Settings.SettingsTrace[traceID].Width = width;
        traces[traceID].LinePen.Width = width;
      }
    } 
    #endregion

    #region SetTraceLabel
    public void SetTraceLabel(int traceID, string label)
    {
      if (control.Settings.SettingsTrace.ContainsKey(traceID))
      {
        control.Settings.SettingsTrace[traceID].Label = label;
        traces[traceID].Title = label;
      }
    } 
    #endregion

    #region MakeYAxisLabels()
    /// <summary>
    /// No functionality here, but should be overwritten by derived classes
    /// </summary>
    internal virtual void MakeYAxisLabels()
    {

    }
    #endregion

    #region ContainsTrace
    public bool ContainsTrace(int traceID)
    {
      return traces.ContainsKey(traceID);
    } 
    #endregion
    #region RemoveTrace
    public virtual void RemoveTrace(int traceID)
    {
      // The mutex is not released if anything below throws, which would block painting.
      paintRemoveMutex.WaitOne(); 

      if (control.Settings.SettingsTrace.ContainsKey(traceID))
      {
        // Returns the trace's colour to the pool for automatic colours, so it can be handed out
        // again.
        automaticColors.ResetUsedColor(control.Settings.SettingsTrace[traceID].Color);
        control.Settings.SettingsTrace.Remove(traceID);
      }
      if (traces.ContainsKey(traceID))
      {
        control.tChart.Series.Remove(traces[traceID]);
        traces.Remove(traceID);
      }

      // The legend is hidden only when no traces and no markers remain.
      if (traces.Count + control.Markers.Count() == 0)
      {
        control.tChart.Legend.Visible = false;
      }

      paintRemoveMutex.ReleaseMutex(); 
    }
    #endregion
    #region RemoveTraces
    public virtual void RemoveTraces()
    {
      paintRemoveMutex.WaitOne(); 

      // Only settings for IDs that have a series are removed; other entries stay. Enumerating the
      // keys while removing from other collections is fine, since traces itself is cleared only
      // after the loop.
      foreach (int id in traces.Keys)
      {
        control.Settings.SettingsTrace.Remove(id);
        control.tChart.Series.Remove(traces[id]);
      }

      // Resets all colours as used-free, not only those of the removed traces.
      automaticColors.Reset();
      traces.Clear();

      if (control.Markers.Count() == 0)
      {
        control.tChart.Legend.Visible = false;
      }

      paintRemoveMutex.ReleaseMutex(); 
    }
    #endregion

    #region ClearData
    public void ClearData(int traceID)
    {
      paintRemoveMutex.WaitOne();

      if (traces.ContainsKey(traceID))
      {
        traces[traceID].Clear();
      }

      paintRemoveMutex.ReleaseMutex();
    }

    public void ClearData()
    {
      paintRemoveMutex.WaitOne();

      foreach (BaseLine fl in traces.Values)
      {
        // Deletes all points but keeps the series; unlike ClearData(int), which uses Clear.
        fl.Delete(0, fl.XValues.Count);
      }

      paintRemoveMutex.ReleaseMutex();
    }
    #endregion

    #region Useful methods
    internal bool ContainsKey(int key)
    {
      return traces.ContainsKey(key);
    }

    internal int Count()
    {
      return traces.Count;
    }

    /// <summary>
    /// Multiplies every Y value by 1000 in place. This matches switching the Y unit down by three
    /// decades, for example from mV to µV.
    /// </summary>
    internal void ScaleUp()
    {
      paintRemoveMutex.WaitOne(); 

      foreach (BaseLine fl in traces.Values)
      {
        for (int i = 0; i < fl.YValues.Count; i++)
        {
          fl.YValues[i] *= 1000;
        }
      }

      paintRemoveMutex.ReleaseMutex(); 
    }
    internal void ScaleDown()
    {
      paintRemoveMutex.WaitOne(); 

      foreach (BaseLine fl in traces.Values)
      {
        for (int i = 0; i < fl.YValues.Count; i++)
        {
          fl.YValues[i] /= 1000;
        }
      }

      paintRemoveMutex.ReleaseMutex(); 
    }

    /// <summary>
    /// Returns the min and max value of all traces between the x axis minimum and maximum.
    /// Used for scrolling, as the whole range is visible on x axis. 
    /// Returns infinities if no trace exists.
    /// </summary>
    internal void YMinMax(out double min, out double max)
    {
      min = Double.PositiveInfinity;
      max = Double.NegativeInfinity;

      // This reads without the paint mutex. Points whose X lies outside the bottom axis range are
      // ignored, and if none qualify the infinities are returned.
      foreach (BaseLine fl in traces.Values)
      {
        for (int i = 0; i < fl.YValues.Count; i++)
        {
          if (fl.XValues[i] >= control.tChart.Axes.Bottom.Minimum && fl.XValues[i] <= control.tChart.Axes.Bottom.Maximum)
          {
            double val = fl.YValues[i];
            if (val < min) min = val;
            if (val > max) max = val;
          }
        }
      }
    }

    /// <summary>
    /// Returns the min and max value of all x axes of all traces.
    /// </summary>
    internal void XMinMax(out double min, out double max)
    {
      min = Double.PositiveInfinity;
      max = Double.NegativeInfinity;

      foreach (BaseLine fl in traces.Values)
      {
        // With no traces, the infinities are returned unchanged.
        min = Math.Min(min, fl.MinXValue());
        max = Math.Max(max, fl.MaxXValue());
      }
    }
    #endregion

    /// <summary>
    /// Must not be used. Use overwritten versions...
    /// </summary>
    internal virtual void AddData(int traceID, double[] data, double timeStamp)
    {

    }
    #endregion

    /// <summary>
    /// Shows/Hides trace in Legend
    /// </summary>
    public void SetVisibilityInLegend(int traceID, bool visible)
    {
      if (traces.ContainsKey(traceID))
      {
        traces[traceID].Legend.Visible = visible;
      }
    }

    /// <summary>
    /// Shows/Hides trace
    /// </summary>
    public void SetTraceVisibility(int traceID, bool visible)
    {
      if (traces.ContainsKey(traceID))
      {
        traces[traceID].Visible = visible;
      }
    }

    public void SetTraceTransparency(int id, int transparency)
    {
      // Clamped to 0..100. Example: 150 becomes 100 and -5 becomes 0.
      transparency = Math.Max(0, transparency);
      transparency = Math.Min(100, transparency);


      if (traces.ContainsKey(id))
      {
        traces[id].LinePen.Transparency = transparency;
      }
    }

    public IEnumerable<int> GetTraceIDs()
    {
      // Returns the live key collection. Adding or removing traces while it is being enumerated
      // throws.
      return traces.Keys;
    }


    #region Private variables

    protected FastLine control;
    protected Branelor.InstrumentBase.Colors automaticColors;
    protected Dictionary<int, BaseLine> traces = new Dictionary<int, BaseLine>();
    protected Mutex paintRemoveMutex;
    
    #endregion

  }
}
