/*
 * Stores one chart trace's ID, label, conversion factor, color and line width, copies them from
 * another instance, and saves and loads them as one SettingsTrace XML element. SettingsFastLine
 * writes one such element per trace and, when reading, calls Read once per trace so that each call
 * consumes exactly one element.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Xml; 

namespace Branelor.TChart.FastLine
{
  public class SettingsTrace
  {
    /// <summary>
    /// Also the name of the wrapper that SettingsFastLine writes around all traces. Read stops at
    /// the first matching end tag, which is this trace's own, because the wrapper's end tag comes
    /// after every trace.
    /// </summary>
    static private string name = "SettingsTrace";

    private const int writeVersion = 1;

    #region Constructors
    public SettingsTrace()
    {
      // Stays -1 if the XML has no ID element, and SettingsFastLine.Read then stores the trace
      // under key -1.
      ID = -1;

      ConversionFactor = 1;

      Color = Color.Black; 

      Label = "";
      Width = 1;

    }
    #endregion

    #region Public properties
    public int ID { get; set; }

    public bool Notify { get; set; }

    public int Version { get; set; }

    #region ConversionFactor
    /// <summary>
    /// Conservsion factor depending on selected SignalUnit refering to SignalSensor.
    /// </summary>
    public long ConversionFactor { get; set; }
    #endregion
    #region Color
    /// <summary>
    /// Color of trace
    /// </summary>
    public Color Color { get; set; }
    #endregion
    #region Label
    public string Label { get; set; }
    #endregion
    #region Width
    public int Width { get; set; }
    #endregion
    #endregion

    #region Public methods
    #region Copy(SettingsTrace source)
    /// <summary>
    /// Copies the five data properties; Notify and Version keep their current values.
    /// </summary>
    public virtual void Copy(SettingsTrace source)
    {
      ID = source.ID;
      ConversionFactor = source.ConversionFactor;
      Color = source.Color;
      Label = source.Label;
      Width = source.Width;
    }
    #endregion

    #region Write(XmlWriter writer)
    /// <summary>
    /// Writes all infos to Xml
    /// </summary>
    public virtual void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);

      writer.WriteAttributeString("Version", writeVersion.ToString());

      #region ID
      writer.WriteElementString("ID", ID.ToString());
      #endregion

      #region Label
      writer.WriteElementString("Label", Label);
      #endregion

      #region ConversionFactor
      writer.WriteElementString("ConversionFactor", ConversionFactor.ToString());
      #endregion

      #region Color
      // Stored as a signed ARGB integer that Color.FromArgb in Read turns back into a color; a
      // named color returns as an unnamed one with the same ARGB value.
      writer.WriteElementString("Color", Color.ToArgb().ToString());
      #endregion
      #region Width
      writer.WriteElementString("Width", Width.ToString());
      #endregion

      writer.WriteEndElement();
    }
    #endregion

    #region Read(XmlReader reader)
    /// <summary>
    /// Reads all info from Xml
    /// </summary>
    public virtual void Read(XmlReader reader)
    {
      // Switched off here and back on at the end, but nothing in this class reads it.
      Notify = false;

      // Expects the reader to sit just before the trace element: Read advances one node and
      // IsStartElement skips whitespace to reach it. Any other element name throws
      // FieldAccessException.
      reader.Read(); reader.IsStartElement();
      if (name == reader.Name)
      {
        string attr = reader.GetAttribute("Version");
        if (attr == null)
        {
          Version = 1;
        }
        else
        {
          Version = Int32.Parse(attr);
        }
      }
      else
        throw new FieldAccessException("Cannot read " + name);


      while (reader.Read())
      {
        // Empty child elements are skipped and leave their property unchanged.
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
          break;
        else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
        {
          if ("ID" == reader.Name)
          {
            ID = Int32.Parse(reader.ReadString());
          }
          #region Label
          else if ("Label" == reader.Name)
          {
            Label = reader.ReadString();
          }
          #endregion

          #region ConversionFactor
          else if ("ConversionFactor" == reader.Name)
          {
            ConversionFactor = Int64.Parse(reader.ReadString());
          }
          #endregion

          #region Color
          else if ("Color" == reader.Name)
          {
            Color = Color.FromArgb(Int32.Parse(reader.ReadString()));
          }
          #endregion
          #region Width
          else if ("Width" == reader.Name)
          {
            Width = Int32.Parse(reader.ReadString());
          }
          #endregion
        }
      }

      Notify = true;
    }
    #endregion
    #endregion
  }
}
