/*
 * Holds the axis and unit configuration of a fast-line chart, together with a dictionary of
 * per-trace settings, and saves and loads it as XML. The unit setters keep XAxisUnitFactor and
 * YAxisUnitFactor equal to ten raised to the gap between the signal exponent and the axis
 * exponent. Changing SignalUnit also rescales the stored Y limits. Property setters raise their
 * own events only while Notify is true. Copy and Read switch Notify off, apply many values, switch
 * it back on and then raise EvtReset once. Write and WriteAxesSettings produce a SettingsFastLine
 * element, and Read consumes it by matching child elements by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.TChart.FastLine
{
  using DataStream; 

  public class SettingsFastLine
  {
    /// <summary>
    /// Root element name written by both writers. Read requires it as the first element it reaches
    /// and stops at the end tag with this name.
    /// </summary>
    static private string name = "SettingsFastLine";

    /// <summary>
    /// Emitted as the Version attribute. Read treats a missing attribute as version 1 and
    /// special-cases only that version.
    /// </summary>
    private const int writeVersion = 2;

    #region Constructors
    /// <summary>
    /// Notify still has its default of false while these assignments run, so none of them raise
    /// events. The setters still run, so after the body YAxisUnitFactor is 10^(-9 - -6) = 0.001 and
    /// XAxisUnitFactor is 10^(-6 - 0) = 0.000001.
    /// </summary>
    public SettingsFastLine()
    {
      EnforceYAxesLabel = "";
      EnforceXAxesLabel = "";

      SettingsTrace = new Dictionary<int, SettingsTrace>();
      // The SignalUnit setter rescales YAxesMin/YAxesMax here. Both are still 0 and the exponent
      // stays -9, so nothing changes; the limits below are the first real values.
      SignalUnit = new Unit(enUnit.enVolt, -9);
      YAxesUnit = new Unit(enUnit.enVolt, -6);
      SignalTimeUnit = new Unit(enUnit.enSecond, -6);
      XAxesUnit = new Unit(enUnit.enSecond, 0);
      XAxesSpan = 5000000;
      YAxesMin = -100000;
      YAxesMax = 100000;
      
      // From here on, every setter that checks Notify raises its event to subscribers.
      Notify = true; 
    }

    #endregion

    #region EvtReset
    public class ResetEventArgs : EventArgs
    {
      public SettingsFastLine Settings { get; private set; }
      public ResetEventArgs(SettingsFastLine settings)
      {
        Settings = settings;
      }
    }

    /// <summary>
    /// Raised at the end of Copy and Read after Notify is restored. Unlike the other events, it
    /// does not check Notify.
    /// </summary>
    public event Action<ResetEventArgs> EvtReset; 
    #endregion
    #region EvtSignalUnit
    public event Action<ResetEventArgs> EvtSignalUnit; 

    #endregion
    #region EvtYAxesUnit
    public event Action<ResetEventArgs> EvtYAxesUnit; 

    #endregion
    #region EvtXAxesUnit
    public event Action<ResetEventArgs> EvtXAxesUnit; 

    #endregion
    #region EvtXAxesSpan
    public event Action<ResetEventArgs> EvtXAxesSpan;
    #endregion

    #region EvtYAxesMinMax
    /// <summary>
    /// Shared by YAxesMin and YAxesMax, so changing both limits raises it twice. Handlers see a
    /// half-updated pair in between.
    /// </summary>
    public event Action<ResetEventArgs> EvtYAxesMinMax;
    #endregion

    #region Public propeties

    public int ID { get; set; } 

    public bool Notify { get; set; }

    public int Version { get; set; }

    public long Tick { get; set; }

    public string EnforceXAxesLabel { get; set; }
    public string EnforceYAxesLabel { get; set; }

    /// <summary>
    /// Read keys each entry by the trace's own ID, while Copy reuses the source dictionary's keys.
    /// </summary>
    public Dictionary<int, SettingsTrace> SettingsTrace { get; set; }

    #region Public Units

    #region SignalUnit
    /// <summary>
    /// SignalUnit stored in ringbubffer.
    /// </summary>
    public Unit SignalUnit
    { 
      get
      {
        return signalUnit; 
      }
      // The factor and the limit rescale both need the old signalUnit exponent, so they must run
      // before the field is replaced.
      set
      {
        // Example: with the Y axis in µV (-6), switching the signal unit to mV (-3) gives a factor
        // of 10^(-3 - -6) = 1000.
        YAxisUnitFactor = Math.Pow(10, value.Exponent - yAxesUnit.Exponent);
        // Keeps the limits at the same physical value in the new unit. Going from nV to µV,
        // -100000 becomes -100. Going from nV to mV, it becomes -0.1, which the long cast
        // truncates to 0. Each assignment goes through the YAxesMin/YAxesMax setter, so with
        // Notify on, EvtYAxesMinMax fires twice before EvtSignalUnit.
        YAxesMin = (long)(YAxesMin * Math.Pow(10, signalUnit.Exponent - value.Exponent));
        YAxesMax = (long)(YAxesMax * Math.Pow(10, signalUnit.Exponent - value.Exponent));
        signalUnit = value; 

        if (Notify && EvtSignalUnit != null)
        {
          EvtSignalUnit(new ResetEventArgs(this));
        }
      } 
    }
    #endregion

    #region SignalTimeUnit
    /// <summary>
    /// SignalTimeUnit stored in ringbuffer.
    /// </summary>
    public Unit SignalTimeUnit
    { 
      get
      {
        return signalTimeUnit; 
      }
      // Recomputes XAxisUnitFactor but raises no event, unlike the other unit setters.
      set
      {
        signalTimeUnit = value;
        // Example: a signal time in µs (-6) with the X axis in s (0) gives 10^-6 = 0.000001.
        XAxisUnitFactor = Math.Pow(10, signalTimeUnit.Exponent - xAxesUnit.Exponent);
      } 
    }
    #endregion

    #region YAxesUnit
    /// <summary>
    /// YAxesUnit  of traces
    /// </summary>
    public Unit YAxesUnit
    { 
      get
      {
        return yAxesUnit; 
      }
      set
      {
        // Only the factor changes here; YAxesMin/YAxesMax are not rescaled when the axis unit
        // changes.
        yAxesUnit = value;
        YAxisUnitFactor = Math.Pow(10, signalUnit.Exponent - yAxesUnit.Exponent);
        if (Notify && EvtYAxesUnit != null)
        {
          EvtYAxesUnit(new ResetEventArgs(this));
        }
      } 
    }
    #endregion

    #region XAxesUnit
    /// <summary>
    /// XAxesUnit  of traces
    /// </summary>
    public Unit XAxesUnit
    { 
      get
      {
        return xAxesUnit; 
      }
      set
      {
        xAxesUnit = value;
        XAxisUnitFactor = Math.Pow(10, signalTimeUnit.Exponent - xAxesUnit.Exponent);

        if (Notify && EvtXAxesUnit != null)
        {
          EvtXAxesUnit(new ResetEventArgs(this));
        }
      } 
    }
    #endregion

    #region XAxisUnitFactor
    /// <summary>
    /// Factor between SignalTimeUnit.Exponent and XAxesUnit.Exponent
    /// </summary>
    public double XAxisUnitFactor { get; private set; }
    #endregion

    #region YAxisUnitFactor
    /// <summary>
    /// Factor between SignalUnit.Exponent and YAxesUnit.Exponent
    /// </summary>
    public double YAxisUnitFactor { get; private set; }
    #endregion

    #endregion

    #region UpdateXAxes
    /// <summary>
    /// If true X values will be updated when ToolStripMovePage
    /// </summary>
    public bool UpdateXAxes { get; set; } 
    #endregion

    #region XAxesSpan
    /// <summary>
    /// Span of X axes in xAxesUnit. Shows whole scope, not page.
    /// </summary>
    public long XAxesSpan 
    {
      get { return xAxesSpan; }
      set 
      {
        // The value is stored as given, with no clamping or unit conversion.
        xAxesSpan = value;

        if (Notify && EvtXAxesSpan != null)
        {
          EvtXAxesSpan(new ResetEventArgs(this));
        }
      }
    } 
    #endregion
    #region YAxesMin
    public long YAxesMin
    {
      get { return yMin; }
      set 
      { 
        yMin = value;
        if (Notify && EvtYAxesMinMax != null)
        {
          EvtYAxesMinMax(new ResetEventArgs(this));
        }
      }
    } 
    #endregion
    #region YAxesMax
    public long YAxesMax
    {
      get { return yMax; }
      set 
      {
        yMax = value;
        if (Notify && EvtYAxesMinMax != null)
        {
          EvtYAxesMinMax(new ResetEventArgs(this));
        }
      }
    }  
    #endregion
    #region LabelYAxesUnit
    /// <summary>
    /// Returns yAxesUnit as string
    /// </summary>
    public string LabelYAxesUnit
    {
      // Returns an empty string for any type and exponent pair not listed, such as volts at -1 or
      // amperes at -12. Celsius gets a label only at exponent 0.
      get
      {
        string label = "";
        if (YAxesUnit.Type == enUnit.enVolt)
        {
          if (YAxesUnit.Exponent == -12)
          {
            label += "pV";
          }
          else if (YAxesUnit.Exponent == -9)
          {
            label += "nV";
          }
          else if (YAxesUnit.Exponent == -6)
          {
            label += "µV";
          }
          else if (YAxesUnit.Exponent == -3)
          {
            label += "mV";
          }
          else if (YAxesUnit.Exponent == 0)
          {
            label += "V";
          }
        }
        else if (YAxesUnit.Type == enUnit.enAmpere)
        {
          if (YAxesUnit.Exponent == -9)
          {
            label += "nA";
          }
          else if (YAxesUnit.Exponent == -6)
          {
            label += "µA";
          }
          else if (YAxesUnit.Exponent == -3)
          {
            label += "mA";
          }
          else if (YAxesUnit.Exponent == 0)
          {
            label += "A";
          }
        }
        else if (YAxesUnit.Type == enUnit.enCelsius)
        {
          if (YAxesUnit.Exponent == 0)
          {
            label += "°C";
          }
        }
        return label;
      }
    } 
    #endregion
    #region LabelYAxes
    /// <summary>
    /// Returns yAxesDescription as string
    /// </summary>
    public string LabelYAxes
    {
      get
      {
        string label = "";

        // A non-empty override replaces the unit-based text entirely.
        if (EnforceYAxesLabel != "")
        {
          label = EnforceYAxesLabel;
        }
        else
        {
          if (YAxesUnit.Type == enUnit.enVolt)
          {
            label += "Voltage ";
            label += "[" + LabelYAxesUnit + "]";
          }
          else if (YAxesUnit.Type == enUnit.enAmpere)
          {
            label += "Current ";
            label += "[" + LabelYAxesUnit + "]";
          }
          else if (YAxesUnit.Type == enUnit.enCelsius)
          {
            label += "Temperature ";
            label += "[" + LabelYAxesUnit + "]";
          }
          else if (YAxesUnit.Type == enUnit.enNone)
          {
            // Uses the Unit's own string conversion, since LabelYAxesUnit has no case for enNone.
            // Any type not listed leaves the label empty.
            label += "Transfer ";
            label += "[" + YAxesUnit + "]";
          }
        }

        return label;
      }
    } 
    #endregion
    #region LabelXAxesUnit
    /// <summary>
    /// Returns xAxesUnit as string
    /// </summary>
    public string LabelXAxesUnit
    {
      get
      {
        string label = "";

        if (XAxesUnit.Type == enUnit.enSecond)
        {
          if (XAxesUnit.Exponent == -9)
          {
            label += "ns";
          }
          else if (XAxesUnit.Exponent == -6)
          {
            label += "µs";
          }
          else if (XAxesUnit.Exponent == -3)
          {
            label += "ms";
          }
          else if (XAxesUnit.Exponent == 0)
          {
            label += "s";
          }
        }
        return label;
      }
    } 
    #endregion
    #region LabelXAxes
    /// <summary>
    /// Returns xAxesDescription as string
    /// </summary>
    public string LabelXAxes
    {
      get
      {
        string label = "";

        if (EnforceXAxesLabel != "")
        {
          label = EnforceXAxesLabel;
        }
        else
        {
          // Example: seconds at exponent -3 give "Time [ms]". A non-second X unit gets only the
          // bracket, and LabelXAxesUnit returns empty for it, so the result is "[]".
          if (XAxesUnit.Type == enUnit.enSecond)
          {
            label += "Time ";
          }
          label += "[" + LabelXAxesUnit + "]";
        }

        return label;
      }
    } 
    #endregion
    #endregion

    #region Public methods
    /// <summary>
    /// Copies settings and traces key by key from source.
    /// </summary>
    public virtual void Copy(SettingsFastLine source)
    {
      // Silences the per-property events while values are copied, so listeners get one EvtReset
      // instead of a burst of partial updates.
      Notify = false;

      ID = source.ID;

      #region SettingsTrace
      // Each trace is duplicated into a new SettingsTrace, so later edits to this object's traces
      // leave the source's traces untouched.
      SettingsTrace.Clear();
      foreach (int key in source.SettingsTrace.Keys)
      {
        SettingsTrace trace = new SettingsTrace();
        trace.Copy(source.SettingsTrace[key]);
        SettingsTrace.Add(key, trace);
      }
      #endregion
      #region SignalUnit
      // SignalUnit is set before YAxesMin/YAxesMax because its setter rescales the current limits.
      // The source's limits assigned afterwards replace the rescaled values.
      SignalUnit = new Unit(source.SignalUnit);
      #endregion
      #region YAxesUnit
      YAxesUnit = new Unit(source.YAxesUnit);
      #endregion
      #region SignalTimeUnit
      SignalTimeUnit = new Unit(source.SignalTimeUnit);
      #endregion
      #region XAxesUnit
      XAxesUnit = new Unit(source.XAxesUnit);
      #endregion
      #region XAxesSpan
      XAxesSpan = source.XAxesSpan;
      #endregion
      #region YAxesMin/Max
      YAxesMin = source.YAxesMin;
      YAxesMax = source.YAxesMax;
      #endregion

      // Notify ends up true even if it was false before the call.
      Notify = true; 
      if (EvtReset != null)
      {
        EvtReset(new ResetEventArgs(this));
      }
    }

    #region Write(XmlWriter writer)
    /// <summary>
    /// Writes all infos to Xml
    /// </summary>
    public virtual void Write(XmlWriter writer)
    {
      // Element order matters to Read: the YAxesUnit elements follow the SignalUnit ones, so
      // reading them recomputes YAxisUnitFactor from the newly read signal exponent.
      writer.WriteStartElement(name);

      writer.WriteAttributeString("Version", writeVersion.ToString());

      #region ID

      writer.WriteElementString("ID", ID.ToString());

      #endregion
      #region SettingsTrace
      writer.WriteStartElement("SettingsTrace");
      // Read uses Count to decide how many trace elements to pass to SettingsTrace.Read, so it
      // must equal the number written below.
      writer.WriteAttributeString("Count", SettingsTrace.Count.ToString());
      // Units of traces ring puffer
      foreach (int key in SettingsTrace.Keys)
      {
        SettingsTrace[key].Write(writer);
      }
      writer.WriteEndElement();
      #endregion
      #region SignalUnit
      writer.WriteElementString("SignalUnit", SignalUnit.Type.ToString());
      writer.WriteElementString("SignalUnitExponent", SignalUnit.Exponent.ToString());
      #endregion
      #region YAxesUnit
      writer.WriteElementString("YAxesUnit", YAxesUnit.Type.ToString());
      writer.WriteElementString("YAxesUnitExponent", YAxesUnit.Exponent.ToString());
      #endregion
      #region SignalTimeUnit
      writer.WriteElementString("SignalTimeUnit", SignalTimeUnit.Type.ToString());
      writer.WriteElementString("SignalTimeUnitExponent", SignalTimeUnit.Exponent.ToString());
      #endregion
      #region XAxesUnit
      writer.WriteElementString("XAxesUnit", XAxesUnit.Type.ToString());
      writer.WriteElementString("XAxesUnitExponent", XAxesUnit.Exponent.ToString());
      #endregion
      #region XAxesSpan
      writer.WriteElementString("XAxesSpan", XAxesSpan.ToString());
      #endregion
      #region YAxesMin/Max
      writer.WriteElementString("YAxesMin", YAxesMin.ToString());
      writer.WriteElementString("YAxesMax", YAxesMax.ToString());
      #endregion
      #region UpdateXAxes
      // bool.ToString gives "True" or "False", which bool.Parse in Read accepts.
      writer.WriteElementString("UpdateXAxes", UpdateXAxes.ToString());
      #endregion

      writer.WriteEndElement();
    }
    #endregion

    #region WriteAxesSettings(XmlWriter writer)
    /// <summary>
    /// Writes all info about Units and Axes to Xml
    /// </summary>
    public void WriteAxesSettings(XmlWriter writer)
    {
      // Uses the same root element and version as Write but omits ID, traces, SignalTimeUnit and
      // UpdateXAxes. Reading this output therefore leaves those properties as they were.
      writer.WriteStartElement(name);

      writer.WriteAttributeString("Version", writeVersion.ToString());

      #region SignalUnit
      writer.WriteElementString("SignalUnit", this.SignalUnit.Type.ToString());
      writer.WriteElementString("SignalUnitExponent", this.SignalUnit.Exponent.ToString());
      #endregion
      #region XAxesUnit
      writer.WriteElementString("XAxesUnit", this.XAxesUnit.Type.ToString());
      writer.WriteElementString("XAxesUnitExponent", this.XAxesUnit.Exponent.ToString());
      #endregion
      #region XAxesSpan
      writer.WriteElementString("XAxesSpan", this.XAxesSpan.ToString());
      #endregion
      #region YAxesUnit
      writer.WriteElementString("YAxesUnit", this.YAxesUnit.Type.ToString());
      writer.WriteElementString("YAxesUnitExponent", YAxesUnit.Exponent.ToString());
      #endregion
      #region YAxesMin/Max
      writer.WriteElementString("YAxesMin", YAxesMin.ToString());
      writer.WriteElementString("YAxesMax", YAxesMax.ToString());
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
      // Read followed by IsStartElement, whose result is discarded, moves to the first content
      // node. That node must be the SettingsFastLine element, otherwise a FieldAccessException is
      // thrown.
      Notify = false;      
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

      // Version dependents
      if (Version == 1)
      {
        #region Version 1
        // Goes through the setter, so the current YAxesMin/YAxesMax are rescaled before the file's
        // own values are read.
        SignalUnit = new Unit(enUnit.enVolt, -9);
        #endregion
      }


      while (reader.Read())
      {
        // Stops at this element's own end tag. Other end tags, including the SettingsTrace
        // wrapper's, fall through, and empty elements are skipped.
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
          break;
        else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
        {
          if ("ID" == reader.Name)
            ID = Int32.Parse(reader.ReadString());
          #region SettingsTrace
          else if ("SettingsTrace" == reader.Name)
          {
            SettingsTrace.Clear();
            // Each SettingsTrace.Read call moves onto the next trace element and consumes it
            // through its end tag, so this loop never sees the traces' ID and Label children. A
            // repeated trace ID makes Dictionary.Add throw.
            int n = Int32.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < n; i++)
            {
              SettingsTrace trace = new SettingsTrace(); 
              trace.Read(reader);
              SettingsTrace.Add(trace.ID, trace);
            }
          }
          #endregion
          #region SignalUnit
          else if ("SignalUnit" == reader.Name)
          {
            // Changes the existing Unit object in place, bypassing the setter, so no factor is
            // recomputed, no limit is rescaled and no event is raised.
            SignalUnit.Type = (enUnit)Enum.Parse(typeof(enUnit), reader.ReadString());
          }
          else if ("SignalUnitExponent" == reader.Name)
          {
            // Also changed in place, so YAxesMin/YAxesMax keep the values written in the file's
            // unit. YAxisUnitFactor is brought up to date when a later YAxesUnit or
            // YAxesUnitExponent element passes through the YAxesUnit setter; both writers emit
            // those after this one.
            SignalUnit.Exponent = Int32.Parse(reader.ReadString());
          }
          #endregion
          #region YAxesUnit
          else if ("YAxesUnit" == reader.Name)
          {
            enUnit type = (enUnit)Enum.Parse(typeof(enUnit), reader.ReadString());
            // A new Unit is assigned through the setter, so YAxisUnitFactor is recomputed from the
            // current signal exponent.
            YAxesUnit = new Unit(type, YAxesUnit.Exponent);
          }
          else if ("YAxesUnitExponent" == reader.Name)
          {
            int exp = Int32.Parse(reader.ReadString());
            YAxesUnit = new Unit(YAxesUnit.Type, exp);
          }
          #endregion
          #region SignalTimeUnit
          else if ("SignalTimeUnit" == reader.Name)
          {
            SignalTimeUnit.Type = (enUnit)Enum.Parse(typeof(enUnit), reader.ReadString());
          }
          else if ("SignalTimeUnitExponent" == reader.Name)
          {
            // Assigning through the setter recomputes XAxisUnitFactor from the new exponent.
            SignalTimeUnit = new Unit(SignalTimeUnit.Type, Int32.Parse(reader.ReadString()));
          }
          #endregion
          #region XAxesUnit
          else if ("XAxesUnit" == reader.Name)
          {
            // The type is changed in place; the exponent goes through the setter, which recomputes XAxisUnitFactor.
            XAxesUnit.Type = (enUnit)Enum.Parse(typeof(enUnit), reader.ReadString());
          }
          else if ("XAxesUnitExponent" == reader.Name)
          {
            XAxesUnit = new Unit(XAxesUnit.Type, Int32.Parse(reader.ReadString()));
          }
          #endregion
          #region XAxesSpan
          else if ("XAxesSpan" == reader.Name)
          {
            XAxesSpan = Int64.Parse(reader.ReadString());
          }
          #endregion
          #region YAxesMin/Max
          else if ("YAxesMin" == reader.Name)
          {
            // Notify is off, so these assignments raise no EvtYAxesMinMax.
            YAxesMin = Int64.Parse(reader.ReadString());
          }
          else if ("YAxesMax" == reader.Name)
          {
            YAxesMax = Int64.Parse(reader.ReadString());
          }
          #endregion
          #region UpdateXAxes
          else if ("UpdateXAxes" == reader.Name)
          {
            UpdateXAxes = bool.Parse(reader.ReadString());
          }

          #endregion
        }
      }
      Notify = true; 

      // Raised after every Read that did not throw, even if no child elements were found.
      if (EvtReset != null)
      {
        EvtReset(new ResetEventArgs(this));
      }
    }
    #endregion

    #endregion


    #region Private methods
    /// <summary>
    /// Initialized here rather than only in the constructor because the constructor's first
    /// SignalUnit assignment already reads signalUnit and yAxesUnit.
    /// </summary>
    private Unit signalUnit   = new Unit(enUnit.enVolt, -9);
    private Unit signalTimeUnit = new Unit(enUnit.enSecond, -6);
    private Unit yAxesUnit    = new Unit(enUnit.enVolt, -6);
    private Unit xAxesUnit    = new Unit(enUnit.enSecond, 0);

    long xAxesSpan = 0;

    #endregion

    #region Private Parameters
    private long yMin;
    private long yMax;
    #endregion
  }
}
