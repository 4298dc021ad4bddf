using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Branelor.MeaTrace
{
    /// <summary>
    /// Overlay display: each added cutout is drawn over the others on a time axis that starts at
    /// zero, and the segment count can be shown in the label.
    /// </summary>
    public class PlotOverlay : Plot
    {
        private delegate void DelegateAddDisplayDataList<T>(IEnumerable<T[]> data, long timeStamp, System.Drawing.Color color, bool convertData);
        private delegate void DelegateSetCurrentTime(long currentTime);
        private delegate void DelegateUpdateLabel();

        private OverlayTraceCreator traceCreator;

        public long SignalTick { get { return traceCreator.Tick; } set { traceCreator.Tick = value; } }
        public long ConversionFactor { get { return traceCreator.ConversionFactor; } set { traceCreator.ConversionFactor = value; } }
        public long AxisXMin { get { return traceCreator.AxisXMin; } set { traceCreator.AxisXMin = value; } }
        public long AxisXSpan { get { return traceCreator.AxisXSpan; } set { traceCreator.AxisXSpan = value; } }
        public double AxisYMin { get { return traceCreator.AxisYMin; } set { traceCreator.AxisYMin = value; } }
        /// <summary>
        /// Only a change to the Y span repaints at once; the other axis setters wait for the next
        /// data or UpdateDisplay call.
        /// </summary>
        public double AxisYSpan { get { return traceCreator.AxisYSpan;} set {traceCreator.AxisYSpan = value;Invalidate(); } }
        public long ConvertedYMax { get { return traceCreator.ConvertedYMax; } }
        public long ConvertedYMin { get { return traceCreator.ConvertedYMin; } }
        public long CurrentTime { get { return traceCreator.CurrentTime; } }
        public int Offset { get { return traceCreator.Offset; } set { traceCreator.Offset = value; } }
        public long OverlayBufferTime { get { return traceCreator.OverlayBufferTime; } set { traceCreator.OverlayBufferTime = value; } }
        public bool DisplaySampleCount { get { return traceCreator.DisplaySampleCount; } set { traceCreator.DisplaySampleCount = value; } }
        public bool UseAntiAliasing { get { return traceCreator.UseAntiAliasing; } set { traceCreator.UseAntiAliasing = value; } }


        public PlotOverlay(int id): base(id)
        {
            // The creator exists before Initialize runs, because Offset and OverlayBufferTime
            // forward to it and would otherwise hit a null reference.
            traceCreator = new OverlayTraceCreator();
            // The size passed here is the size at construction time; later sizes reach the creator
            // through OnSizeChanged.
            traceCreator.SetSize(Width, Height);
            Initialize();
        }

        /// <summary>Initialize the display with sample data.</summary>
        public void UpdateDisplay()
        {
            traceCreator.UpdateDisplay();
            Invalidate();
        }

        private void Initialize()
        {
            Offset = 0;
            // The default overlay buffer time is given in the same units as the time stamps passed
            // to SetCurrentTime.
            OverlayBufferTime = 1000000;
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            // The creator is resized before the base handler runs, so any repaint caused by the
            // resize already uses the new size.
            traceCreator.SetSize(Width, Height);
            base.OnSizeChanged(e);
        }

        public override string ToString()
        {
            return "Basic Data Entry Form";
        }

        public void SetTrace(Color color, int width)
        {
            traceCreator.SetTrace(color, width);
        }

        public void Clear()
        {
            traceCreator.Clear();
            UpdateLabelAddOn();
            Invalidate();
        }

        /// <summary>Add data on the plot.</summary>
        /// <param name="data">New list of samples for segmented recording data.</param>
        /// <param name="timeStamp">Timestamp of first sample of new data to be shown.</param>
        /// <param name="color">Trace Color for new segment.</param>
        ///  <param name="convertData">Flag for conversion of sample values to percentage.</param>
        public void AddDisplayDataList<T>(IEnumerable<T[]> data, long timeStamp, Color color, bool convertData) where T : struct
        {
            // When Offset leaves no drawable width, the data is dropped instead of being passed to
            // the creator.
            if (Width - Offset <= 0) return;
            traceCreator.AddCutoutList(data, timeStamp, color, convertData);
            UpdateLabelAddOn();
            Invalidate();
        }

        /// <summary>Add data on the plot.</summary>
        /// <param name="data">New samples continuing continuous data.</param>
        /// <param name="timeStamp">Timestamp of first sample of new data to be shown.</param>
        /// <param name="color">Optional Trace Color for new data</param>
        ///  <param name="convertData">Flag for conversion of sample values to percentage.</param>
        public void AddDisplayData<T>(T[] data, long timeStamp, System.Drawing.Color? color, bool convertData) where T : struct
        {
            if (Width - Offset <= 0) return;
            traceCreator.AddCutout(data, timeStamp, color, convertData);
            UpdateLabelAddOn();
            Invalidate();
        }

        /// <summary>Add data on the plot.</summary>
        /// <param name="data">New samples continuing continuous data.</param>
        /// <param name="timeStamp">Timestamp of first sample of new data to be shown.</param>
        ///  <param name="convertData">Flag for conversion of sample values to percentage.</param>
        public void AddDisplayData<T>(T[] data, long timeStamp, bool convertData) where T : struct
        {
            // The disposed check is in this overload only; the colored overload goes straight to
            // Width, so it should not be called after dispose.
            if (IsDisposed)
            {
                return;
            }
            AddDisplayData<T>(data, timeStamp, null, convertData);
        }

        /// <summary>Set current time in overlay mode. Update time stamps of all existing cut outs which are still within the display range. 
        /// Remove the ones which have migrated outside the display range.</summary>
        /// <param name="currentTime">Current time.</param>
        public void SetCurrentTime(long currentTime)
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                // Invoke blocks the caller until the UI thread has run the update, unlike the
                // BeginInvoke used in Plot.
                Invoke(new DelegateSetCurrentTime(SetCurrentTime), new object[] { currentTime });
            }
            else if (traceCreator.CurrentTime != currentTime)
            {
                traceCreator.SetCurrentTime(currentTime);
                UpdateLabelAddOn();
                Invalidate();
            }
        }

        private void UpdateLabelAddOn()
        {
            if (InvokeRequired)
            {
                // After the marshalled call returns, execution continues below and sets LabelAddOn
                // again on the calling thread.
                Invoke(new DelegateUpdateLabel(UpdateLabelAddOn));
            }
            // "n=" appears only when sample count display is enabled and at least one trace
            // exists; otherwise the add-on is cleared.
            if (DisplaySampleCount && traceCreator.NumTraces > 0)
            {
                LabelAddOn = "n=" + traceCreator.NumTraces;
            }
            else
            {
                LabelAddOn = "";
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The label and border are painted first, so the traces are drawn on top of them.
            base.OnPaint(e);
            traceCreator.PaintToGraphics(e.Graphics);
        }
    }
}
