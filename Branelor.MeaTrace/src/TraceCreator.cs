/*
 * Abstract base for drawing a signal trace into a width-by-height pixel area. Setting Tick, Offset
 * or AxisXSpan, or calling SetSize, recomputes samplesPerPixel from the visible X span. AxisYSpan
 * and SetSize recompute the vertical scale that PointToPixel uses. Subclasses supply ClearContent,
 * which runs when the X axis origin or span changes, and ScaleY, which runs when the Y span
 * changes or UpdateDisplay is called. SetTrace changes the pen colour and width under traceLock.
 */
using System;
using System.Drawing;
using System.Linq;

namespace Branelor.MeaTrace
{
  public abstract class TraceCreator
  {
    #region Fields

    protected long currentYMax = long.MinValue;
    protected long currentYMin = long.MaxValue;
    protected long convertedYMax = long.MinValue;
    protected long convertedYMin = long.MaxValue;
    private long signalTick;
    protected long currentTime = 0;
    protected long samplesPerPixel = 0;
    protected long sampleCounter = 0;

    private long axisXMin;
    private long axisXSpan;
    private double axisYMin;
    private double axisYSpan;
    private double axisYMax;
    private int offset = 0;

    protected Color penColor = Color.Black;
    protected int penWidth = 1;
    protected object traceLock = new object();

    protected int width = 1;
    protected int height = 1;

    private const int absoluteLimitForYPosition = 100000000;    // this works if we have data in the range of 10000 samples/pixel vertical resolution 
    private double scaleFactorY = 0;
    #endregion

    #region Protected Methods

    protected abstract void ClearContent();

    protected abstract void ScaleY();

    #endregion

    #region Properties

    public long Tick
    {
      get { return signalTick; }
      set
      {
        signalTick = value;
        UpdateSamplesPerPixel();
      }
    }

    public long ConversionFactor
    {
      get; set;
    }

    public long CurrentTime
    {
      get { return currentTime; }
      set { currentTime = value; }
    }

    public int Offset
    {
      get { return offset; }
      set
      {
        offset = value;
        UpdateSamplesPerPixel();
      }
    }

    public long ConvertedYMax
    {
      get { return convertedYMax; }
    }

    public long ConvertedYMin
    {
      get { return convertedYMin; }
    }

    public long AxisXMin
    {
      get { return axisXMin; }
      set
      {
        axisXMin = value;
        ClearContent();
      }
    }

    public long AxisXSpan
    {
      get { return axisXSpan; }
      set
      {
        axisXSpan = value;
        UpdateSamplesPerPixel();
        ClearContent();
      }
    }

    public bool UseAntiAliasing { get; set; }

    public double AxisYMin
    {
      get { return axisYMin; }
      set
      {
        axisYMin = value;
        // axisYMax is recomputed in both Y setters, so AxisYMin and AxisYSpan can be set in either
        // order; the scale factor depends only on the span, so it stays the same here.
        axisYMax = axisYMin + axisYSpan;
      }
    }

    public double AxisYSpan
    {
      get { return axisYSpan; }
      set
      {
        axisYSpan = value;
        axisYMax = axisYMin + axisYSpan;
        if (axisYSpan > 0)      // if axisYSpan is 0, do not change the scale factor
        {
          // Pixels per Y unit, e.g. height 200 and span 50 give 4.
          scaleFactorY = height / axisYSpan;
        }

        ScaleY();
      }
    }

    private void UpdateSamplesPerPixel()
    {
      if ((width - Offset) > 0 && signalTick != 0) // prevent division by zero
      {
        // Ceiling rounds up, so the span always fits the drawable width; e.g. span 1000, tick 1,
        // width 110, offset 10 gives 1000/100 = 10 samples per pixel.
        samplesPerPixel = (long)Math.Ceiling(axisXSpan / (double)signalTick / (width - Offset));
      }
    }

    protected int GetPixelsPerSample()
    {
      // With more than one sample per pixel, each sample gets one pixel; otherwise the drawable
      // width is divided by the sample count, e.g. 100 pixels and span/tick 25 give 4.
      if (samplesPerPixel > 1)
      {
        return 1;
      }
      else if (signalTick != 0)     // prevent division by zero
        return (int)Math.Floor((width - Offset) / (axisXSpan / (double)signalTick));
      else
        return 0;                   // should not be called at all
    }

    #endregion;

    #region Public Methods

    public void SetTrace(Color color, int penWidth)
    {
      lock (traceLock)
      {
        penColor = color;
        this.penWidth = penWidth;
      }
    }

    /// <summary>
    /// Only the scale values are updated here; neither ScaleY nor ClearContent is called, so call
    /// UpdateDisplay to rescale.
    /// </summary>
    public void SetSize(int newWidth, int newHeight)
    {
      width = newWidth;
      height = newHeight;
      UpdateSamplesPerPixel();
      if (axisYSpan > 0)      // if axisYSpan is 0, do not change the scale factor
      {
        scaleFactorY = height / axisYSpan;
      }
    }

    protected int PointToPixel(double point)
    {
      // Y is inverted: axisYMax maps to pixel 0. With max 50 and factor 4, point 10 gives
      // (50-10)*4 = 160.
      double pixel = (axisYMax - point) * scaleFactorY;

      // The clamp keeps far out-of-range values from producing pixel coordinates too large for the
      // drawing calls; the clamp runs before the cast to int, so the cast cannot overflow.
      return (int)Math.Min(absoluteLimitForYPosition, Math.Max(-absoluteLimitForYPosition, pixel));
    }

    public void UpdateDisplay()
    {
      ScaleY();
    }

    #endregion
  }
}
