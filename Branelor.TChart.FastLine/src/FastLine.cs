using Branelor.InstrumentBase;
using System;
using System.Threading;
using System.Windows.Forms;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// Chart control for live traces (FastLine), sweeps around a trigger (FastLinePrePost) and spike
    /// rasters (Raster). A toolbar (Y zoom in, Y zoom out, fit, X span or pre/post) sits over a
    /// TChartWithMutex. Traces, markers and the chart's painting share one mutex, taken by the paint
    /// from BeforeDraw to AfterDraw.
    /// </summary>
    public partial class FastLine : UserControl
    {
        public enum enStyle
        {
            FastLine,
            FastLinePrePost,
            Raster
        }

        #region Constructors
        /// <summary>
        /// Creates the settings (SettingsRasterTrace in Raster style) and the tools, and shows the
        /// axes as the settings give them: X from 0 over the X span (or from -pre to post), Y from
        /// YAxesMin to YAxesMax.
        /// </summary>
        public FastLine(enStyle style)
        {
            InitializeComponent();

            Style = style;
            Settings = (style == enStyle.Raster) ? new SettingsRasterTrace() : new SettingsFastLine();

            tChart.PaintRemoveMutex = paintRemoveMutex;
            tChart.BeforeDraw += OnChartBeforeDraw;
            tChart.AfterDraw += OnChartAfterDraw;

            Markers = new MarkerTool(this, automaticColors, paintRemoveMutex);
            if (style == enStyle.Raster)
            {
                Traces = new RasterTrace(this, automaticColors, paintRemoveMutex);
            }
            else
            {
                Traces = new FastlineTrace(this, automaticColors, paintRemoveMutex);
            }
            Zoom = new ZoomTool(this);
            ColorLines = new ColorLines(this);

            // Raster rows have no unit, so neither the Y zoom buttons nor the chart's zoom (which
            // would step the Y unit) act on them; undo returns to the rows' full view.
            bool rows = (style == enStyle.Raster);
            toolStripButtonYZoomIn.Visible = !rows;
            toolStripButtonYZoomOut.Visible = !rows;
            toolStripButtonYFit.Visible = !rows;
            toolStripSeparator.Visible = !rows;
            bool prePost = (style == enStyle.FastLinePrePost);
            toolStripLabelXSpan.Visible = !prePost;
            toolStripNumericUpDownXSpan.Visible = !prePost;
            toolStripLabelPre.Visible = prePost;
            toolStripNumericUpDownPre.Visible = prePost;
            toolStripLabelPost.Visible = prePost;
            toolStripNumericUpDownPost.Visible = prePost;

            if (!rows)
            {
                tChart.Zoomed += Zoom.OnZoom;
            }
            tChart.UndoneZoom += Zoom.OnZoomUndo;

            Settings.EvtXAxesSpan += OnSettingsXAxesSpan;
            Settings.EvtYAxesMinMax += OnSettingsYAxesMinMax;
            Settings.EvtYAxesUnit += OnSettingsUnit;
            Settings.EvtXAxesUnit += OnSettingsUnit;
            Settings.EvtReset += OnSettingsReset;

            if (prePost)
            {
                tChart.Axes.Bottom.SetMinMax(-(double)toolStripNumericUpDownPre.Value, (double)toolStripNumericUpDownPost.Value);
            }
            ApplySettings();
            Zoom.ResetZoomHistory(true);
        }
        #endregion

        #region Public properties
        public enStyle Style { get; private set; }

        /// <summary>
        /// Display settings; a SettingsRasterTrace in Raster style.
        /// </summary>
        public SettingsFastLine Settings { get; private set; }

        /// <summary>
        /// FastlineTrace, or RasterTrace in Raster style.
        /// </summary>
        public TraceTool Traces { get; private set; }

        public MarkerTool Markers { get; private set; }

        public ZoomTool Zoom { get; private set; }

        /// <summary>
        /// While true, data, raster time stamps and markers handed in are dropped and the X axis
        /// stays where it is.
        /// </summary>
        public bool Pause { get; set; }

        /// <summary>
        /// Largest value of the X span box, in x axis unit.
        /// </summary>
        public long ToolStripXSpanMaximum
        {
            set
            {
                toolStripNumericUpDownXSpan.Maximum = value;
            }
        }
        #endregion

        internal ColorLines ColorLines { get; private set; }

        #region AddData
        /// <summary>
        /// Hands one block of samples of a trace to the chart. timeStamp (time of the first sample)
        /// and tick (sample interval) are in SignalTimeUnit; the samples are raw values, which the
        /// trace's ConversionFactor turns into SignalUnit, shown in YAxesUnit. In FastLine style the
        /// X axis scrolls to show the newest sample over the X span. In Raster style a block marks one
        /// event at timeStamp. Blocks for unknown traces and blocks handed in during Pause are dropped.
        /// </summary>
        public void AddData(int traceID, long timeStamp, long tick, double[] data)
        {
            if (Pause || !Traces.ContainsTrace(traceID))
                return;

            Settings.Tick = tick;
            double factor = Settings.SettingsTrace[traceID].ConversionFactor * Settings.YAxisUnitFactor;
            double[] values = new double[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                values[i] = data[i] * factor;
            }
            Traces.AddData(traceID, values, timeStamp * Settings.XAxisUnitFactor);

            if (Style == enStyle.FastLine && data.Length > 0)
            {
                // Scrolls only when the newest sample lies past the visible end.
                double newest = (timeStamp + (data.Length - 1) * tick) * Settings.XAxisUnitFactor;
                if (newest > tChart.Axes.Bottom.Maximum)
                {
                    // Under the paint's mutex, as RasterTrace scrolls.
                    paintRemoveMutex.WaitOne();
                    double oldest = newest - Settings.XAxesSpan * Settings.XAxisUnitFactor;
                    tChart.Axes.Bottom.SetMinMax(oldest, newest);
                    Zoom.ModifyLastXAxis(oldest, newest);
                    paintRemoveMutex.ReleaseMutex();
                }
            }

            if (tChart.InvokeRequired)
            {
                tChart.BeginInvoke(new Action(tChart.Invalidate));
            }
            else
            {
                tChart.Invalidate();
            }
        }
        #endregion

        #region Axes
        internal void SetYAxisMinMax(double min, double max)
        {
            tChart.Axes.Left.SetMinMax(min, max);
        }

        /// <summary>
        /// A step of 1, 2 or 5 times a power of ten that gives about ten labels over the X axis.
        /// </summary>
        internal double ComputeXAxesIncrement()
        {
            double span = tChart.Axes.Bottom.Maximum - tChart.Axes.Bottom.Minimum;
            if (span <= 0)
                return 0;

            double raw = span / 10;
            double power = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double f = raw / power;
            return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * power;
        }

        /// <summary>
        /// Shows captions, Y range and X span as the settings give them.
        /// </summary>
        private void ApplySettings()
        {
            SetCaptions();
            ApplyYRange();
            ApplyXSpan();
        }

        /// <summary>
        /// Shows the Y range of the settings; raster rows keep their own.
        /// </summary>
        private void ApplyYRange()
        {
            if (Style != enStyle.Raster)
            {
                SetYAxisMinMax(Settings.YAxesMin * Settings.YAxisUnitFactor, Settings.YAxesMax * Settings.YAxisUnitFactor);
            }
        }

        private void SetCaptions()
        {
            tChart.Axes.Bottom.Title.Text = Settings.LabelXAxes;
            tChart.Axes.Left.Title.Text = (Style == enStyle.Raster) ? "" : Settings.LabelYAxes;
        }

        /// <summary>
        /// Shows the X span in its box. Until data has scrolled the X axis past its start at 0, the
        /// start stays and the end moves; after that the end (the newest data) stays. The pre/post
        /// style keeps its own X range.
        /// </summary>
        private void ApplyXSpan()
        {
            if (Style == enStyle.FastLinePrePost)
                return;

            double span = Settings.XAxesSpan * Settings.XAxisUnitFactor;
            decimal value = Math.Max(toolStripNumericUpDownXSpan.Minimum, (decimal)span);
            if (value > toolStripNumericUpDownXSpan.Maximum)
            {
                toolStripNumericUpDownXSpan.Maximum = value;
            }
            toolStripNumericUpDownXSpan.Value = value;

            double min = tChart.Axes.Bottom.Minimum;
            double max = tChart.Axes.Bottom.Maximum;
            if (min > 0)
                min = max - span;
            else
                max = min + span;
            tChart.Axes.Bottom.SetMinMax(min, max);
            Zoom.ModifyLastXAxis(min, max);
        }
        #endregion

        #region Event handlers
        private void OnChartBeforeDraw(object sender, Steema.TeeChart.Drawing.Graphics3D g)
        {
            paintRemoveMutex.WaitOne();
            // The raster row labels follow the traces, their labels and the selection.
            Traces.MakeYAxisLabels();
        }

        private void OnChartAfterDraw(object sender, Steema.TeeChart.Drawing.Graphics3D g)
        {
            paintRemoveMutex.ReleaseMutex();
        }

        private void OnSettingsXAxesSpan(SettingsFastLine.ResetEventArgs e)
        {
            ApplyXSpan();
        }

        private void OnSettingsYAxesMinMax(SettingsFastLine.ResetEventArgs e)
        {
            ApplyYRange();
        }

        private void OnSettingsUnit(SettingsFastLine.ResetEventArgs e)
        {
            SetCaptions();
        }

        private void OnSettingsReset(SettingsFastLine.ResetEventArgs e)
        {
            ApplySettings();
        }

        private void toolStripButtonYZoomIn_Click(object sender, EventArgs e)
        {
            Zoom.YZoomIn();
        }

        private void toolStripButtonYZoomOut_Click(object sender, EventArgs e)
        {
            Zoom.YZoomOut();
        }

        private void toolStripButtonYFit_Click(object sender, EventArgs e)
        {
            Zoom.YAdjustSignal();
        }

        /// <summary>
        /// The box is in x axis unit, the settings' span in SignalTimeUnit.
        /// </summary>
        private void toolStripNumericUpDownXSpan_ValueChanged(object sender, EventArgs e)
        {
            long span = (long)Math.Round((double)toolStripNumericUpDownXSpan.Value / Settings.XAxisUnitFactor);
            if (span != Settings.XAxesSpan)
            {
                Settings.XAxesSpan = span;
            }
        }

        /// <summary>
        /// The X axis shows from -pre to post around the trigger, and the traces keep that span.
        /// </summary>
        private void toolStripNumericUpDownPrePost_ValueChanged(object sender, EventArgs e)
        {
            double pre = (double)toolStripNumericUpDownPre.Value;
            double post = (double)toolStripNumericUpDownPost.Value;
            Settings.XAxesSpan = (long)Math.Round((pre + post) / Settings.XAxisUnitFactor);
            tChart.Axes.Bottom.SetMinMax(-pre, post);
            Zoom.ResetZoomHistory(false);
        }
        #endregion

        #region Private variables
        private Mutex paintRemoveMutex = new Mutex();
        private Colors automaticColors = new Colors();
        #endregion
    }
}
