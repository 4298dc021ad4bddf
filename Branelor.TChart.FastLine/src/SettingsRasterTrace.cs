/*
 * Holds the raster-trace display settings on top of the base SettingsFastLine settings, which
 * RasterTrace reads for row spacing, tick height, stacking order, axis range, trimming and label
 * selection. Copy takes these values from another settings object of this class, and Write and
 * Read store them as an XML element that follows the base element. Write and Read must stay in
 * step: doubles use the invariant culture, colors are ARGB integers and enums are stored by member
 * name.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Drawing;

namespace Branelor.TChart.FastLine
{
    public class SettingsRasterTrace : SettingsFastLine
    {
        /// <summary>
        /// Element name written by Write and checked by Read, so changing it makes older saved
        /// files unreadable.
        /// </summary>
        const string name = "SettingsRasterTrace";
        /// <summary>
        /// Written as the Version attribute of the element.
        /// </summary>
        const int writeVersion = 1;

        /// <summary>
        /// RasterTrace places row i at y = (i + 0.5) * TraceDistance, so this value spaces the rows
        /// and also sets LineHeight.
        /// </summary>
        private double traceDistance = 1;
        public double TraceDistance
        {
            get
            {
                return traceDistance;
            }
            set
            {
                // Not validated. LineHeight is recomputed on each get, so it follows any new value
                // at once.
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
        /// <summary>
        /// With BottomToTop, RasterTrace appends a new trace at the highest row. With TopToBottom,
        /// it inserts the trace at row 0 and shifts every existing row up by TraceDistance.
        /// </summary>
        public enStackDirection StackDirection { get; set; }

        public enum enYAxisAdjustMode
        {
            Automatic,
            Manual
        }
        /// <summary>
        /// Only Automatic lets RasterTrace recompute the left axis range when traces are added or
        /// removed and when the chart is resized. Manual leaves the range as it is.
        /// </summary>
        public enYAxisAdjustMode YAxisAdjustMode { get; set; }

        /// <summary>
        /// Not set in the constructor, so it starts as false and RasterTrace hides the trace
        /// labels.
        /// </summary>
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
            // Each tick takes three points, so 10000 ticks allow up to 30000 points per trace
            // before the oldest points are trimmed.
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

        /// <summary>
        /// The raster fields are copied first, so that the base's EvtReset finds them.
        /// </summary>
        public override void Copy(SettingsFastLine source)
        {
            // A plain SettingsFastLine source gives null here, so only the base values are copied
            // and the raster values keep their current state.
            SettingsRasterTrace raster = source as SettingsRasterTrace;
            if (raster != null)
            {
                TraceDistance = raster.TraceDistance;
                StackDirection = raster.StackDirection;
                YAxisAdjustMode = raster.YAxisAdjustMode;
                ShowTraceLabels = raster.ShowTraceLabels;
                MaximumLinesPerTrace = raster.MaximumLinesPerTrace;
                SelectOnLabelClick = raster.SelectOnLabelClick;
                SelectedTraceLabelColor = raster.SelectedTraceLabelColor;
                SelectedTraceBackColor = raster.SelectedTraceBackColor;
                SelectedTraceColorBandRatio = raster.SelectedTraceColorBandRatio;
            }
            base.Copy(source);
        }

        /// <summary>
        /// Writes the base element, then this class's own element after it.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            base.Write(writer);

            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            // The invariant culture always writes a point as the decimal separator, which matches
            // the parse in Read.
            writer.WriteElementString("TraceDistance", TraceDistance.ToString(CultureInfo.InvariantCulture));
            // Enums are written by member name and read back with Enum.Parse, so renaming a member
            // breaks files that were already saved.
            writer.WriteElementString("StackDirection", StackDirection.ToString());
            writer.WriteElementString("YAxisAdjustMode", YAxisAdjustMode.ToString());
            writer.WriteElementString("ShowTraceLabels", ShowTraceLabels.ToString());
            writer.WriteElementString("MaximumLinesPerTrace", MaximumLinesPerTrace.ToString());
            writer.WriteElementString("SelectOnLabelClick", SelectOnLabelClick.ToString());
            // The color is stored as a signed ARGB integer. Color.FromArgb restores an equal
            // value, but a named color comes back unnamed.
            writer.WriteElementString("SelectedTraceLabelColor", SelectedTraceLabelColor.ToArgb().ToString());
            writer.WriteElementString("SelectedTraceBackColor", SelectedTraceBackColor.ToArgb().ToString());
            writer.WriteElementString("SelectedTraceColorBandRatio", SelectedTraceColorBandRatio.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the base element, then this class's own element, which must follow it.
        /// </summary>
        public override void Read(XmlReader reader)
        {
            base.Read(reader);

            // Moves past the base content. IsStartElement skips whitespace to the next content
            // node, and the name check below decides whether that node is this element.
            reader.Read(); reader.IsStartElement();
            if (name != reader.Name)
                throw new FieldAccessException("Cannot read " + name);

            // An element that is missing, empty or unknown leaves the matching property unchanged.
            // The loop stops at this element's end tag.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // A malformed value throws from its Parse call and ends the read partway
                    // through, keeping the values already assigned.
                    if ("TraceDistance" == reader.Name)
                        TraceDistance = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    else if ("StackDirection" == reader.Name)
                        StackDirection = (enStackDirection)Enum.Parse(typeof(enStackDirection), reader.ReadString());
                    else if ("YAxisAdjustMode" == reader.Name)
                        YAxisAdjustMode = (enYAxisAdjustMode)Enum.Parse(typeof(enYAxisAdjustMode), reader.ReadString());
                    else if ("ShowTraceLabels" == reader.Name)
                        ShowTraceLabels = bool.Parse(reader.ReadString());
                    else if ("MaximumLinesPerTrace" == reader.Name)
                        MaximumLinesPerTrace = Int32.Parse(reader.ReadString());
                    else if ("SelectOnLabelClick" == reader.Name)
                        SelectOnLabelClick = bool.Parse(reader.ReadString());
                    else if ("SelectedTraceLabelColor" == reader.Name)
                        SelectedTraceLabelColor = Color.FromArgb(Int32.Parse(reader.ReadString()));
                    else if ("SelectedTraceBackColor" == reader.Name)
                        SelectedTraceBackColor = Color.FromArgb(Int32.Parse(reader.ReadString()));
                    else if ("SelectedTraceColorBandRatio" == reader.Name)
                        SelectedTraceColorBandRatio = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
