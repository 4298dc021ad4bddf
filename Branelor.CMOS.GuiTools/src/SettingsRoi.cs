/*
 * Describes one region of interest on the sensor: its number, kind, pixel rectangle and drawing
 * style. While Notify is true, RoiID, Enable, SensorRegion, Color, Visible and ShowCrossHairLines
 * raise EvtSettings on each change; the pen, dash, fill and sensor-limit properties raise nothing.
 * Copy(SettingsRoi) and Read turn Notify off for a bulk update and finish with one EvtReset.
 * Persistence is XML only, through Write and Read, and the binary, HDF5 and base Copy overrides
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.GuiTools
{
    public class SettingsRoi : SettingsBase
    {
        /// <summary>
        /// Type is the XML element name that Write emits and Read insists on, and Read rebuilds ID
        /// from Type and TypeID.
        /// </summary>
        public static string Type = "SettingsRoi";
        public static Guid TypeID = new Guid("B7868999-1799-4F9A-8940-9A9CFD00C332");
        /// <summary>
        /// Argument of both EvtSettings and EvtReset. It carries the instance, so handlers read
        /// current values from it.
        /// </summary>
        public class ResetEventArgs : EventArgs
        {
            public SettingsRoi Settings { get; private set; }
            public ResetEventArgs(SettingsRoi settings)
            {
                this.Settings = settings;
            }
        }
        public enum enRoiType
        {
            TraceRoi,
            SensorSelectionRoi
        }

        /// <summary>
        /// EvtSettings follows a single property change; EvtReset follows Copy or Read, after many
        /// fields may have changed at once.
        /// </summary>
        public event Action<ResetEventArgs> EvtReset;
        public event Action<ResetEventArgs> EvtSettings;
        /// <summary>
        /// The constructors overwrite these initial values, and they replace the empty Roi with
        /// Roi(10, 10, 4, 4).
        /// </summary>
        private int id = -1;
        private bool enable = true;
        private Roi sensorRegion = new Roi();
        private Color color = Color.Black;
        private bool visible = true;
        private bool showCrossHairLines = true;
        /// <summary>
        /// Builds a TraceRoi. Notify is off while the defaults go through the setters, so
        /// construction raises no EvtSettings. The Identifier's instance name stays empty until
        /// Read replaces the whole ID.
        /// </summary>
        public SettingsRoi()
        {
            base.Version = 1;
            ID = new Identifier(Type, TypeID, "", Guid.NewGuid());
            RoiType = enRoiType.TraceRoi;
            base.Notify = false;
            RoiID = -1;
            Enable = true;
            Visible = true;
            ShowCrossHairLines = true;
            MaxSensorsPerRoi = 200;
            SensorRegion = new Roi(10, 10, 4, 4);
            Color = System.Drawing.Color.Black;
            RectFillColor = System.Drawing.Color.Transparent;
            RectFillColorAlpha = 0;
            PenWidth = 2;
            DashStyle = DashStyle.Solid;
            base.Notify = true;
        }

        /// <summary>
        /// Same defaults as the parameterless constructor, with the kind chosen by the caller.
        /// RoiType has a private setter, so this constructor, Copy and Read are the only places it
        /// is set.
        /// </summary>
        public SettingsRoi(enRoiType type)
        {
            base.Version = 1;
            ID = new Identifier(Type, TypeID, "", Guid.NewGuid());
            RoiType = type;
            base.Notify = false;
            RoiID = -1;
            Enable = true;
            Visible = true;
            ShowCrossHairLines = true;
            MaxSensorsPerRoi = 200;
            SensorRegion = new Roi(10, 10, 4, 4);
            Color = System.Drawing.Color.Black;
            RectFillColor = System.Drawing.Color.Transparent;
            RectFillColorAlpha = 0;
            PenWidth = 2;
            DashStyle = DashStyle.Solid;
            base.Notify = true;
        }

        /// <summary>
        /// Starts at -1. Read turns it into ID.Instance, e.g. ID 3 becomes the instance name "3".
        /// </summary>
        public int RoiID
        {
            get { return this.id; }
            set
            {
                this.id = value;
                if (Notify)
                    EvtSettings?.Invoke(new ResetEventArgs(this));
            }
        }
        public enRoiType RoiType { get; private set; }
        public bool Enable
        {
            get { return this.enable; }
            set
            {
                this.enable = value;
                if (Notify)
                    EvtSettings?.Invoke(new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// Only assigning a new Roi raises EvtSettings. Changing Top, Left, Width or Height on the
        /// returned object bypasses this setter, which is how Copy and Read update the region.
        /// </summary>
        public Roi SensorRegion
        {
            get { return sensorRegion; }
            set
            {
                sensorRegion = value;
                if (Notify)
                    EvtSettings?.Invoke(new ResetEventArgs(this));
            }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                if (Notify)
                    EvtSettings?.Invoke(new ResetEventArgs(this));
            }
        }

        public bool Visible
        {
            get { return this.visible; }
            set
            {
                this.visible = value;
                if (Notify)
                    EvtSettings?.Invoke(new ResetEventArgs(this));
            }
        }

        public bool ShowCrossHairLines
        {
            get { return this.showCrossHairLines; }
            set
            {
                this.showCrossHairLines = value;
                if (Notify)
                    EvtSettings?.Invoke(new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// PenWidth through MaxSensorsPerRoi are plain auto-properties and raise no event when set;
        /// Copy and Read still cover them with their closing EvtReset.
        /// </summary>
        public int PenWidth { get; set; }
        public DashStyle DashStyle { get; set; }

        public Color RectFillColor { get; set; }
        public int RectFillColorAlpha { get; set; }
        public int MaxSensorsPerRoi { get; set; }
        /// <summary>
        /// Copies bounds into the existing SensorRegion object field by field rather than sharing
        /// the source's Roi. Anyone holding this object's Roi sees the new bounds, and later edits
        /// to the source do not carry over. ID is not copied, so the target keeps its identity.
        /// Notify is off throughout, so no EvtSettings fires and one EvtReset closes the update.
        /// </summary>
        public void Copy(SettingsRoi source)
        {
            Notify = false;
            this.RoiID = source.RoiID;
            this.RoiType = source.RoiType;
            this.Enable = source.Enable;
            this.SensorRegion.Top = source.SensorRegion.Top;
            this.SensorRegion.Left = source.SensorRegion.Left;
            this.SensorRegion.Width = source.SensorRegion.Width;
            this.SensorRegion.Height = source.SensorRegion.Height;
            this.Color = source.Color;
            this.Visible = source.Visible;
            this.ShowCrossHairLines = source.ShowCrossHairLines;
            this.PenWidth = source.PenWidth;
            this.DashStyle = source.DashStyle;
            this.RectFillColor = source.RectFillColor;
            this.RectFillColorAlpha = source.RectFillColorAlpha;
            this.MaxSensorsPerRoi = source.MaxSensorsPerRoi;
            Notify = true;
            EvtReset?.Invoke(new ResetEventArgs(this));
        }

        /// <summary>
        /// Colors are stored as signed ARGB integers, e.g. opaque black as -16777216, which
        /// Color.FromArgb in Read turns back into the same color, alpha included. Enums and bools
        /// are written by name.
        /// </summary>
        public void Write(XmlWriter writer)
        {

            writer.WriteStartElement(ID.Type);
            writer.WriteAttributeString("Version", Version.ToString());
            writer.WriteElementString("ID", RoiID.ToString());
            writer.WriteElementString("Enable", Enable.ToString());
            writer.WriteElementString("Top", SensorRegion.Top.ToString());
            writer.WriteElementString("Left", SensorRegion.Left.ToString());
            writer.WriteElementString("Width", SensorRegion.Width.ToString());
            writer.WriteElementString("Height", SensorRegion.Height.ToString());
            writer.WriteElementString("Color", Color.ToArgb().ToString());
            writer.WriteElementString("Visible", Visible.ToString());
            writer.WriteElementString("ShowCrossHairLines", ShowCrossHairLines.ToString());
            writer.WriteElementString("PenWidth", PenWidth.ToString());
            writer.WriteElementString("RoiType", RoiType.ToString());
            writer.WriteElementString("MaxSensorsPerRoi", MaxSensorsPerRoi.ToString());
            writer.WriteElementString("DashStyle", DashStyle.ToString());
            writer.WriteElementString("RectFillColor", RectFillColor.ToArgb().ToString());
            writer.WriteElementString("RectFillColorAlpha", RectFillColorAlpha.ToString());
            writer.WriteEndElement();
        }
        public void Read(XmlReader reader)
        {
            // Setters stay silent while parsing; the EvtReset at the end replaces the per-property
            // events.
            Notify = false;
            // IsStartElement only moves to the content here; its result is ignored, and the name
            // check decides.
            reader.Read();
            reader.IsStartElement();
            if (ID.Type == reader.Name)
            {
                string attrVersion = reader.GetAttribute("Version");
                if (attrVersion != null)
                    int.Parse(attrVersion);
            }
            else
            {
                throw new FieldAccessException("Cannot read " + ID.Type);
            }
            // Children are matched by name, in any order, until this element's closing tag.
            // Unknown names are read past, and empty elements are skipped so their field keeps its
            // value.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == ID.Type)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.IsEmptyElement)
                        continue;

                    if ("ID" == reader.Name)
                    {
                        this.RoiID = int.Parse(reader.ReadString());
                    }
                    else if ("Enable" == reader.Name)
                    {
                        this.Enable = bool.Parse(reader.ReadString());
                    }
                    else if ("Top" == reader.Name)
                    {
                        // Bounds are written into the current Roi in place, so a file with only
                        // some of Top, Left, Width and Height changes only those.
                        this.SensorRegion.Top = int.Parse(reader.ReadString());
                    }
                    else if ("Left" == reader.Name)
                    {
                        this.SensorRegion.Left = int.Parse(reader.ReadString());
                    }
                    else if ("Width" == reader.Name)
                    {
                        this.SensorRegion.Width = int.Parse(reader.ReadString());
                    }
                    else if ("Height" == reader.Name)
                    {
                        this.SensorRegion.Height = int.Parse(reader.ReadString());
                    }
                    else if ("Color" == reader.Name)
                    {
                        // Color.FromArgb(int) restores all four channels from the integer that
                        // Write stored.
                        this.Color = Color.FromArgb(int.Parse(reader.ReadString()));
                    }
                    else if ("Visible" == reader.Name)
                    {
                        this.Visible = bool.Parse(reader.ReadString());
                    }
                    else if ("ShowCrossHairLines" == reader.Name)
                    {
                        this.ShowCrossHairLines = bool.Parse(reader.ReadString());
                    }
                    else if ("PenWidth" == reader.Name)
                    {
                        this.PenWidth = int.Parse(reader.ReadString());
                    }
                    else if ("RoiType" == reader.Name)
                    {
                        // The kind stored in the file replaces the one given to the constructor.
                        this.RoiType = (enRoiType)Enum.Parse(typeof(enRoiType), reader.ReadString());
                    }
                    else if ("MaxSensorsPerRoi" == reader.Name)
                    {
                        this.MaxSensorsPerRoi = int.Parse(reader.ReadString());
                    }
                    else if ("DashStyle" == reader.Name)
                    {
                        // DashStyle and RoiType are parsed case-sensitively by member name and
                        // throw ArgumentException for unknown names.
                        this.DashStyle = (DashStyle)Enum.Parse(typeof(DashStyle), reader.ReadString());
                    }
                    else if ("RectFillColor" == reader.Name)
                    {
                        this.RectFillColor = Color.FromArgb(int.Parse(reader.ReadString()));
                    }
                    else if ("RectFillColorAlpha" == reader.Name)
                    {
                        this.RectFillColorAlpha = int.Parse(reader.ReadString());
                    }
                }
            }
            Notify = true;
            // Replaces the identifier with one whose instance name is the parsed RoiID and whose
            // InstanceID is fresh, so every Read gives the object a new instance identity.
            ID = new Identifier()
            {
                Instance = this.RoiID.ToString(),
                InstanceID = Guid.NewGuid(),
                Type = Type,
                TypeID = TypeID
            };
            // A single EvtReset covers all fields read.
            EvtReset?.Invoke(new ResetEventArgs(this));
        }
        /// <summary>
        /// not in use
        /// </summary>
        public override byte[] ToArray()
        {
            // Binary persistence is not available for this type; Write and Read store it instead.
            throw new NotSupportedException();
        }
        /// <summary>
        ///  not in use
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="version"></param>
        public override void ToObject(byte[] buffer, int version)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        ///  not in use
        /// </summary>
        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        ///  not in use
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            // Overload resolution picks Copy(SettingsRoi) only when the argument's static type is
            // SettingsRoi. A call with a SettingsBase-typed argument lands here and throws, even
            // if the object is a SettingsRoi.
            throw new NotSupportedException();
        }
    }
}
