using System.Xml;
using System.Drawing;

namespace Branelor.TChart.FastLine
{
    public class SettingsRasterTrace : SettingsFastLine
    {
        const string name = "SettingsRasterTrace";
        const int writeVersion = 1;

        private double traceDistance = 1;
        public double TraceDistance
        {
            get
            {
                return traceDistance;
            }
            set
            {
                traceDistance = value;
            }
        }

        /// <summary>
        /// Derived from TraceDistance, so it cannot be set. Example: distance 1 gives 0.5, distance
        /// 3 gives 0.25.
        /// </summary>
        public double LineHeight
        {
            get
            {
                return 1 / (traceDistance + 1);
            }
        }

        public enum enStackDirection
        {
            BottomToTop,
            TopToBottom
        }
        public enStackDirection StackDirection { get; set; }

        public enum enYAxisAdjustMode
        {
            Automatic,
            Manual
        }
        public enYAxisAdjustMode YAxisAdjustMode { get; set; }

        public bool ShowTraceLabels { get; set; }

        /// <summary>
        /// Limit of ticks kept per trace; each tick takes three chart points.
        /// </summary>
        public int MaximumLinesPerTrace { get; set; }

        /// <summary>
        /// Defaults: rows one unit apart, stacking bottom to top, automatic y-axis range, label
        /// selection off.
        /// </summary>
        public SettingsRasterTrace() : base()
        {
            TraceDistance = 1;
            StackDirection = enStackDirection.BottomToTop;
            YAxisAdjustMode = enYAxisAdjustMode.Automatic;
            MaximumLinesPerTrace = 10000;
            SelectOnLabelClick = false;
            SelectedTraceLabelColor = Color.Green;
            SelectedTraceBackColor = Color.LightGreen;
            SelectedTraceColorBandRatio = 0.8;
        }

        public bool SelectOnLabelClick { get; set; }
        public Color SelectedTraceLabelColor { get; set; }
        public Color SelectedTraceBackColor { get; set; }
        /// <summary>
        /// Fraction of TraceDistance covered by the highlight band of a selected trace.
        /// </summary>
        public double SelectedTraceColorBandRatio { get; set; }

        public override void Copy(SettingsFastLine source)
        {
            base.Copy(source);
        }

        public override void Write(XmlWriter writer)
        {
            base.Write(writer);
        }

        public override void Read(XmlReader reader)
        {
            base.Read(reader);
        }
    }
}
