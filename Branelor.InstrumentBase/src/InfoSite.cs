/*
 * Writes a site's ID, Name, X, Y, GridX and GridY as child elements of one XML element named
 * InfoSite that carries a Version attribute, and reads them back. Read walks the reader until that
 * element's end tag and fills in only the properties whose child elements it recognizes.
 */
using System.Xml;

namespace Branelor.InstrumentBase
{
    public class InfoSite
    {
        private const string name = "InfoSite";
        /// <summary>
        /// Always written into the Version attribute; the version field receives whatever Read
        /// finds there, or 1 when the attribute is missing.
        /// </summary>
        private const int writeVersion = 1;
        int version;

        public int ID { get; set; }
        public string Name { get; set; }
        public int X { get; set; }
        public int Y { get; set; }

        public int GridX { get; set; }
        public int GridY { get; set; }

        public void Write(XmlWriter writer)
        {
            //  VERSION 1
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("X", X.ToString());
            writer.WriteElementString("Y", Y.ToString());
            writer.WriteElementString("GridX", GridX.ToString());
            writer.WriteElementString("GridY", GridY.ToString());

            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Read advances one node, then IsStartElement moves past whitespace to content. The
            // reader must therefore sit just before the InfoSite element, or the name check below
            // throws FieldAccessException.
            reader.Read();
            reader.IsStartElement();

            // Version
            if (name == reader.Name)
            {
                string attribute = reader.GetAttribute("Version");
                if (attribute == null)
                {
                    version = 1;
                }
                else
                {
                    version = int.Parse(attribute);
                }
            }
            else
            {
                throw new System.FieldAccessException("Cannot read " + name);
            }

            // Unknown child elements and empty ones are skipped, so their properties keep their
            // earlier values. Non-numeric text makes int.Parse throw FormatException. The loop
            // also stops if the input ends before the end tag.
            while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (!reader.IsEmptyElement)
                    {
                        if ("ID" == reader.Name)
                        {
                            // ReadString consumes the text and leaves the reader on this child's
                            // end tag, which the Read at the bottom of the loop steps past.
                            ID = int.Parse(reader.ReadString());
                        }
                        else if ("Name" == reader.Name)
                        {
                            Name = reader.ReadString();
                        }
                        else if ("X" == reader.Name)
                        {
                            X = int.Parse(reader.ReadString());
                        }
                        else if ("Y" == reader.Name)
                        {
                            Y = int.Parse(reader.ReadString());
                        }
                        else if ("GridX" == reader.Name)
                        {
                            GridX = int.Parse(reader.ReadString());
                        }
                        else if ("GridY" == reader.Name)
                        {
                            GridY = int.Parse(reader.ReadString());
                        }
                    }
                }
                if (!reader.Read())
                {
                    break;
                }
            }
        }
    }
}
