using System;
using System.Linq;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;

namespace Branelor.MeaTrace
{
	/// <summary>
	/// Instrument settings of the MeaTrace.
	/// </summary>
	public class MeaTraceSettings : Branelor.InstrumentBase.Settings
	{
		#region Constants

		/// <summary>
		/// Written as the Version attribute; Read treats a missing attribute as version 1 and
		/// versions below 3 as lacking the overlay fields.
		/// </summary>
		private const int writeVersion = 4;
		private const string name = "MeaTraceSettings";
		#endregion
		#region Private fields
		public enum enDisplayMode
		{
			Continuous = 0,
			Overlay
		}
		public enum enYAdjustStyle
		{
			MinMax = 0,
			Symmetric
		}
		/// <summary>
		/// Unit of the signal plotted on the y axis.
		/// </summary>
		string yAxisUnit = "V";
		#endregion
		#region Public properties
		/// <summary>
		/// Defines whether the y axis limits are changed or not.
		/// </summary>
		public enYAdjustStyle YAdjustStyle { get; set; }

		/// <summary>
		/// Internal setter: outside the assembly the mode can change only through Read, which
		/// restores it from XML.
		/// </summary>
		public enDisplayMode DisplayMode { get; internal set; }

		public event Action<ResetEventArgs> EvtReset;
		public event Action<ResetEventArgs> EvtXAxisControl;
		public event Action<ResetEventArgs> EvtYAxisControl;
		public event Action<ResetEventArgs> EvtExcludeControl;
		public event Action<ResetEventArgs> EvtSelectControl;

		/// <summary>
		/// Defines whether the x axis controls in MeaTrace will be shown.
		/// </summary>
		public bool ShowXAxisControl
		{
			get
			{
				return showXAxisControl;
			}
			set
			{
				showXAxisControl = value;
				// The event fires on every assignment, even when the value does not change.
				if (EvtXAxisControl != null)
					EvtXAxisControl(new ResetEventArgs(this));

			}
		}

		/// <summary>
		/// Defines whether the y axis controls in MeaTrace will be shown.
		/// </summary>
		public bool ShowYAxisControl
		{
			get
			{
				return showYAxisControl;
			}
			set
			{
				showYAxisControl = value;
				if (EvtYAxisControl != null)
					EvtYAxisControl(new ResetEventArgs(this));

			}
		}

		/// <summary>
		/// Color of the selected plot if double clicked.
		/// </summary>
		public Color ColorSelectedPlot
		{
			get
			{
				return colorSelectedPlot;
			}
			set
			{
				colorSelectedPlot = value;
			}
		}

		/// <summary>
		/// Color of the excluded plots when an overlay plot is in selection mode.
		/// </summary>
		public Color ColorExcludedPlot
		{
			get
			{
				return colorExcludedPlot;
			}
			set
			{
				colorExcludedPlot = value;
			}
		}

		/// <summary>
		/// Unit of the data plotted on the y axis.
		/// </summary>
		public string YAxisUnit
		{
			get
			{
				return yAxisUnit;
			}
			set
			{
				yAxisUnit = value;
			}
		}
		/// <summary>
		/// Initial and automatically calculated YAxis range of a plot.
		/// </summary>
		public AxisRange YAxisRange { get; set; }
		/// <summary>
		/// Initial and automatically changed XAxis range of a plot.
		/// </summary>
		public AxisRange XAxisRange { get; set; }

		/// <summary>
		/// Y Axis range of a plot. This indirectly defines the pixel limits of the plot.
		/// </summary>
		int signalExponent = -9;
		/// <summary>
		/// Power-of-ten exponent of the signal unit; the default of -9 is also forced when reading
		/// version-1 XML, which lacks this element.
		/// </summary>
		public int SignalExponent
		{
			get { return signalExponent; }
			set { signalExponent = value; }
		}

		/// <summary>
		/// Indicates whether multiple selection of a plot is possible.
		/// </summary>
		public bool MultipleSelection { get; set; }

		/// <summary>
		/// Indicates whether the background color of a plot.
		/// </summary>
		public Color PlotBackColor { get; set; }

		/// <summary>
		/// Indicates whether the padding (empty border) of a plot.
		/// </summary>
		public Padding PlotPadding { get; set; }

		/// <summary>
		/// Indicates whether the border of a plot.
		/// </summary>
		public Color PlotBorderColor { get; set; }

		/// <summary>
		/// Offset of the plot.
		/// </summary>
		public int Offset { get; set; }

		/// <summary>
		/// Interval between overlay plot cutouts. Unit = µs.
		/// </summary>
		public long OverlayInterval { get; set; }

		/// <summary>
		/// Duration before overlay plot cutouts are deleted from the plot. Unit = µs.
		/// </summary>
		public long OverlayBufferTime { get; set; }

		/// <summary>
		/// Toolbar text of the continous data mode.
		/// </summary>
		public string ContinuousDataLabel { get; set; }
		/// <summary>
		/// Toolbar text of the overlay data mode.
		/// </summary>
		public string OverlayDataLabel { get; set; }

		/// <summary>
		/// Shows the number of samples of a plot in the top left corner.
		/// </summary>
		public bool DisplayOverlaySampleCount { get; set; }

		/// <summary>
		/// Excludes plots from overlay plot when clicked.
		/// </summary>
		public bool SelectOnClick { get; set; }

		/// <summary>
		/// Turns anti aliasing on or off.
		/// </summary>
		public bool UseAntiAliasing { get; set; }
		#endregion
		#region Private fields
		/// <summary>
		/// Defines whether the x axis controls in MeaTrace will be shown.
		/// </summary>
		bool showXAxisControl = true;

		/// <summary>
		/// Defines whether the y axis controls in MeaTrace will be shown.
		/// </summary>
		bool showYAxisControl = true;

		/// <summary>
		/// Color of the selected plot if double clicked.
		/// </summary>
		Color colorSelectedPlot = Color.FromArgb(50, Color.Green);

		/// <summary>
		/// Color of the excluded plots when an overlay plot is in selection mode.
		/// </summary>
		Color colorExcludedPlot = Color.DarkGray;

		/// <summary>
		/// Indexed in parallel with usedColor, so both arrays must stay the same length (14).
		/// </summary>
		static Color[] plotTraceColors = new Color[]{
				Color.Black,
				Color.Green,
				Color.Blue,
				Color.Orange,
				Color.YellowGreen,
				Color.Aqua,
				Color.Violet,
				Color.Yellow,
				Color.Crimson,
				Color.MediumPurple,
				Color.Salmon,
				Color.Chocolate,
				Color.Olive,
				Color.Magenta
		};

		/// <summary>
		/// One flag per entry of plotTraceColors, in the same order; a color counts as taken while
		/// its flag is set.
		/// </summary>
		bool[] usedColor = new bool[plotTraceColors.Length];
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		public MeaTraceSettings()
		{
			// Notify is held off while the defaults are assigned and switched back on at the end,
			// so the setters below do not report each step.
			Notify = false;
			DisplayMode = enDisplayMode.Continuous;
			PlotPadding = new Padding(0);
			PlotBorderColor = Color.Black;
			MultipleSelection = false;
			// These setters raise EvtXAxisControl and EvtYAxisControl, which have no subscribers
			// yet during construction.
			ShowXAxisControl = true;
			ShowYAxisControl = true;
			ColorSelectedPlot = Color.FromArgb(50, Color.Green);
			ColorExcludedPlot = Color.DarkGray;

			// With the default exponent of -9, the y range is ±200000 in signal units and the x
			// range runs from 0 to 5000000 µs.
			YAxisRange = new AxisRange(-200000, 200000);
			XAxisRange = new AxisRange(0, 5000000);
			YAdjustStyle = enYAdjustStyle.MinMax;
			// Defaults are in µs: cutouts 3000 µs apart, each kept for 1000000 µs before it is
			// removed.
			OverlayInterval = 3000;
			OverlayBufferTime = 1000000;
			ContinuousDataLabel = enDisplayMode.Continuous.ToString();
			OverlayDataLabel = enDisplayMode.Overlay.ToString();
			DisplayOverlaySampleCount = false;
			SelectOnClick = true;
			Notify = true;
		}

		/// <summary>
		/// Controls which trace colors are used.
		/// </summary>
		/// <returns>
		/// Next unused color.
		/// </returns>
		public Color GetNextUnusedColor()
		{
			// Hands out the first free color in table order; once all 14 are taken it returns
			// Black without marking anything, so Black may be shared.
			for (int cnt = 0; cnt < usedColor.Length; cnt++)
				if (!usedColor[cnt])
				{
					usedColor[cnt] = true;
					return plotTraceColors[cnt];
				}
			// Black is also table entry 0, so ResetUsedColor(Color.Black) frees entry 0 even when
			// Black came from this fallback.
			return Color.Black;
		}

		/// <summary>
		/// Resets a used color.
		/// </summary>
		/// <param name="color"></param>
		public void ResetUsedColor(Color color)
		{
			// Compares by Color equality, so a color made with FromArgb with the same ARGB as a
			// named color does not match it and frees nothing.
			for (int cnt = 0; cnt < plotTraceColors.Length; cnt++)
				if (plotTraceColors[cnt] == color)
				{
					usedColor[cnt] = false;
					return;
				}
		}

		/// <summary>
		/// Resets all colors to unused.
		/// </summary>
		public void ResetUsedColor()
		{
			for (int cnt = 0; cnt < usedColor.Length; cnt++)
				usedColor[cnt] = false;
		}

		/// <summary>
		/// Returns the color for the given ID.
		/// </summary>
		/// <param name="ID"></param>
		/// <returns></returns>
		public static Color GetTraceColor(int ID)
		{
			// Wraps IDs round the table, e.g. ID 15 gives index 1 (Green); a negative ID gives a
			// negative index and throws.
			int colorIndex = ID % plotTraceColors.Length;
			return plotTraceColors[colorIndex];
		}

		/// <summary>
		/// Copies all values of the source settings.
		/// </summary>
		/// <param name="source"></param>
		public void Copy(MeaTraceSettings source)
		{
			Notify = false;
			SignalExponent = source.SignalExponent;
			DisplayMode = source.DisplayMode;
			YAxisUnit = source.YAxisUnit;
			// New AxisRange objects are made so later edits to the source ranges do not reach this
			// instance.
			YAxisRange = new AxisRange(source.YAxisRange.Min,source.YAxisRange.Max);
			XAxisRange = new AxisRange(source.XAxisRange.Min, source.XAxisRange.Max);
			OverlayInterval = source.OverlayInterval;
			OverlayBufferTime = source.OverlayBufferTime;
			Notify = true;
			// EvtReset is raised only after Notify is back on, so listeners see the full copied
			// state at once.
			if (EvtReset != null)
				EvtReset(new ResetEventArgs(this));
		}

		/// <summary>
		/// Provides the ability to write the object to the XmlWriter.
		/// </summary>
		/// <param name="writer"></param>
		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(MeaTraceSettings.name);
			// Elements are written in this order, but Read matches them by name, so the order does
			// not matter when reading.
			writer.WriteAttributeString("Version", writeVersion.ToString());
			writer.WriteElementString("SignalExponent", SignalExponent.ToString());
			writer.WriteElementString("YAxisUnit", YAxisUnit);
			writer.WriteElementString("XAxisMin", XAxisRange.Min.ToString());
			writer.WriteElementString("XAxisMax", XAxisRange.Max.ToString());
			writer.WriteElementString("YAxisMin", YAxisRange.Min.ToString());
			writer.WriteElementString("YAxisMax", YAxisRange.Max.ToString());
			writer.WriteElementString("DisplayMode", DisplayMode.ToString());
			writer.WriteElementString("OverlayInterval", OverlayInterval.ToString());
			writer.WriteElementString("OverlayBufferTime", OverlayBufferTime.ToString());
			writer.WriteEndElement();
		}

		/// <summary>
		/// Provides the ability to reset the object to the state described by the XmlReader.
		/// </summary>
		/// <param name="reader"></param>
		public void Read(XmlReader reader)
		{
			Notify = false;
			// Assumes the reader sits just before the MeaTraceSettings start element; any other
			// element name throws FieldAccessException.
			reader.Read();
			reader.IsStartElement();
			if (MeaTraceSettings.name == reader.Name)
			{
				string attr = reader.GetAttribute("Version");
				if (attr == null) //compatible with pre 3.4 versions without save state option
					Version = 1;
				else
				Version = int.Parse(attr);
			}
			else
				throw new FieldAccessException("Cannot read MeaTraceSettings");
			if (Version == 1)//compatible with pre 3.7 versions without SignalExponent
			{
				SignalExponent = -9;
			}
			// For old files, mode and overlay timing go back to the constructor defaults because
			// those elements are absent.
			if (Version< 3)
			{
				DisplayMode = enDisplayMode.Continuous;
				OverlayInterval = 3000;
				OverlayBufferTime = 1000000;
			}
			// Reads up to the matching end element; unknown elements are skipped and empty
			// elements leave their values as they were.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == MeaTraceSettings.name)
					break;
				else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					if ("SignalExponent" == reader.Name)
						SignalExponent = int.Parse(reader.ReadString());

					else if ("YAxisUnit" == reader.Name)
						YAxisUnit = reader.ReadString();

					else if ("YAxisMin" == reader.Name)
						YAxisRange.Min= long.Parse(reader.ReadString());

					else if ("YAxisMax" == reader.Name)
						YAxisRange.Max = long.Parse(reader.ReadString());

					else if ("XAxisMin" == reader.Name)
						XAxisRange.Min = long.Parse(reader.ReadString());

					else if ("XAxisMax" == reader.Name)
						XAxisRange.Max = long.Parse(reader.ReadString());

					else if ("DisplayMode" == reader.Name)
						DisplayMode =(enDisplayMode) Enum.Parse(typeof(enDisplayMode), reader.ReadString());

					else if ("OverlayInterval" == reader.Name)
						OverlayInterval = long.Parse(reader.ReadString());

					else if ("OverlayBufferTime" == reader.Name)
						OverlayBufferTime = long.Parse(reader.ReadString());
				}
			}
			Notify = true;
			// EvtReset is raised once after all fields are loaded, just as in Copy.
			if (EvtReset != null)
				EvtReset(new ResetEventArgs(this));
		}

		public class AxisRange
		{
			public long Min { get; set; }
			public long Max { get; set; }
			public long Span
			{
				// Span can be negative if Min is above Max; nothing here enforces Min <= Max.
				get { return Max - Min; }
			}
			public AxisRange(long min, long max)
			{
				Min = min;
				Max = max;
			}
			public static MeaTraceSettings.AxisRange operator +(MeaTraceSettings.AxisRange y1, MeaTraceSettings.AxisRange y2)
			{
				return new MeaTraceSettings.AxisRange(y1.Min + y2.Min, y1.Max + y2.Max);
			}
			public static MeaTraceSettings.AxisRange operator *(MeaTraceSettings.AxisRange y1, long f)
			{
				return new MeaTraceSettings.AxisRange(y1.Min * f, y1.Max * f);
			}

			public static MeaTraceSettings.AxisRange operator *(MeaTraceSettings.AxisRange y1, double f)
			{
				// Each product is truncated toward zero, e.g. (-5, 5) * 0.5 gives (-2, 2).
				return new MeaTraceSettings.AxisRange((long)(y1.Min * f), (long)(y1.Max * f));
			}
		}

		public class ResetEventArgs : EventArgs
		{
			public MeaTraceSettings Settings { get; private set; }
			public ResetEventArgs(MeaTraceSettings set)
			{
				Settings = set;
			}
		}
	}
}
