using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.DataTypes.Sorter
{
    /// <summary>
    /// A region of interest of the sorter: the sensors whose signals form one source.
    /// </summary>
    public class SpatialRoi
    {
        protected string name = "SpatialRoi";

        /// <summary>
        /// IDs of the sensors of the region.
        /// </summary>
        public List<int> Sensors { get; private set; }

        public SpatialRoi()
        {
            Sensors = new List<int>();
        }

        /// <summary>
        /// Reads the element the reader stands on, up to its end element.
        /// </summary>
        public virtual void Read(XmlReader reader)
        {
            if (name != reader.Name) throw new FieldAccessException("Cannot read " + name);
            Sensors.Clear();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && "Sensors" == reader.Name)
                {
                    Sensors.AddRange(reader.ReadString().Split(',').Select(int.Parse));
                }
            }
        }

        public virtual void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteElementString("Sensors", string.Join(",", Sensors));
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// A region of interest merged from several regions.
    /// </summary>
    public class MergedSpatialRoi : SpatialRoi
    {
        public MergedSpatialRoi()
        {
            name = "MergedSpatialRoi";
        }
    }
}
