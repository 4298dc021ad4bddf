/*
 * Keeps the regions of interest in a dictionary of SettingsRoi keyed by ROI ID, plus a
 * DefaultRoiCursor template (ID -1) whose values seed new ROIs. AddRoi, SetRois, Copy and Read
 * build ROIs, subscribe to each one's EvtSettings and store it. RemoveRoi and RemoveRois
 * unsubscribe an ROI before dropping it, so only stored ROIs forward their changes through
 * EvtRoiChanged. The inherited Notify flag gates EvtRoiAdded, EvtSetRois and EvtRoiChanged, while
 * the removal and reset events are raised regardless of it. Write and Read store the collection as
 * a SettingsRois XML element holding a Rois element with a Count attribute.
 */
using System;
using System.Collections.Generic;
using Branelor.InstrumentBase;
using System.Xml;
using Branelor.CMOS.Base;
using System.Drawing.Drawing2D;
using System.Drawing;
using static Branelor.CMOS.GuiTools.SettingsRoi;

namespace Branelor.CMOS.GuiTools
{
    public class SettingsRois:Settings
    {
        #region - (nested subclasses / delegates) -----------------------------

        /// <summary>
        /// Raised by Copy and Read once the whole collection has been replaced.
        /// </summary>
        public class ResetEventArgs : EventArgs
        {
            public SettingsRois Settings { get; private set; }
            public ResetEventArgs(SettingsRois settings)
            {
                Settings = settings;
            }
        }

        /// <summary>
        /// Raised by SetRois after it has rebuilt the collection.
        /// </summary>
        public class SetRoisEventArgs : EventArgs
        {
            public Dictionary<int,SettingsRoi> Settings { get; private set; }
            public SetRoisEventArgs(Dictionary<int, SettingsRoi> settings)
            {
                Settings = settings;
            }
        }

        /// <summary>
        /// Raised by RemoveRois with the dropped IDs. Notify is the caller's argument passed
        /// through unchanged, not the collection's own Notify flag.
        /// </summary>
        public class RemoveRoisEventArgs : EventArgs
        {
            public bool Notify { get; private set; }
            public List<int> IDs { get; private set; }
            public RemoveRoisEventArgs(List<int> ids, bool notify)
            {
                IDs = ids;
                Notify = notify;
            }
        }

        #endregion
        #region - (constructor) ----------------------------------------------

        /// <summary>
        /// Notify is held false while the template is filled in, first on DefaultRoiCursor and then
        /// on this object, so none of these assignments raises an event. Both flags are switched on
        /// only at the end.
        /// </summary>
        public SettingsRois()
        {
            Version = 1;
            Notify = false;
            rois = new Dictionary<int, SettingsRoi>();
            DefaultRoiCursor = new SettingsRoi();
            DefaultRoiCursor.Notify = false;
            // ID -1 keeps the template apart from stored ROIs, whose IDs are picked from 1 upward.
            DefaultRoiCursor.RoiID = -1;
            DefaultRoiCursor.Enable= true;
            DefaultRoiCursor.Visible = true;
            DefaultRoiCursor.ShowCrossHairLines = true;
            DefaultRoiCursor.MaxSensorsPerRoi = 200;
            // The four arguments are in the order Left, Top, Width, Height, which is how
            // SetTraceDefaultRoi reads them back.
            DefaultRoiCursor.SensorRegion = new Roi(10, 10, 4, 4);
            DefaultRoiCursor.Color = Color.Black;
            DefaultRoiCursor.RectFillColor = Color.Transparent;
            DefaultRoiCursor.RectFillColorAlpha = 0;
            DefaultRoiCursor.PenWidth = 2;
            DefaultRoiCursor.DashStyle = DashStyle.Solid;
            DefaultRoiCursor.Notify = true;
            Notify = true;
        }

        #endregion

        #region - (events) ---------------------------------------------------

        public event Action<ResetEventArgs> EvtReset;
        public event Action<SettingsRoi.ResetEventArgs> EvtRoiAdded;
        public event Action<SettingsRoi.ResetEventArgs> EvtRoiChanged;
        public event Action<SettingsRoi.ResetEventArgs> EvtRoiRemoved;
        public event Action<SetRoisEventArgs> EvtSetRois;
        public event Action<RemoveRoisEventArgs> EvtRemoveRois;

        #endregion

        #region - (properties) -----------------------------------------------

        /// <summary>
        /// ROI rect view settings, RoiID = -1
        /// </summary>
        public SettingsRoi DefaultRoiCursor { get; private set; }

        #endregion

        #region - (inherited methods) ----------------------------------------

        /// <summary>
        /// Replaces this collection with copies of source's ROIs under the same keys. Existing ROIs
        /// are removed one by one first, which raises EvtRoiRemoved for each before Notify is
        /// turned off. The copies are then added silently, and a single EvtReset reports the new
        /// state. Notify ends up true whatever its value was on entry.
        /// </summary>
        public void Copy(SettingsRois source)
        {
            // Clear Settings
            foreach (int id in new List<int>(rois.Keys))
                RemoveRoi(id);
            rois.Clear();

            Notify = false;
            // copy from source
            foreach (int id in source.rois.Keys)
            {
                SettingsRoi roi = new SettingsRoi();
                roi.Copy(source.rois[id]);
                // Subscribing keeps change forwarding working for the copies. Each copy is keyed
                // by source's dictionary key, not by its own RoiID.
                roi.EvtSettings += OnRoiEvtSettings;
                rois.Add(id, roi);
            }
            Notify = true;
            if (EvtReset != null)
                EvtReset(new SettingsRois.ResetEventArgs(this));
        }

        /// <summary>
        /// Templates use exactly the same XML layout as Write and Read.
        /// </summary>
        public void WriteTemplate(XmlWriter writer)
        {
            Write(writer);
        }

        public void ReadTemplate(XmlReader reader)
        {
            Read(reader);
        }

        /// <summary>
        /// Writes one child per ROI inside Rois. With no ROIs the Rois element is written empty and
        /// self-closing, and Read then skips it because it only handles non-empty elements.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", Version.ToString());

            writer.WriteStartElement("Rois");
            writer.WriteAttributeString("Count", rois.Count.ToString());
            foreach (SettingsRoi roi in rois.Values)
                roi.Write(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Read advances one node, and IsStartElement calls MoveToContent to skip any whitespace or
        /// declaration in front of the root. A root with a different name throws
        /// FieldAccessException. Nodes are then scanned until the matching end element. ROIs are
        /// keyed by the RoiID each one reads, so two ROIs with the same ID make Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        public void Read(XmlReader reader)
        {
            // Clear Settings
            foreach (int id in new List<int>(rois.Keys))
                RemoveRoi(id);
            rois.Clear();

            Notify = false;

            // Move to start node
            reader.Read();
            reader.IsStartElement();

            // Check Node Name
            if (name != reader.Name)
                throw new FieldAccessException(string.Format("Cannot read {0}", name));

            // Get Version
            string attrVersion = reader.GetAttribute("Version");
            if (attrVersion != null)
                int.Parse(attrVersion);

            while (reader.Read())
            {
                // Search for end node
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("Rois" == reader.Name)
                    {
                        // Count is required: if the attribute is missing, int.Parse throws. Its
                        // value decides how many SettingsRoi.Read calls are made on the same
                        // reader.
                        int count = int.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < count; i++)
                        {
                            SettingsRoi roi = new SettingsRoi();
                            roi.Read(reader);
                            roi.EvtSettings += OnRoiEvtSettings;
                            rois.Add(roi.RoiID, roi);
                        }
                    }

                }
            }
            // As in Copy, Notify is set true regardless of its earlier value, and one EvtReset
            // announces the reloaded collection.
            Notify = true;
            if (EvtReset != null)
                EvtReset(new SettingsRois.ResetEventArgs(this));
        }

        #endregion

        #region - (public methods) -------------------------------------------

        /// <summary>
        /// Adds a trace ROI at the template's position and size. A new Roi is built from the four
        /// values, so the added ROI does not share the template's SensorRegion object.
        /// </summary>
        public void SetTraceDefaultRoi()
        {
            AddRoi(enRoiType.TraceRoi, new Roi(DefaultRoiCursor.SensorRegion.Left, DefaultRoiCursor.SensorRegion.Top, DefaultRoiCursor.SensorRegion.Width, DefaultRoiCursor.SensorRegion.Height));
        }

        /// <summary>
        /// Picks the smallest free ID from 1 upward; with keys {1, 2, 4}, for example, the new ID
        /// is 3. The search stops at 1000, so when IDs 1 to 999 are all taken the ID is 1000, and
        /// if that is also taken Dictionary.Add throws. Enable and Visible always come from
        /// DefaultRoiCursor. The drawing style comes from the template for TraceRoi, is a fixed
        /// blue dashed outline with a light-blue fill of alpha 80 for SensorSelectionRoi, and stays
        /// at SettingsRoi's own values for any other type.
        /// </summary>
        public void AddRoi(enRoiType type, Roi region)
        {
            int id = 1;
            while(id < 1000)
            {
                bool found = false;
                foreach (int searchId in rois.Keys)
                {
                    if (id == searchId)
                        found = true;
                }
                if (!found)
                    break;
                id++;
            }

            SettingsRoi newRoi = new SettingsRoi(type);
            // Notify is off while the new ROI is configured, so its setters raise no EvtSettings
            // before it is subscribed and stored.
            newRoi.Notify = false;
            newRoi.RoiID = id;
            newRoi.Enable = DefaultRoiCursor.Enable;
            newRoi.Visible = DefaultRoiCursor.Visible;
            newRoi.SensorRegion = region;
            if (type == enRoiType.TraceRoi)
            {
                newRoi.MaxSensorsPerRoi = DefaultRoiCursor.MaxSensorsPerRoi;
                newRoi.ShowCrossHairLines = DefaultRoiCursor.ShowCrossHairLines;
                newRoi.Color = DefaultRoiCursor.Color;
                newRoi.RectFillColor = DefaultRoiCursor.RectFillColor;
                newRoi.RectFillColorAlpha = DefaultRoiCursor.RectFillColorAlpha;
                newRoi.PenWidth = DefaultRoiCursor.PenWidth;
                newRoi.DashStyle = DefaultRoiCursor.DashStyle;
            }
            else if (type == enRoiType.SensorSelectionRoi)
            {
                // int.MaxValue places no practical limit on how many sensors a selection ROI may
                // hold.
                newRoi.MaxSensorsPerRoi = int.MaxValue;
                newRoi.ShowCrossHairLines = false;
                newRoi.Color = Color.Blue;
                newRoi.RectFillColor = Color.LightBlue;
                newRoi.RectFillColorAlpha = 80;
                newRoi.PenWidth = 2;
                newRoi.DashStyle = DashStyle.Dash;
            }
            newRoi.EvtSettings += OnRoiEvtSettings;
            newRoi.Notify = true;
            rois.Add(newRoi.RoiID, newRoi);

            // EvtRoiAdded is raised after the ROI is stored, so handlers can already reach it
            // through GetRoi.
            if (Notify)
            {
                if (EvtRoiAdded != null)
                    EvtRoiAdded(new SettingsRoi.ResetEventArgs(newRoi));
            }
        }

        /// <summary>
        /// Unknown IDs are ignored. The ROI is unsubscribed before it is removed, and EvtRoiRemoved
        /// is raised whatever Notify is.
        /// </summary>
        public void RemoveRoi(int id)
        {
            if (rois.ContainsKey(id))
            {
                SettingsRoi roi = rois[id];
                rois[id].EvtSettings -= OnRoiEvtSettings;
                rois.Remove(id);
                if (EvtRoiRemoved != null)
                    EvtRoiRemoved(new SettingsRoi.ResetEventArgs(roi));
            }
        }

        /// <summary>
        /// Removes all ROIs with a single EvtRemoveRois instead of one EvtRoiRemoved per ROI.
        /// Nothing is raised when the collection is already empty. The notify argument is only
        /// handed to handlers inside the event args.
        /// </summary>
        public void RemoveRois(bool notify = true)
        {
            // Iterating a copy of the keys lets the loop remove entries from rois safely.
            List<int> ids = GetRoiIDs();
            if(ids.Count > 0)
            {
                foreach (int id in ids)
                {
                    rois[id].EvtSettings -= OnRoiEvtSettings;
                    rois.Remove(id);
                }
                if (EvtRemoveRois != null)
                    EvtRemoveRois(new RemoveRoisEventArgs(ids, notify));
            }
        }

        /// <summary>
        /// Replaces all ROIs with one per item, in item order, using the same ID search and styling
        /// as AddRoi. The old ROIs are dropped through RemoveRois(true), and no EvtRoiAdded is
        /// raised for the new ones. Instead a single EvtSetRois, gated by Notify, carries the live
        /// rois dictionary rather than a copy.
        /// </summary>
        public void SetRois(IEnumerable<Tuple<enRoiType, Roi>> items)
        {
            RemoveRois(true);

            // add new with no eventing
            foreach(var item in items)
            {
                var type = item.Item1;
                var region = item.Item2;

                int id = 1;
                // RemoveRois has emptied the dictionary, so IDs restart at 1 and the items receive
                // 1, 2, 3 and so on in order.
                while (id < 1000)
                {
                    bool found = false;
                    foreach (int searchId in rois.Keys)
                    {
                        if (id == searchId)
                            found = true;
                    }
                    if (!found)
                        break;
                    id++;
                }

                SettingsRoi newRoi = new SettingsRoi(type);
                newRoi.Notify = false;
                newRoi.RoiID = id;
                newRoi.Enable = DefaultRoiCursor.Enable;
                newRoi.Visible = DefaultRoiCursor.Visible;
                newRoi.SensorRegion = region;
                if (type == enRoiType.TraceRoi)
                {
                    newRoi.MaxSensorsPerRoi = DefaultRoiCursor.MaxSensorsPerRoi;
                    newRoi.ShowCrossHairLines = DefaultRoiCursor.ShowCrossHairLines;
                    newRoi.Color = DefaultRoiCursor.Color;
                    newRoi.RectFillColor = DefaultRoiCursor.RectFillColor;
                    newRoi.RectFillColorAlpha = DefaultRoiCursor.RectFillColorAlpha;
                    newRoi.PenWidth = DefaultRoiCursor.PenWidth;
                    newRoi.DashStyle = DefaultRoiCursor.DashStyle;
                }
                else if (type == enRoiType.SensorSelectionRoi)
                {
                    newRoi.MaxSensorsPerRoi = int.MaxValue;
                    newRoi.ShowCrossHairLines = false;
                    newRoi.Color = Color.Blue;
                    newRoi.RectFillColor = Color.LightBlue;
                    newRoi.RectFillColorAlpha = 80;
                    newRoi.PenWidth = 2;
                    newRoi.DashStyle = DashStyle.Dash;
                }

                newRoi.EvtSettings += OnRoiEvtSettings;
                newRoi.Notify = true;
                rois.Add(newRoi.RoiID, newRoi);
            }

            if(Notify)
            {
                if (EvtSetRois != null)
                    EvtSetRois(new SetRoisEventArgs(rois));
            }
        }

        /// <summary>
        /// Returns null instead of throwing for an unknown ID.
        /// </summary>
        public SettingsRoi GetRoi(int id)
        {
            if (rois.ContainsKey(id))
                return rois[id];
            return null;
        }

        /// <summary>
        /// Returns a copy of the keys, so callers may add or remove ROIs while iterating it.
        /// </summary>
        public List<int> GetRoiIDs()
        {
            return new List<int>(rois.Keys);
        }
        #endregion

        #region - (private methods) ------------------------------------------

        /// <summary>
        /// Forwards any change reported by a stored ROI as EvtRoiChanged, but only while Notify is
        /// true.
        /// </summary>
        private void OnRoiEvtSettings(SettingsRoi.ResetEventArgs e)
        {
            if (Notify)
            {
                if(EvtRoiChanged!=null)
                    EvtRoiChanged(new SettingsRoi.ResetEventArgs(e.Settings));
            }
        }

        #endregion

        #region - (variables) ------------------------------------------------

        /// <summary>
        /// Element name used by both Write and Read. Read rejects XML whose root element has any
        /// other name.
        /// </summary>
        private const string name = "SettingsRois";

        private Dictionary<int, SettingsRoi> rois;

        #endregion
    }
}
