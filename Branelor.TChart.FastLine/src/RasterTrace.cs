/*
 * Draws raster plots: each trace is a horizontal row at y = (index + 0.5) * TraceDistance, and
 * each time stamp becomes a short vertical line of LineHeight in that row. A trace's row index is
 * its position in traceSequence, so adding or removing a trace shifts the y values of later points
 * and selection bands to keep them aligned. Data-changing methods hold paintRemoveMutex, which is
 * shared with the chart, while they edit series, and then refresh the y axis range and zoom
 * history. Clicking a y axis label toggles a trace's selection, adds or removes a ColorBand behind
 * its row, rebuilds the labels and raises EvtTraceSelectionChanged.
 */
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Branelor.InstrumentBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Steema.TeeChart.Tools;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace Branelor.TChart.FastLine
{
    public class RasterTrace : TraceTool
    {
        /// <summary>
        /// Carries the selection map to handlers; the property refers to the same dictionary the
        /// tool keeps changing, so later toggles also show through it.
        /// </summary>
        public class TraceSelectionChangedEventArgs : System.EventArgs
        {
            public IReadOnlyDictionary<int, bool> TraceSelection { get; private set; }

            public TraceSelectionChangedEventArgs(Dictionary<int, bool> traceSelection)
            {
                TraceSelection = traceSelection;
            }
        }

        /// <summary>
        /// Occurs, when the user selects a trace by mouse click.
        /// </summary>
        public event System.Action<TraceSelectionChangedEventArgs> EvtTraceSelectionChanged;


        //Use a dictionary for mapping between labels and traceIDs to make it easier to delete a single trace.
        private Dictionary<int, AxisLabelItem> labelsInYAxisRange = new Dictionary<int, AxisLabelItem>();
        //A colorBand for each selected trace.
        private Dictionary<int, ColorBand> colorBands = new Dictionary<int, ColorBand>();
        //Keep track of traces, that are selected
        private Dictionary<int, bool> selectedTraces = new Dictionary<int, bool>();
        //Store the sequence of the raster traces.
        private List<int> traceSequence = new List<int>();
        /// <summary>
        /// Read-only view of the stacking order; a trace's position in this list is its row index.
        /// </summary>
        internal IReadOnlyList<int> TraceSequence
        {
            get
            {
                return traceSequence.AsReadOnly();
            }
        }

        /// <summary>
        /// The cursor that was in use before the first hover over a label replaced it with the
        /// hand; null until then.
        /// </summary>
        private Cursor defaultCursor;

        public RasterTrace(FastLine fast, Colors colors, System.Threading.Mutex paintMutex)
            : base(fast, colors, paintMutex)
        {
            // AdjustYAxis sets the left axis range in row units, and the labels stay hidden until
            // MakeYAxisLabels shows them.
            control.tChart.Axes.Left.Automatic = false;
            control.tChart.Axes.Left.Labels.Visible = false;

            control.tChart.SizeChanged += OnTChartSizeChanged;
            control.tChart.MouseUp += OnTChartMouseUp;
            control.tChart.MouseMove += OnTChartMouseMove;
        }

        public override void AddTrace(int traceID)
        {
            // Adding an existing ID does nothing, so a duplicate never gets a second series or
            // row.
            if (traces.ContainsKey(traceID)) return;
            //Use resume and suspend layout to add the trace faster
            control.tChart.SuspendLayout();

            //Lines are quite faster to draw than bars in TeeChart
            //Seems to be the main bottle neck - therefore it draws faster
            paintRemoveMutex.WaitOne();
            // A trace without settings gets defaults (factor 1, black), because the title and
            // color below are read from these settings.
            if (!control.Settings.SettingsTrace.ContainsKey(traceID))
            {
                SettingsTrace st = new SettingsTrace();
                st.ID = traceID;
                st.ConversionFactor = 1;
                st.Color = Color.Black;
                control.Settings.SettingsTrace.Add(traceID, st);
            }
            traces.Add(traceID, new Line());
            traces[traceID].Title = control.Settings.SettingsTrace[traceID].Label;
            traces[traceID].Color = control.Settings.SettingsTrace[traceID].Color;
            traces[traceID].LinePen.Width = 1;

            control.tChart.Series.Add(traces[traceID]);
            // Bottom-to-top stacking appends the trace as the highest row, so no other trace has
            // to shift.
            if (((SettingsRasterTrace)control.Settings).StackDirection == SettingsRasterTrace.enStackDirection.BottomToTop)
            {
                traceSequence.Add(traceID);
            }
            else
            {
                // The new trace takes row 0, so every existing point and selection band moves up
                // one TraceDistance to keep matching its trace's new index. This must happen before
                // the insert, while the sequence still holds only the old traces.
                for (int i = 0; i < traceSequence.Count; i++)
                {
                    for (int b = 0; b < traces[traceSequence[i]].YValues.Count; b++)
                    {
                        traces[traceSequence[i]].YValues[b] += ((SettingsRasterTrace)control.Settings).TraceDistance;
                    }
                    if (colorBands.ContainsKey(traceSequence[i]))
                    {
                        colorBands[traceSequence[i]].Start += ((SettingsRasterTrace)control.Settings).TraceDistance;
                        colorBands[traceSequence[i]].End += ((SettingsRasterTrace)control.Settings).TraceDistance;
                    }
                }

                traceSequence.Insert(0, traceID);
            }
            // Every trace starts unselected; MakeYAxisLabels and the click handler index this map
            // by trace ID without checking.
            selectedTraces.Add(traceID, false);

            // The axis range and zoom bounds depend on the new trace count, so they are refreshed
            // while the mutex still blocks painting.
            AdjustYAxis();
            UpdateZoomHistory();
            control.tChart.ResumeLayout();
            paintRemoveMutex.ReleaseMutex();

            control.Markers.HandleRasterTraceAddOrRemove();

            control.tChart.Invalidate();
        }

        internal override void AddData(int traceID, double[] data, double timeStamp)
        {
            paintRemoveMutex.WaitOne();

            // The lock covers both the append and the trim, so a paint never sees a series between
            // the two steps.
            AddSingleTimeStamp(traceID, timeStamp);

            //Delete everything that is out of bounds
            if (traces[traceID].Count >= 3 * ((SettingsRasterTrace)control.Settings).MaximumLinesPerTrace)
            {
                // Keeps at most MaximumLinesPerTrace lines (three points each) by deleting the
                // oldest points from the start; with 100 lines allowed and 303 points, the first 3
                // points, which are one line, are removed.
                traces[traceID].Delete(0, traces[traceID].Count - 3 * ((SettingsRasterTrace)control.Settings).MaximumLinesPerTrace);
            }
            paintRemoveMutex.ReleaseMutex();
        }

        private void AddSingleTimeStamp(int traceID, double timeStamp)
        {
            // Row centre; for example, index 2 and TraceDistance 1 give y = 2.5.
            double y = (traceSequence.IndexOf(traceID) + 0.5) * ((SettingsRasterTrace)control.Settings).TraceDistance;
            //Each line consists of 3 points: a transparent point at y just before the time stamp,
            //followed by the upper and the lower end of the line at the time stamp
            double halfLineHeight = ((SettingsRasterTrace)control.Settings).LineHeight / 2;

            // One Line series joins all its points, so the transparent point one XAxisUnitFactor
            // before the stamp keeps the link from the previous line out of sight. Row index 1,
            // TraceDistance 1, LineHeight 0.6, stamp 5 and factor 0.001 give (4.999, 1.5), (5,
            // 1.8) and (5, 1.2).
            traces[traceID].Add(timeStamp - control.Settings.XAxisUnitFactor, y, Color.Transparent);
            traces[traceID].Add(timeStamp, y + halfLineHeight);
            traces[traceID].Add(timeStamp, y - halfLineHeight);
        }

        public override void RemoveTrace(int traceID)
        {
            base.RemoveTrace(traceID);

            //Use resume and suspend layout to remove the trace faster
            control.tChart.SuspendLayout();

            paintRemoveMutex.WaitOne();
            // Only traces stacked after this index move down; rows below it keep their y values.
            int removedIndex = traceSequence.IndexOf(traceID);
            // Traces stacked after the removed one, and their selection bands, move down by one
            // TraceDistance to close the gap.
            for (int i = removedIndex + 1; i < traceSequence.Count; i++)
            {
                for (int b = 0; b < traces[traceSequence[i]].YValues.Count; b++)
                {
                    traces[traceSequence[i]].YValues[b] -= ((SettingsRasterTrace)control.Settings).TraceDistance;
                }
                if (colorBands.ContainsKey(traceSequence[i]))
                {
                    colorBands[traceSequence[i]].Start -= ((SettingsRasterTrace)control.Settings).TraceDistance;
                    colorBands[traceSequence[i]].End -= ((SettingsRasterTrace)control.Settings).TraceDistance;
                }
            }
            traceSequence.RemoveAt(removedIndex);

            selectedTraces.Remove(traceID);

            // A selected trace owns a band, which is taken off the chart tools and disposed so
            // nothing keeps drawing it.
            if (colorBands.ContainsKey(traceID))
            {
                control.tChart.Chart.Tools.Remove(colorBands[traceID]);
                colorBands[traceID].Dispose();
                colorBands.Remove(traceID);
            }
            AdjustYAxis();
            UpdateZoomHistory();
            control.tChart.ResumeLayout();
            paintRemoveMutex.ReleaseMutex();
            control.Markers.HandleRasterTraceAddOrRemove();
            control.tChart.Invalidate();
        }

        /// <summary>
        /// Resets the zoom history to the earliest and latest x over all series, and to y from 0 to
        /// the row count; with no traces the history is reset without bounds.
        /// </summary>
        private void UpdateZoomHistory()
        {
            if (traces.Count > 0)
            {
                double xStart = Double.MaxValue;
                double xEnd = Double.MinValue;
                foreach (BaseLine baseLine in traces.Values)
                {
                    xStart = Math.Min(xStart, baseLine.XValues.Minimum);
                    xEnd = Math.Max(xEnd, baseLine.XValues.Maximum);
                }
                double yStart = 0;
                double yEnd = traceSequence.Count;
                control.Zoom.ResetZoomHistory(xStart, xEnd, yStart, yEnd);
            }
            else
            {
                control.Zoom.ResetZoomHistory(true);
            }
        }

        public override void RemoveTraces()
        {
            // After the base removal, every selection band is removed from the chart tools and
            // disposed, and the stacking and selection state is emptied so the IDs can be added
            // again.
            base.RemoveTraces();

            foreach (ColorBand colorBand in colorBands.Values)
            {
                control.tChart.Tools.Remove(colorBand);
                colorBand.Dispose();
            }
            colorBands.Clear();
            traceSequence.Clear();
            selectedTraces.Clear();

            control.Zoom.ResetZoomHistory(true);
        }

        //Adjust the y axis upon every label and chart size change, because traces have become unequal to labels;
        //Otherwise, another bar will be shown at the bottom of the chart
        private void AdjustYAxis()
        {
            // In any other mode the left axis range is left as it is.
            if (((SettingsRasterTrace)control.Settings).YAxisAdjustMode == SettingsRasterTrace.enYAxisAdjustMode.Automatic)
            {
                // Height 400 and LineHeight 0.5 give floor(400 * 0.5 / 4) = 50; with 60 traces the
                // axis runs from 10 to 60, and with 30 traces from 0 to 30.
                int maxLabels = (int)System.Math.Floor(control.tChart.Height * ((SettingsRasterTrace)control.Settings).LineHeight / 4);
                if (maxLabels < traceSequence.Count)
                {
                    control.tChart.Axes.Left.Minimum = traceSequence.Count - maxLabels;
                }
                else
                {
                    control.tChart.Axes.Left.Minimum = 0;
                }
                control.tChart.Axes.Left.Maximum = traceSequence.Count;
            }
        }

        /// <summary>
        /// Resizing changes how many rows fit, so the range is computed again.
        /// </summary>
        private void OnTChartSizeChanged(object sender, System.EventArgs e)
        {
            AdjustYAxis();
        }

        private void OnTChartMouseUp(object sender, MouseEventArgs e)
        {
            if (((SettingsRasterTrace)control.Settings).SelectOnLabelClick)
            {
                // A non-negative result means the pointer is over a label; only a left-button
                // release there toggles a selection.
                int labelsClickedIndex = control.tChart.Axes.Left.Labels.Clicked(e.X, e.Y);
                if (labelsClickedIndex >= 0 && e.Button == MouseButtons.Left)
                {
                    int traceIDToChange = -1;
                    // Labels outside the axis range are counted into the clicked index: those
                    // above Maximum when stacking bottom to top, and those below Minimum
                    // otherwise, so the index can be mapped onto the full Items list.
                    if (((SettingsRasterTrace)control.Settings).StackDirection == SettingsRasterTrace.enStackDirection.BottomToTop)
                    {
                        foreach (AxisLabelItem label in control.tChart.Axes.Left.Labels.Items)
                        {
                            if (label.Value > control.tChart.Axes.Left.Maximum)
                            {
                                labelsClickedIndex++;
                            }
                        }
                    }
                    else
                    {
                        foreach (AxisLabelItem label in control.tChart.Axes.Left.Labels.Items)
                        {
                            if (label.Value < control.tChart.Axes.Left.Minimum)
                            {
                                labelsClickedIndex++;
                            }
                        }
                    }
                    // Items are counted from the end, so a clicked index of 0 with 5 items maps to
                    // Items[4]; the Tag set in MakeYAxisLabels gives the trace ID.
                    int labelIndex = control.tChart.Axes.Left.Labels.Items.Count - 1 - labelsClickedIndex;
                    if (labelIndex < control.tChart.Axes.Left.Labels.Items.Count)
                    {
                        traceIDToChange = (int)control.tChart.Axes.Left.Labels.Items[labelIndex].Tag;
                    }

                    if (traceIDToChange >= 0)
                    {
                        // The flag flips first, so the rebuilt labels show the new state; then a
                        // band is created or removed to match it.
                        selectedTraces[traceIDToChange] = !selectedTraces[traceIDToChange];
                        MakeYAxisLabels();
                        if (selectedTraces[traceIDToChange])
                        {
                            ColorBand newColorBand = new ColorBand();
                            newColorBand.DrawBehind = true;
                            newColorBand.Axis = control.tChart.Axes.Left;
                            double y = (traceSequence.IndexOf(traceIDToChange) + 0.5) * ((SettingsRasterTrace)control.Settings).TraceDistance;
                            // The band is centred on the row and covers
                            // SelectedTraceColorBandRatio of TraceDistance; index 2, TraceDistance
                            // 1 and ratio 0.8 give 2.9 down to 2.1.
                            newColorBand.Start = y + ((SettingsRasterTrace)control.Settings).TraceDistance * ((SettingsRasterTrace)control.Settings).SelectedTraceColorBandRatio / 2;
                            newColorBand.End = y - ((SettingsRasterTrace)control.Settings).TraceDistance * ((SettingsRasterTrace)control.Settings).SelectedTraceColorBandRatio / 2;
                            newColorBand.Color = ((SettingsRasterTrace)control.Settings).SelectedTraceBackColor;
                            newColorBand.Pen.Visible = false;
                            control.tChart.Tools.Add(newColorBand);
                            colorBands.Add(traceIDToChange, newColorBand);
                        }
                        else
                        {
                            control.tChart.Tools.Remove(colorBands[traceIDToChange]);
                            colorBands[traceIDToChange].Dispose();
                            colorBands.Remove(traceIDToChange);
                        }

                        // Send event
                        EvtTraceSelectionChanged?.Invoke(new TraceSelectionChangedEventArgs(selectedTraces));
                    }
                }
            }
        }

        private void OnTChartMouseMove(object sender, MouseEventArgs e)
        {
            // The hand cursor appears over labels only when label clicks select traces.
            if (((SettingsRasterTrace)control.Settings).SelectOnLabelClick)
            {
                if (control.tChart.Axes.Left.Labels.Clicked(e.X, e.Y) >= 0)
                {
                    // The earlier cursor is stored only once, so repeated moves over labels don't
                    // overwrite it with the hand.
                    if (defaultCursor == null)
                    {
                        defaultCursor = control.tChart.Cursor;
                    }
                    control.tChart.Cursor = Cursors.Hand;
                }
                else if (defaultCursor != null)
                {
                    control.tChart.Cursor = defaultCursor;
                }
            }
        }

        internal override void MakeYAxisLabels()
        {
            if (((SettingsRasterTrace)control.Settings).ShowTraceLabels)
            {
                // Labels are rebuilt from scratch on each call, one per trace at row centre index
                // + 0.5, with the trace ID in Tag for the click handler; selected traces get bold
                // text in SelectedTraceLabelColor.
                control.tChart.Axes.Left.Labels.Items.Clear();
                control.tChart.Axes.Left.Labels.Visible = true;
                labelsInYAxisRange.Clear();
                foreach (int traceID in traces.Keys)
                {

                    double y = (traceSequence.IndexOf(traceID) + 0.5);
                    control.tChart.Axes.Left.Labels.Items.Add(y, control.Settings.SettingsTrace[traceID].Label);

                    labelsInYAxisRange.Add(traceID, control.tChart.Axes.Left.Labels.Items[control.tChart.Axes.Left.Labels.Items.Count - 1]);
                    labelsInYAxisRange[traceID].Tag = traceID;
                    if (selectedTraces[traceID])
                    {
                        labelsInYAxisRange[traceID].Font.Bold = true;
                        labelsInYAxisRange[traceID].Font.Color = ((SettingsRasterTrace)control.Settings).SelectedTraceLabelColor;
                    }
                }
            }
            else
            {
                control.tChart.Axes.Left.Labels.Visible = false;
            }
        }

        /// <summary>
        /// The caller regains control at the await. Repainting stays off while the background task
        /// adds the points and is turned back on afterwards with a full invalidate. Nothing is
        /// added while the control is paused.
        /// </summary>
        public async void AddRasterTimeStamps(Dictionary<int, List<long>> timeStamps)
        {
            if (control.Pause)
                return;

            control.tChart.AutoRepaint = false;
            await Task.Factory.StartNew(() => AddRasterTimeStampsInternal(timeStamps));
            control.tChart.AutoRepaint = true;
            control.tChart.Invalidate();
        }

        private void AddRasterTimeStampsInternal(Dictionary<int, List<long>> timeStamps)
        {
            // The newest stamp is found before the lock is taken. Unknown traces and empty lists
            // are skipped, and long.MinValue remains as the marker for none found.
            long max = long.MinValue;
            if (timeStamps.Count > 0)
            {
                foreach (KeyValuePair<int, List<long>> kvp in timeStamps)
                {
                    if (ContainsTrace(kvp.Key))
                    {
                        if (kvp.Value.Count > 0)
                            max = Math.Max(max, kvp.Value.Max());
                    }
                }
            }
            paintRemoveMutex.WaitOne();
            foreach (int traceID in timeStamps.Keys)
            {
                if (ContainsTrace(traceID))
                {
                    foreach (long timeStamp in timeStamps[traceID])
                        AddSingleTimeStamp(traceID, timeStamp * control.Settings.XAxisUnitFactor);
                    // Trimmed as in AddData.
                    if (traces[traceID].Count >= 3 * ((SettingsRasterTrace)control.Settings).MaximumLinesPerTrace)
                        traces[traceID].Delete(0, traces[traceID].Count - 3 * ((SettingsRasterTrace)control.Settings).MaximumLinesPerTrace);
                }
            }

            if (max > long.MinValue)
            {
                if (control.Settings.UpdateXAxes)
                {
                    // The bottom axis scrolls only when the newest stamp passes its maximum, with
                    // both compared in raw units; factor 0.001, XAxesSpan 10000 and max 25000 set
                    // the axis to 15 to 25.
                    if (max > control.tChart.Axes.Bottom.Maximum / control.Settings.XAxisUnitFactor)
                    {
                        control.tChart.Axes.Bottom.SetMinMax((max - control.Settings.XAxesSpan) * control.Settings.XAxisUnitFactor, max * control.Settings.XAxisUnitFactor);
                    }
                }
            }
            paintRemoveMutex.ReleaseMutex();
        }
    }
}
