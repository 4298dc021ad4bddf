/*
 * Pairs a continuous-trace plot and an overlay plot for one channel ID, copying each setting into
 * both while keeping its own value in a backing field. DisplayMode and Visible together decide
 * which control is shown, so at most one of the two is visible at a time. ConvertedYMin,
 * ConvertedYMax and the Selected getter read from the plot that matches the current mode. Clicks
 * on either plot are raised again from this object. Every setter uses both plots, so they must
 * exist before any setter runs.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.MeaTrace
{
    public class Plots
    {
        public MeaTraceSettings.enDisplayMode DisplayMode
        {
            get { return displayMode; }
            // A mode other than Continuous or Overlay hides both plots.
            set
            {
                displayMode = value;
                ContinuousPlot.Visible = Visible && (displayMode == MeaTraceSettings.enDisplayMode.Continuous);
                OverlayPlot.Visible = Visible && (displayMode == MeaTraceSettings.enDisplayMode.Overlay);
            }
        }

        /// <summary>
        /// The Y-axis values are stored as long here while the plots take double, so fractional
        /// axis limits cannot be set through this class.
        /// </summary>
        private long axisXContinuousMin, axisXContinuousSpan, axisYMin, axisYSpan, conversionFactor, signalTick;
        private bool excluded;
        private MeaTraceSettings.enDisplayMode displayMode;
        private double relativeWidth, relativeHeight, relativeLeft, relativeTop;
        private string label;
        private Color backColor, defaultColor, selectColor, excludeColor;
        private Padding paddingControls;
        private int offset;
        private bool visible;
        private bool enabled;
        private long axisXOverlayInterval;

        public int ID { get; private set; }
        public PlotRawData ContinuousPlot { get; private set; }
        public PlotOverlay OverlayPlot { get; private set; }

        public long AxisXContinuousMin
        {
            get { return axisXContinuousMin; }
            set { axisXContinuousMin = value; ContinuousPlot.AxisXMin = value; }
        }

        public long  AxisXContinuousSpan
        {
            get { return axisXContinuousSpan; }
            set { axisXContinuousSpan = value; ContinuousPlot.AxisXSpan = value; }
        }

        public long AxisXOverlayInterval
        {
            get
            {
                return axisXOverlayInterval;
            }

            // The overlay X axis always starts at 0 and spans one interval; for example, an
            // interval of 500 gives a range from 0 to 500.
            set
            {
                axisXOverlayInterval = value;
                OverlayPlot.AxisXMin = 0;
                OverlayPlot.AxisXSpan = axisXOverlayInterval;
            }
        }

        /// <summary>
        /// Unlike AxisYSpan, this setter causes no repaint, because neither plot's AxisYMin setter
        /// calls Invalidate.
        /// </summary>
        public long AxisYMin
        {
            get { return axisYMin; }
            set { axisYMin = value; ContinuousPlot.AxisYMin = value; OverlayPlot.AxisYMin = value; }
        }

        public long AxisYSpan
        {
            get { return axisYSpan; }
            // Both plots' AxisYSpan setters call Invalidate, so setting this repaints both
            // controls.
            set { axisYSpan = value; ContinuousPlot.AxisYSpan = value; OverlayPlot.AxisYSpan = value; }
        }

        public long ConvertedYMin
        {
            // Any mode other than Continuous reads from the overlay plot.
            get
            {
                if (DisplayMode == MeaTraceSettings.enDisplayMode.Continuous)
                {
                    return ContinuousPlot.ConvertedYMin;
                }
                else
                { 
                    return OverlayPlot.ConvertedYMin;
                }
            }
        }

        public long ConvertedYMax
        {
            get
            {
                if (DisplayMode == MeaTraceSettings.enDisplayMode.Continuous)
                {
                    return ContinuousPlot.ConvertedYMax;
                }
                else
                {
                    return OverlayPlot.ConvertedYMax;
                }
            }
        }

        public bool Selected
        {
            get
            {
                if (DisplayMode == MeaTraceSettings.enDisplayMode.Continuous)
                {
                    return ContinuousPlot.Selected;
                }
                else
                {
                    return OverlayPlot.Selected;
                }
            }

            // Both plots are set so that switching modes keeps the selection; each Plot.Selected
            // setter also replaces BackColor with SelectColor or DefaultColor.
            set
            {
                ContinuousPlot.Selected = value;
                OverlayPlot.Selected = value;
            }
        }
        
        public long ConversionFactor
        {
            get { return conversionFactor; }
            set { conversionFactor = value; ContinuousPlot.ConversionFactor = value; OverlayPlot.ConversionFactor = value; }
        }
        public long SignalTick
        {
            get { return signalTick; }
            set { signalTick = value; ContinuousPlot.SignalTick = value; OverlayPlot.SignalTick = value; }
        }

        /// <summary>
        /// Excluded and Selected both overwrite each plot's BackColor, so whichever is set last
        /// decides the colour shown.
        /// </summary>
        public bool Excluded
        {
            get { return excluded; }
            set { excluded = value; ContinuousPlot.Excluded = value; OverlayPlot.Excluded = value; }
        }
        public double RelativeWidth
        {
            get { return relativeWidth; }
            set { relativeWidth = value; ContinuousPlot.RelativeWidth = value; OverlayPlot.RelativeWidth = value; }
        }

        public double RelativeHeight
        {
            get { return relativeHeight; }
            set { relativeHeight = value; ContinuousPlot.RelativeHeight = value; OverlayPlot.RelativeHeight = value; } 
        }

        public double RelativeLeft
        {
            get { return relativeLeft; }
            set { relativeLeft = value; ContinuousPlot.RelativeLeft = value; OverlayPlot.RelativeLeft = value; } 
        }

        public double RelativeTop
        {
            get { return relativeTop; }
            set { relativeTop = value; ContinuousPlot.RelativeTop = value; OverlayPlot.RelativeTop = value; } 
        }

        public string Label
        {
            get { return label; }
            set { label = value; ContinuousPlot.Label = value; OverlayPlot.Label = value; }
        }

        public Color BackColor
        {
            get
            {
                return backColor;
            }
            // The colour is written straight to both controls, but a later Selected or Excluded
            // assignment replaces it without updating this field, so the getter can differ from
            // what is shown.
            set
            {
                backColor = value;
                ContinuousPlot.BackColor = value;
                OverlayPlot.BackColor = value;
            }
        }

        public Color DefaultColor
        {
            get { return defaultColor; }
            // Changing this does not recolour either plot until Selected or Excluded is assigned
            // again.
            set { defaultColor = value; ContinuousPlot.DefaultColor = value; OverlayPlot.DefaultColor = value; }
        }
        public Color SelectColor
        {
            get { return selectColor; }
            set { selectColor = value; ContinuousPlot.SelectColor = value; OverlayPlot.SelectColor = value; } 
        }
        
        public Color ExcludeColor
        {
            get { return excludeColor; }
            // This maps to the plots' ExcludColor property.
            set { excludeColor = value; ContinuousPlot.ExcludColor = value; OverlayPlot.ExcludColor = value; } 
        }

        public Padding PaddingControls
        {
            get { return paddingControls; }
            set { paddingControls = value;  ContinuousPlot.PaddingControls = value; OverlayPlot.PaddingControls = value; }
        }

        public int Offset
        {
            get { return offset; }
            // The offset is also checked by the overlay's add methods, which drop new data once
            // Width minus Offset is zero or less.
            set { offset = value; ContinuousPlot.Offset = value; OverlayPlot.Offset = value; }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            // Uses the same rule as DisplayMode, so changing either property leaves at most one
            // control visible.
            set
            {
                visible = value;
                ContinuousPlot.Visible = Visible && (displayMode == MeaTraceSettings.enDisplayMode.Continuous);
                OverlayPlot.Visible = Visible && (displayMode == MeaTraceSettings.enDisplayMode.Overlay);
            }
        }
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                ContinuousPlot.Enabled = value;
                OverlayPlot.Enabled = value;
            }
        }

        /// <summary> Event for mouse click.</summary>
        public event Plot.MouseClickEventHandler EvtMouseClick;

        /// <summary>
        /// Both plots are created and wired before DisplayMode is set. At that point visible is
        /// still false, so both stay hidden until Visible = true shows the continuous plot. Other
        /// backing fields keep their defaults until they are assigned.
        /// </summary>
        public Plots(int id)
        {
            ID = id;
            ContinuousPlot = new PlotRawData(id);
            ContinuousPlot.EvtMouseClick += OnPlotEvtMouseClick;
            OverlayPlot = new PlotOverlay(id);
            OverlayPlot.EvtMouseClick += OnPlotEvtMouseClick;
            DisplayMode = MeaTraceSettings.enDisplayMode.Continuous;
            Visible = true;
        }

        /// <summary>
        /// The click is raised again with this object as sender; the channel ID still travels in
        /// e.ChID.
        /// </summary>
        private void OnPlotEvtMouseClick(object sender, Plot.MouseClickEventArgs e)
        {
            EvtMouseClick?.Invoke(this, e);
        }

        /// <summary>Update display data.</summary>
        public void UpdateDisplay()
        {
            // Both plots are updated regardless of mode, so the hidden one is current when the
            // mode switches.
            ContinuousPlot.UpdateDisplay();
            OverlayPlot.UpdateDisplay();
        }

        /// <summary>Clear all data but keep the settings.</summary>
        public void Clear()
        {
            // Each plot clears its own data; the overlay also refreshes its sample-count label.
            ContinuousPlot.Clear();
            OverlayPlot.Clear();
        }

        public void SetBorderLine(bool visible, Color color, int width)
        {
            // Plot.SetBorderLine posts to the UI thread with BeginInvoke when called from another
            // thread, so the new border may appear after this returns.
            ContinuousPlot.SetBorderLine(visible, color, width);
            OverlayPlot.SetBorderLine(visible, color, width);
        }
        public void SetTrace(Color color, int width)
        {
            ContinuousPlot.SetTrace(color, width);
            OverlayPlot.SetTrace(color, width);
        }
        
        public void SetMarkerColor(Color color)
        {
            // Only the continuous plot draws markers and duration bars, so the overlay gets no
            // marker colour.
            ContinuousPlot.SetMarkerColor(color);
        }

        public void SetPosition(Rectangle rectangle)
        {
            // Each plot computes its bounds from this rectangle and its Relative* values, which
            // the setters copied to both, so the two controls cover the same area.
            ContinuousPlot.SetPosition(rectangle);
            OverlayPlot.SetPosition(rectangle);
        }
    }
}
