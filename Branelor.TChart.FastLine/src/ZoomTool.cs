using System;
using System.Collections.Generic;
using Steema.TeeChart;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// Implementation of "Zoom Tools" for the <c>FastLine</c>.
    /// </summary>
    public class ZoomTool
    {
        /// <summary>
        /// Our parent <c>FastLine</c>.
        /// </summary>
        private FastLine fastLine;

        /// <summary>
        /// Zoom in factor for the <c>FastLine</c>.
        /// </summary>
        private const double zoomInFactor = 0.25;

        /// <summary>
        /// Zoom out factor for the <c>FastLine</c>.
        /// </summary>
        private const double zoomOutFactor = 0.50;

        /// <summary>
        /// Flag indicating whether to allow for more zoom in actions. 
        /// </summary>
        private bool zoomInAllowed = true;

        /// <summary>
        /// Flag for allowing more zoom out actions.
        /// </summary>
        private bool zoomOutAllowed = true;

        /// <summary>
        /// Stack for saving the zoom history.
        /// </summary>
        private Stack<ZoomHistory> zoomHistory = new Stack<ZoomHistory>();

        /// <summary>
        /// Set up a new <c>ZoomTool</c> for the given <c>fast</c> instance of <c>FastLine</c>.
        /// </summary>
        /// <param name="fast">Our parent <c>FastLine</c>.</param>
        public ZoomTool(FastLine fast)
        {
            fastLine = fast;
        }

        /// <summary>
        /// Zooms into the Y axis ("fader zoom") of the <c>FastLine</c> by a factor of <c>ZoomInFactor</c>.
        /// </summary>
        public void YZoomIn()
        {
            if (zoomInAllowed)
            {
                double minBefore = fastLine.tChart.Axes.Bottom.Minimum;
                double maxBefore = fastLine.tChart.Axes.Bottom.Maximum;

                double minYBefore = fastLine.tChart.Axes.Left.Minimum;
                double maxYBefore = fastLine.tChart.Axes.Left.Maximum;

                // As soon as we zoom in, allow for zooming out.
                zoomOutAllowed = true;
                fastLine.toolStripButtonYZoomOut.Enabled = true;

                // Zoom in y direction only.
                fastLine.tChart.Zoom.Direction = ZoomDirections.Vertical;

                // Calculate new min/max.
                double diff = maxYBefore - minYBefore;
                // Each side moves inward by a quarter of the range, so the visible span halves.
                // For example, 0..100 becomes 25..75.
                double newMax = maxYBefore - (diff * zoomInFactor);
                double newMin = minYBefore + (diff * zoomInFactor);

                // Set new min/max.
                SetYAxisMinMax(newMin, newMax);

                // Correct the YAxes unit if required.
                int steps = 0;

                // If min or max is below 1, correct the YAxes unit if possible.
                if (Math.Abs(fastLine.tChart.Axes.Left.Maximum) < 1 || Math.Abs(fastLine.tChart.Axes.Left.Minimum) < 1)
                {
                    if (fastLine.Settings.YAxesUnit.Exponent > fastLine.Settings.SignalUnit.Exponent)
                    {
                        // OK: Increase YAxesUnit unit.
                        newMax *= 1000;
                        newMin *= 1000;

                        ScaleValuesUp();
                        steps++;

                        // Set YAxes min max.
                        SetYAxisMinMax(newMin, newMax);
                    }
                    else
                    {
                        // Not ok: Since we are in the smallest unit - reset the zoom per in and refresh the diagram if required.                
                        newMax = maxYBefore - (diff * (zoomInFactor / 2));
                        newMin = minYBefore + (diff * (zoomInFactor / 2));

                        // Next time only the text should be refreshed, not the series.
                        zoomInAllowed = false;
                        fastLine.toolStripButtonYZoomIn.Enabled = false;
                    }
                }

                // Return to normal.
                fastLine.tChart.Zoom.Direction = ZoomDirections.Both;

                // This runs on both paths. It applies the adjusted range, or the unchanged range
                // when no unit change was needed, after the zoom direction is set back to both.
                SetYAxisMinMax(newMin, newMax);

                // Save zoom history.
                AxesInfo x = new AxesInfo(minBefore, maxBefore, fastLine.tChart.Axes.Bottom.Minimum, fastLine.tChart.Axes.Bottom.Maximum);
                AxesInfo y = new AxesInfo(minYBefore, maxYBefore, fastLine.tChart.Axes.Left.Minimum, fastLine.tChart.Axes.Left.Maximum);

                // The stored "after" values are read back from the axis, so the entry records what
                // the chart actually shows.
                PushZoomHistory(x, y, steps);
            }
        }

        /// <summary>
        /// Zooms out from the Y axis ("fader zoom") of the <c>FastLine</c> by a factor of <c>ZoomOutFactor</c>
        /// and refreshes the diagram if required (only the Y axes).
        /// </summary>
        public void YZoomOut()
        {
            if (zoomOutAllowed)
            {
                // Save for zoom history.
                double minBefore = fastLine.tChart.Axes.Bottom.Minimum;
                double maxBefore = fastLine.tChart.Axes.Bottom.Maximum;

                double minYBefore = fastLine.tChart.Axes.Left.Minimum;
                double maxYBefore = fastLine.tChart.Axes.Left.Maximum;

                // As soon as we zoom out, allow for zooming in.
                zoomInAllowed = true;
                fastLine.toolStripButtonYZoomIn.Enabled = true;

                // Zoom in y direction only.
                fastLine.tChart.Zoom.Direction = ZoomDirections.Vertical;

                // Calculate new min/max.
                double diff = maxYBefore - minYBefore;
                // Each side moves outward by half of the range, so the visible span doubles. For
                // example, 25..75 becomes 0..100.
                double newMax = maxYBefore + (diff * zoomOutFactor);
                double newMin = minYBefore - (diff * zoomOutFactor);

                // Set new min/max.
                SetYAxisMinMax(newMin, newMax);

                // Correct the YAxes unit if required.
                int steps = 0;

                // If min or max is larger 1000 correct the YAxes unit if possible.
                if (Math.Abs(fastLine.tChart.Axes.Left.Maximum) > 1000 || Math.Abs(fastLine.tChart.Axes.Left.Minimum) > 1000)
                {
                    if (fastLine.Settings.YAxesUnit.Exponent < 0)
                    {
                        // OK: Decrease unit.
                        newMax /= 1000;
                        newMin /= 1000;

                        ScaleValuesDown();
                        steps--;
                    }
                    else
                    {
                        // Not ok: Since we are in the highest unit - reset the zoom per out.
                        newMax = maxYBefore + (diff * zoomInFactor);
                        newMin = minYBefore - (diff * zoomInFactor);

                        // Next time no need to reset, so do not zoom out.
                        zoomOutAllowed = false;
                        fastLine.toolStripButtonYZoomOut.Enabled = false;
                    }
                }

                // Return to normal.
                fastLine.tChart.Zoom.Direction = ZoomDirections.Both;

                SetYAxisMinMax(newMin, newMax);

                // Save zoom history.
                AxesInfo x = new AxesInfo(minBefore, maxBefore, fastLine.tChart.Axes.Bottom.Minimum, fastLine.tChart.Axes.Bottom.Maximum);
                AxesInfo y = new AxesInfo(minYBefore, maxYBefore, fastLine.tChart.Axes.Left.Minimum, fastLine.tChart.Axes.Left.Maximum);

                PushZoomHistory(x, y, steps);
            }
        }

        /// <summary>
        /// Adjust the signals to the global signal min and max value including a small border.
        /// </summary>
        public void YAdjustSignal()
        {
            // Get actual min and max (on the y axes only).
            double yMin, yMax;
            fastLine.Traces.YMinMax(out yMin, out yMax);

            // We might get infinity values in the decimated(!!) drawing state (due to ?5K data cut off?).
            if (double.IsPositiveInfinity(yMin) || double.IsNegativeInfinity(yMax))
            {
                return;
            }

            // Add a small border.
            double border = Math.Abs((yMax - yMin) / 20);
            yMin -= border;
            yMax += border;

            // Correct the YAxes unit if required.
            int steps = 0;

            // Allow zooming.
            zoomInAllowed = true;
            zoomOutAllowed = true;
            fastLine.toolStripButtonYZoomIn.Enabled = true;
            fastLine.toolStripButtonYZoomOut.Enabled = true;

            // Zoom out as long values require it.
            while (Math.Abs(yMin) > 1000 || Math.Abs(yMax) > 1000)
            {
                if (fastLine.Settings.YAxesUnit.Exponent < 0)
                {
                    yMin /= 1000;
                    yMax /= 1000;

                    ScaleValuesDown();
                    steps--;
                }
                else
                {
                    // Stop the loop...
                    zoomOutAllowed = false;
                    fastLine.toolStripButtonYZoomOut.Enabled = false;
                    break;
                }
            }

            // Now fit as much as possible, but... 
            while (Math.Abs(yMin) < 1 || Math.Abs(yMax) < 1)
            {
                if (fastLine.Settings.YAxesUnit.Exponent > fastLine.Settings.SignalUnit.Exponent)
                {
                    yMin *= 1000;
                    yMax *= 1000;

                    ScaleValuesUp();
                    steps++;
                }
                else
                {
                    // ... but do not exceed the signal resolution at least.
                    zoomInAllowed = false;
                    fastLine.toolStripButtonYZoomIn.Enabled = false;
                    break;
                }
            }

            AxesInfo x = new AxesInfo(fastLine.tChart.Axes.Bottom.Minimum, fastLine.tChart.Axes.Bottom.Maximum,
                fastLine.tChart.Axes.Bottom.Minimum, fastLine.tChart.Axes.Bottom.Maximum);
            AxesInfo y = new AxesInfo(fastLine.tChart.Axes.Left.Minimum, fastLine.tChart.Axes.Left.Maximum, yMin, yMax);

            // The history is pushed before the new range is applied, so its "before" Y values are
            // the axis limits as they were before the fit.
            PushZoomHistory(x, y, steps);

            SetYAxisMinMax(yMin, yMax);
        }

        /// <summary>
        /// Set the Y axes min and max value and refreshes the diagram.
        /// </summary>
        /// <param name="min">Desired minimum value for the Y axes.</param>
        /// <param name="max">Desired maximum value for the Y axes.</param>
        private void SetYAxisMinMax(double min, double max)
        {
            fastLine.SetYAxisMinMax(min, max);

            // Notify about change.
            fastLine.Settings.Notify = false;
            fastLine.Settings.YAxesMin = (long)(min / fastLine.Settings.YAxisUnitFactor);
            fastLine.Settings.YAxesMax = (long)(max / fastLine.Settings.YAxisUnitFactor);
            fastLine.Settings.Notify = true;

            fastLine.Refresh();
        }

        /// <summary>
        /// Reset the zoom history.
        /// </summary>
        /// <param name="setToCurrentXAxis">Flag setting the zoom history to the current x axis extend.</param>
        public void ResetZoomHistory(bool setToCurrentXAxis = true)
        {
            // The chart's own zoom history is cleared together with this one so the two do not
            // drift apart. A single base entry with identical before and after values then becomes
            // the bottom of the undo stack.
            zoomHistory.Clear();
            fastLine.tChart.Zoom.HistorySteps.Clear();

            // Save for next zoom history.
            AxesInfo x;
            AxesInfo y;

            if (setToCurrentXAxis)
            {
                // That is, from the current X axes Min max as zoomed in.
                x = new AxesInfo(fastLine.tChart.Axes.Bottom.Minimum, fastLine.tChart.Axes.Bottom.Maximum,
                    fastLine.tChart.Axes.Bottom.Minimum, fastLine.tChart.Axes.Bottom.Maximum);
                y = new AxesInfo(fastLine.tChart.Axes.Left.Minimum, fastLine.tChart.Axes.Left.Maximum,
                    fastLine.tChart.Axes.Left.Minimum, fastLine.tChart.Axes.Left.Maximum);
            }
            else
            {
                if (fastLine.Style == FastLine.enStyle.FastLinePrePost)
                {
                    // ... pre and post area
                    double left = -(double)fastLine.toolStripNumericUpDownPre.Value;
                    double right = (double)fastLine.toolStripNumericUpDownPost.Value;
                    x = new AxesInfo(left, right, left, right);
                    y = new AxesInfo(fastLine.tChart.Axes.Left.Minimum, fastLine.tChart.Axes.Left.Maximum,
                        fastLine.tChart.Axes.Left.Minimum, fastLine.tChart.Axes.Left.Maximum);
                }
                else
                {
                    // ... from the current on-screen span
                    double left = fastLine.tChart.Axes.Bottom.Minimum;
                    // The span is taken from the numeric control, not from the axis, so the base
                    // view uses the configured width.
                    double right = left + (double)fastLine.toolStripNumericUpDownXSpan.Value;
                    x = new AxesInfo(left, right, left, right);
                    y = new AxesInfo(fastLine.tChart.Axes.Left.Minimum, fastLine.tChart.Axes.Left.Maximum,
                        fastLine.tChart.Axes.Left.Minimum, fastLine.tChart.Axes.Left.Maximum);
                }
            }

            PushZoomHistory(x, y, 0);
        }

        /// <summary>
        /// Initialize zoom history with X and Y plot area.
        /// </summary>
        /// <param name="left">Left axes min value.</param>
        /// <param name="right">Right axes max value.</param>
        /// <param name="top">Top axes max value.</param>
        /// <param name="bottom">Bottom axes min value.</param>
        internal void ResetZoomHistory(double left, double right, double top, double bottom)
        {
            zoomHistory.Clear();
            fastLine.tChart.Zoom.HistorySteps.Clear();

            // Save for next zoom history.
            AxesInfo x = new AxesInfo(left, right, left, right);
            // Y is stored as (bottom, top), which means min then max, the reverse of the parameter
            // order.
            AxesInfo y = new AxesInfo(bottom, top, bottom, top);

            PushZoomHistory(x, y, 0);
        }

        /// <summary>
        /// Push a new zoom history element.
        /// </summary>
        /// <param name="x">X axes info.</param>
        /// <param name="y">Y axes info.</param>
        /// <param name="steps">Unit change on Y axis.</param>
        private void PushZoomHistory(AxesInfo x, AxesInfo y, int steps)
        {
            ZoomHistory history = new ZoomHistory(x, y, steps);
            zoomHistory.Push(history);
        }

        /// <summary>
        /// Add the current view of the TChart to the zoom history.
        /// </summary>
        internal void AddCurrentView()
        {
            // Save for next zoom history.
            AxesInfo x = new AxesInfo(fastLine.tChart.Axes.Bottom.Minimum, fastLine.tChart.Axes.Bottom.Maximum,
                fastLine.tChart.Axes.Bottom.Minimum, fastLine.tChart.Axes.Bottom.Maximum);
            AxesInfo y = new AxesInfo(fastLine.tChart.Axes.Left.Minimum, fastLine.tChart.Axes.Left.Maximum,
                        fastLine.tChart.Axes.Left.Minimum, fastLine.tChart.Axes.Left.Maximum);

            PushZoomHistory(x, y, 0);
        }

        /// <summary>
        /// Pop the last zoom history element (or the pseudo-history item).
        /// </summary>
        /// <param name="adjustXAxis">Flag controlling if the x-axis should be adjusted to show history.</param>
        private void PopZoomHistory(bool adjustXAxis = true)
        {
            ZoomHistory history;

            // The bottom entry is never popped, so undoing past the first step keeps going back to
            // that same view instead of failing on an empty stack.
            if (zoomHistory.Count > 1)
            {
                // We still have actual history steps.
                history = zoomHistory.Pop();
            }
            else
            {
                // There is only the initial pseudo-history item, so use that.
                history = zoomHistory.Peek();
            }

            // Set axes min max as on the zoom step before ...
            fastLine.tChart.Axes.Left.SetMinMax(history.Y.MinBefore, history.Y.MaxBefore);

            // ... adjust the Y axes unit as on the zoom step before ...
            while (history.AdjustSteps < 0)
            {
                ScaleValuesUp();
                history.AdjustSteps++;
            }

            while (history.AdjustSteps > 0)
            {
                ScaleValuesDown();
                history.AdjustSteps--;
            }

            if (adjustXAxis)
            {
                double xMin = history.X.MinBefore;
                double xMax = history.X.MaxBefore;

                if (fastLine.Pause)
                {
                    double signalXMin, signalXMax;
                    fastLine.Traces.XMinMax(out signalXMin, out signalXMax);
                    // While paused, both X bounds are clamped into the recorded signal range, so
                    // undo cannot scroll to an area that has no data.
                    xMin = Math.Min(signalXMax, Math.Max(xMin, signalXMin));
                    xMax = Math.Min(signalXMax, Math.Max(xMax, signalXMin));

                    // Minimum span for a pausing display.
                    if (Math.Abs(xMin - xMax) < 0.0001)
                    {
                        xMax = xMin + (fastLine.Settings.XAxesSpan * fastLine.Settings.XAxisUnitFactor);
                    }
                }

                // ... and similarly for the x axes.
                fastLine.tChart.Axes.Bottom.SetMinMax(xMin, xMax);
            }
        }

        /// <summary>
        /// Scale all values up by one unit step.
        /// That is from L to mL or from ?C to ?C or from kPa to hPa, and so on...
        /// </summary>
        private void ScaleValuesUp()
        {
            // Scale Y axes unit from unit to mu as well as Y axes min and max only.
            fastLine.Settings.YAxesUnit = new Branelor.DataStream.Unit(fastLine.Settings.YAxesUnit.Type, fastLine.Settings.YAxesUnit.Exponent -= 3);

            // Refresh signals and markers.
            fastLine.Traces.ScaleUp();
            fastLine.Markers.ScaleUp();
            fastLine.ColorLines.ScaleUp();
        }

        /// <summary>
        /// Scale all values down by one unit step.
        /// That is from mL to L or from ?C to ?C or from hPa to kPa, and so on...
        /// </summary>
        private void ScaleValuesDown()
        {
            // Scale Y axes unit from mu to unit as well as Y axes min and max only.
            fastLine.Settings.YAxesUnit = new Branelor.DataStream.Unit(fastLine.Settings.YAxesUnit.Type, fastLine.Settings.YAxesUnit.Exponent += 3);

            // Refresh signals and markers.
            fastLine.Traces.ScaleDown();
            fastLine.Markers.ScaleDown();
            fastLine.ColorLines.ScaleDown();
        }

        /// <summary>
        /// The TChart has zoomed in the diagram.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event data.</param>
        internal void OnZoom(object sender, EventArgs e)
        {
            double minYBefore = fastLine.tChart.Axes.Left.Minimum;
            double maxYBefore = fastLine.tChart.Axes.Left.Maximum;

            // Peek throws if the history is empty, so a base entry must have been pushed by one of
            // the reset methods or by AddCurrentView before the first zoom.
            ZoomHistory zoom = zoomHistory.Peek();
            double minXAfter = zoom.X.MinAfter;
            double maxXAfter = zoom.X.MaxAfter;
            double minYAfter = zoom.Y.MinAfter;
            double maxYAfter = zoom.Y.MaxAfter;

            int steps = 0;

            // Zoom out as long values require it.
            while (Math.Abs(minYBefore) > 1000 || Math.Abs(maxYBefore) > 1000)
            {
                if (fastLine.Settings.YAxesUnit.Exponent < 0)
                {
                    minYBefore /= 1000;
                    maxYBefore /= 1000;

                    ScaleValuesDown();
                    steps--;
                }
                else
                {
                    // Stop the loop...
                    break;
                }
            }

            // Now fit as much as possible, but... 
            while (Math.Abs(minYBefore) < 1 || Math.Abs(maxYBefore) < 1)
            {
                if (fastLine.Settings.YAxesUnit.Exponent > fastLine.Settings.SignalUnit.Exponent)
                {
                    minYBefore *= 1000;
                    maxYBefore *= 1000;

                    ScaleValuesUp();
                    steps++;
                }
                else
                {
                    // ... but do not exceed the signal resolution at least.
                    break;
                }
            }

            // Set Y axes min max as on the zoom step before.
            SetYAxisMinMax(minYBefore, maxYBefore);

            // Save zoom history.
            AxesInfo x = new AxesInfo(minXAfter, maxXAfter, fastLine.tChart.Axes.Bottom.Minimum, fastLine.tChart.Axes.Bottom.Maximum);
            AxesInfo y = new AxesInfo(minYAfter, maxYAfter, minYBefore, maxYBefore);

            // The steps count uses the same sign as the button zooms, so PopZoomHistory can undo
            // the unit change of this zoom.
            PushZoomHistory(x, y, steps);

            fastLine.tChart.Axes.Bottom.Increment = fastLine.ComputeXAxesIncrement();
        }

        /// <summary>
        /// The user has requested an "undo" zoom.
        /// Reactivate old value for the <c>HistorySteps.Count</c> and go back to earlier plot area.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event data.</param>
        internal void OnZoomUndo(object sender, EventArgs e)
        {
            PopZoomHistory();
        }

        /// <summary>
        /// Modify the current last XAxis and insert a new one.
        /// </summary>
        /// <param name="min">New minimum value.</param>
        /// <param name="max">New maximum value.</param>
        internal void ModifyLastXAxis(double min, double max)
        {
            // Only the "after" X values of the top entry change, so the next zoom records this X
            // range as its "before" view.
            if (zoomHistory.Count > 0)
            {
                zoomHistory.Peek().X.MinAfter = min;
                zoomHistory.Peek().X.MaxAfter = max;
            }
        }

        /// <summary>
        /// Min and max value for X or Y axis before and after manual zoom.
        /// </summary>
        private class AxesInfo
        {
            /// <summary>
            /// Minimum axis value before zoom.
            /// </summary>
            public double MinBefore { get; set; }
            
            /// <summary>
            /// Maximum axis value before zoom.
            /// </summary>
            public double MaxBefore { get; set; }
            
            /// <summary>
            /// Minimum axis value after zoom.
            /// </summary>
            public double MinAfter { get; set; }
            
            /// <summary>
            /// Maximum axis value after zoom.
            /// </summary>
            public double MaxAfter { get; set; }

            /// <summary>
            /// Initialize an instance of <c>AxesInfo</c>.
            /// </summary>
            /// <param name="minBefore">Min axis value before zoom.</param>
            /// <param name="maxBefore">Max axis value before zoom.</param>
            /// <param name="minAfter">Min axis value after zoom.</param>
            /// <param name="maxAfter">Max axis value after zoom.</param>
            public AxesInfo(double minBefore, double maxBefore, double minAfter, double maxAfter)
            {
                MinBefore = minBefore;
                MaxBefore = maxBefore;
                MinAfter = minAfter;
                MaxAfter = maxAfter;
            }
        }

        /// <summary>
        /// A stack element for the zoom history stack.
        /// </summary>
        private class ZoomHistory
        {
            /// <summary>
            /// X (bottom) axis before and after zoom step.
            /// </summary>
            public AxesInfo X { get; set; }

            /// <summary>
            /// Y (left) axis before and after zoom step.
            /// </summary>
            public AxesInfo Y { get; set; }

            /// <summary>
            /// Number of unit changes.
            /// </summary>
            public int AdjustSteps { get; set; }

            /// <summary>
            /// Create a new ZoomHistory element.
            /// </summary>
            /// <param name="x">AxesInfo for the X-Axis.</param>
            /// <param name="y">AxesInfo for the Y-Axis.</param>
            /// <param name="steps">Number of unit changes on the Y axis.</param>
            public ZoomHistory(AxesInfo x, AxesInfo y, int steps)
            {
                X = x;
                Y = y;
                AdjustSteps = steps;
            }
        }
    }
}
