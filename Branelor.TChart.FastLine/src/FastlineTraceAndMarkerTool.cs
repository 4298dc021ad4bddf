/*
 * Draws streamed samples as TeeChart fast-line series and overlays markers on the same chart,
 * either as single points or as duration lines. FastlineTrace creates one series per trace ID,
 * places each sample at evenly spaced x positions and trims the oldest points so the series keeps
 * a fixed-width window. MarkerTool keeps a dictionary of MarkerEntity objects, each wrapping its
 * own chart series. It converts raw timestamps and values into chart units, pins markers to raster
 * trace rows, and wires DragPoint tools whose drags are reported through EvtMarkerDrag and
 * finished on mouse up. Methods that change the chart's series or tools mostly take the paint
 * mutex passed in at construction, so those changes are serialized with other holders of that
 * mutex.
 */
using Branelor.InstrumentBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Tools = Steema.TeeChart.Tools;
using System.Threading;

namespace Branelor.TChart.FastLine
{
	/// <summary>
	/// Trace tool that feeds each trace ID into its own TeeChart FastLine series and keeps the
	/// series trimmed to the visible time span.
	/// </summary>
	public class FastlineTrace : TraceTool
	{
		public FastlineTrace(FastLine fast, Colors colors, Mutex paintMutex) : base(fast, colors, paintMutex)
		{ }

		/// <summary>
		/// Does nothing when the ID is already a trace or already a marker ID. If no settings exist
		/// for it yet, it creates defaults with conversion factor 1 and the next unused automatic
		/// color, and the new series takes its title and color from those settings.
		/// </summary>
		public override void AddTrace(int traceID)
		{			
			if (!traces.ContainsKey(traceID) && !control.Markers.ContainsKey(traceID))
			{
				// Held across the settings update and the chart's series list change, so a paint
				// or removal holding the same mutex never sees a half-added trace.
				paintRemoveMutex.WaitOne();
				if (!control.Settings.SettingsTrace.ContainsKey(traceID))
				{
					var settings = new SettingsTrace
					{
						ID = traceID,
						ConversionFactor = 1,
						Color = automaticColors.GetNextUnusedColor()
					};
					control.Settings.SettingsTrace.Add(traceID, settings);
				}

				Steema.TeeChart.Styles.FastLine fastLineSeries = new Steema.TeeChart.Styles.FastLine();
				fastLineSeries.Title = control.Settings.SettingsTrace[traceID].Label;
				fastLineSeries.Color = control.Settings.SettingsTrace[traceID].Color;
				// Adding points does not trigger a repaint per point; AddData can append many
				// samples at once.
				fastLineSeries.AutoRepaint = false;
				fastLineSeries.LinePen.UseStyling = false;
				// Samples arrive with increasing timestamps, so the X list is declared ascending.
				fastLineSeries.XValues.Order = ValueListOrder.Ascending;
				// Lets the series skip points that land on the same pixel and draw the rest as
				// lines, which keeps long windows cheap to paint.
				fastLineSeries.DrawAllPoints = false;
				fastLineSeries.DrawAllPointsStyle = DrawAllPointsStyle.Lines;
				fastLineSeries.VertAxis = VerticalAxis.Left;
				fastLineSeries.HorizAxis = HorizontalAxis.Bottom;
				traces.Add(traceID, fastLineSeries);
				control.tChart.Series.Add(fastLineSeries);

				// Offsets of 5 on both ends of both axes keep the extreme points off the chart
				// edges.
				control.tChart.Axes.Left.MaximumOffset = 5;
                control.tChart.Axes.Left.MinimumOffset = 5;
				control.tChart.Axes.Bottom.MaximumOffset = 5;
                control.tChart.Axes.Bottom.MinimumOffset = 5;

				paintRemoveMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Unknown trace IDs are ignored. The first sample is placed at timeStamp and each
		/// following one tickSpacing further right.
		/// </summary>
		internal override void AddData(int traceID, double[] data, double timeStamp)
		{
			paintRemoveMutex.WaitOne();
			if (traces.ContainsKey(traceID))
			{
				var fastLine = (Steema.TeeChart.Styles.FastLine)traces[traceID];
				int stepWidth = 1; // "only paint every y-th point", 1 means paint every single point
				// For example, Tick 0.001 and XAxisUnitFactor 1 with stepWidth 1 give a spacing of
				// 0.001 chart units per sample.
				double tickSpacing = control.Settings.Tick * control.Settings.XAxisUnitFactor * stepWidth;
				for (int i = 0; i < data.Length; i += stepWidth)
				{
					fastLine.Add(timeStamp, data[i]);
					timeStamp = timeStamp + tickSpacing;
				}
				// Number of points that fit into the x-axis span: 10 raised to the unit exponent
				// difference, divided by Tick, times span times unit factor. With equal exponents,
				// Tick 0.001, span 10 and factor 1 this is 1 / 0.001 * 10 = 10000; the cast
				// truncates any fraction.
				var maxPoints = (int)(Math.Pow(10.0, control.Settings.XAxesUnit.Exponent - control.Settings.SignalTimeUnit.Exponent)/control.Settings.Tick*(control.Settings.XAxesSpan*control.Settings.XAxisUnitFactor));
				// Removes the surplus from the front, i.e. the oldest samples: with 10250 points
				// and a maximum of 10000, points 0 to 249 are deleted.
				if (fastLine.Count >= maxPoints)
					fastLine.Delete(0, fastLine.Count - maxPoints);
			}
			paintRemoveMutex.ReleaseMutex();
		}
	}

	/// <summary>
	/// Base for one marker group drawn as its own chart series. Position starts at Top, the enum's
	/// zero value, with no draw handler attached.
	/// </summary>
	internal abstract class MarkerEntity
	{
		public int ID { get; protected set; }
		public Series Series { get; protected set; }
		public MarkerTool.enMarkerPos Position { get; protected set; }
		public Color Color { get; protected set; }
		public List<int> SourceChannels { get; protected set; }
		/// <summary>
		/// Owning chart control, read for axis limits and unit settings.
		/// </summary>
		protected FastLine fastLine;

		/// <summary>
		/// Only Custom markers are rescaled, multiplying every Y by 1000. Top and Bottom markers
		/// get their Y overwritten before each draw anyway. ScaleDown divides by the same 1000, so
		/// calling both in turn restores the values.
		/// </summary>
		internal void ScaleUp()
		{
			if (Position != MarkerTool.enMarkerPos.Custom)
				return;
			for (int i = 0; i < Series.YValues.Count; i++)
			{
				Series.YValues[i] *= 1000;
			}
		}
		internal void ScaleDown()
		{
			if (Position != MarkerTool.enMarkerPos.Custom)
				return;
			for (int i = 0; i < Series.YValues.Count; i++)
			{
				Series.YValues[i] /= 1000;
			}
		}
		internal void Clear()
		{
			Series.Clear();
		}
		internal abstract void SetColor(Color color);
		internal abstract void SetPosition(MarkerTool.enMarkerPos position);
		internal abstract void SetGeometry(MarkerTool.enPointerStyle style, Size size);
		internal abstract void Add(double x, double y);
	}

	/// <summary>
	/// Marker made of single pointer symbols, one point per AddMarker call.
	/// </summary>
	internal class TimeStampMarkerEntity : MarkerEntity
	{
		public TimeStampMarkerEntity(int id, List<int> sourceChannels, FastLine f)
		{
			ID = id;
			Series = new Points();
			SourceChannels = sourceChannels;
			fastLine = f;
		}

		internal override void Add(double x, double y)
		{
			Series.Add(x, y);
		}

		internal override void SetColor(Color color)
		{
			((Points)Series).Pointer.Brush.Color = color;
			Color = color;
		}

		/// <summary>
		/// Detaches the handler of the current position before attaching the new one, so at most
		/// one draw handler is active. Custom attaches none, which leaves the Y values as they were
		/// added. Detaching a handler that was never attached has no effect.
		/// </summary>
		internal override void SetPosition(MarkerTool.enMarkerPos position)
		{
			switch (Position)
			{
				case MarkerTool.enMarkerPos.Top:
					Series.BeforeDrawValues -= OnDrawSeriesTop;
					break;
				case MarkerTool.enMarkerPos.Bottom:
					Series.BeforeDrawValues -= OnDrawSeriesBottom;
					break;
			}

			switch (position)
			{
				case MarkerTool.enMarkerPos.Top:
					Series.BeforeDrawValues += OnDrawSeriesTop;
					break;
				case MarkerTool.enMarkerPos.Bottom:
					Series.BeforeDrawValues += OnDrawSeriesBottom;
					break;
			}
			Position = position;
		}

		/// <summary>
		/// Maps the pointer style by enum name; Enum.Parse throws ArgumentException for a name that
		/// PointerStyles lacks.
		/// </summary>
		internal override void SetGeometry(MarkerTool.enPointerStyle style, Size size)
		{
			((Points)Series).Pointer.Style = (PointerStyles)Enum.Parse(typeof(PointerStyles), style.ToString());
			((Points)Series).Pointer.HorizSize = size.Width;
			((Points)Series).Pointer.VertSize = size.Height;
		}

		/// <summary>
		/// Returns chart units; MarkerTool.GetMarkerPosition converts back to raw resolution.
		/// </summary>
		internal Tuple<double, double> GetMarkerPosition(int pointIndex)
		{
			double x = Series.XValues[pointIndex];
			double y = Series.YValues[pointIndex];
			return new Tuple<double, double>(x, y);
		}
		internal void SetMarkerPosition(int pointIndex, double x, double y)
		{
			Series.XValues[pointIndex] = x;
			Series.YValues[pointIndex] = y;
		}

		/// <summary>
		/// Runs before each draw and overwrites every stored Y with the left axis minimum, pinning
		/// the markers to the bottom edge whatever y they were added with. The added Y values are
		/// replaced, not kept.
		/// </summary>
		void OnDrawSeriesBottom(object sender, Steema.TeeChart.Drawing.Graphics3D g)
		{
			var count = ((Points)sender).YValues.Value.Length;

			var btmVal = fastLine.tChart.Axes.Left.Minimum;

			((Points)sender).YValues.Value = Enumerable.Repeat(btmVal, count).ToArray();
		}

		/// <summary>
		/// Same as the bottom handler but pins every point to the left axis maximum.
		/// </summary>
		void OnDrawSeriesTop(object sender, Steema.TeeChart.Drawing.Graphics3D g)
		{
			var count = ((Points)sender).YValues.Value.Length;

			var topVal = fastLine.tChart.Axes.Left.Maximum;

			((Points)sender).YValues.Value = Enumerable.Repeat(topVal, count).ToArray();
		}
	}

	/// <summary>
	/// Marker drawn as a Line series, where each start adds two points and Extend adds further
	/// points to the right.
	/// </summary>
	internal class DurationMarkerEntity : MarkerEntity
	{
		public DurationMarkerEntity(int id, List<int> sourceChannels, FastLine f)
		{
			ID = id;
			Series = new Line();
			SourceChannels = sourceChannels;
			fastLine = f;
		}

		/// <summary>
		/// Adds a transparent point half an x-axis unit factor before the start, then the colored
		/// start point, so the stretch leading into a new duration is drawn transparent. With
		/// factor 1 and from 10, the points land at 9.5 (transparent) and 10 (Color).
		/// </summary>
		internal override void Add(double from, double y)
		{
			// The colored point takes the Color property, which SetColor assigns.
			Series.Add(from - (fastLine.Settings.XAxisUnitFactor / 2), y, Color.Transparent);
			Series.Add(from, y, Color);
		}

		/// <summary>
		/// Skips the point when its x value is already in the series, so repeated extends to the
		/// same time add nothing. The check scans the whole X array.
		/// </summary>
		internal void Extend(double to, double y)
		{
			if (!((Line)Series).XValues.Value.Contains(to))
			{
				Series.Add(to, y, Color);
			}
		}

		internal override void SetColor(Color color)
		{
			((Line)Series).Color = color;
			Color = color;
		}

		internal override void SetPosition(MarkerTool.enMarkerPos position)
		{
			switch (Position)
			{
				case MarkerTool.enMarkerPos.Top:
					Series.BeforeDrawValues -= OnDrawSeriesTop;
					break;
				case MarkerTool.enMarkerPos.Bottom:
					Series.BeforeDrawValues -= OnDrawSeriesBottom;
					break;
			}

			switch (position)
			{
				case MarkerTool.enMarkerPos.Top:
					Series.BeforeDrawValues += OnDrawSeriesTop;
					break;
				case MarkerTool.enMarkerPos.Bottom:
					Series.BeforeDrawValues += OnDrawSeriesBottom;
					break;
			}
			Position = position;
		}

		/// <summary>
		/// Only the size matters: the pen width is the larger of width and height, and the style is
		/// ignored.
		/// </summary>
		internal override void SetGeometry(MarkerTool.enPointerStyle style, Size size)
		{
			((Line)Series).LinePen.Width = Math.Max(size.Width, size.Height);
		}

		void OnDrawSeriesBottom(object sender, Steema.TeeChart.Drawing.Graphics3D g)
		{
			var btmVal = fastLine.tChart.Axes.Left.CalcPosPoint(fastLine.tChart.Axes.Left.CalcYPosValue(fastLine.tChart.Axes.Left.Minimum) - 15);

			var count = ((Line)sender).YValues.Value.Length;
			((Line)sender).YValues.Value = Enumerable.Repeat(btmVal, count).ToArray();
		}

		/// <summary>
		/// Mirror of the bottom handler: 15 pixels below the axis maximum.
		/// </summary>
		void OnDrawSeriesTop(object sender, Steema.TeeChart.Drawing.Graphics3D g)
		{
			var topVal = fastLine.tChart.Axes.Left.CalcPosPoint(fastLine.tChart.Axes.Left.CalcYPosValue(fastLine.tChart.Axes.Left.Maximum) + 15);

			var count = ((Line)sender).YValues.Value.Length;
			((Line)sender).YValues.Value = Enumerable.Repeat(topVal, count).ToArray();
		}
	}

	/// <summary>
	/// Public entry for markers: creates and removes entities, converts raw positions to chart
	/// units and handles dragging.
	/// </summary>
	public class MarkerTool
	{
		FastLine fastLine;
		public enum enMarkerPos
		{
			Top,
			Bottom,
			Custom
		}

		Colors automaticColors;

		public enum enPointerStyle
		{
			Rectangle,
			Circle,
			Triangle,
			DownTriangle,
			Cross,
			DiagCross,
			Star,
			Diamond,
			SmallDot,
			Nothing,
			LeftTriangle,
			RightTriangle,
			Sphere,
			PolishedSphere,
			Hexagon
		}

		/// <summary>
		/// Drag state written by OnMarkerDrag and read and cleared by OnMouseUp to send a single
		/// finished event.
		/// </summary>
		bool ongoingMarkerDrag;
		int ongoingMarkerDragEntityID;
		int ongoingMarkerDragPointIndex;

		/// <summary>
		/// Raised with Finished false on every drag step and once with Finished true on mouse up.
		/// </summary>
		public event Action<object, MarkerDragEventArgs> EvtMarkerDrag;
		public class MarkerDragEventArgs : EventArgs
		{
			public int MarkerEntity { get; private set; }

			public int PointIndex { get; private set; }

			public bool Finished { get; private set; }

			/// <summary>
			/// X and Y are in raw resolution, i.e. chart values divided by the axis unit factors
			/// and truncated.
			/// </summary>
			public long X { get; private set; }

			public long Y { get; private set; }

			public MarkerDragEventArgs(int markerEntity, int pointIndex, long x, long y, bool finished)
			{
				MarkerEntity = markerEntity;
				PointIndex = pointIndex;
				X = x;
				Y = y;
				Finished = finished;
			}
		}

		/// <summary>
		/// One DragPoint tool per movable timestamp marker, keyed by marker ID.
		/// </summary>
		Dictionary<int, Tools.DragPoint> markerDragPoints = new Dictionary<int, Tools.DragPoint>();

		Dictionary<int, MarkerEntity> markers = new Dictionary<int, MarkerEntity>();
		/// <summary>
		/// Marker ID to the raster trace whose row the marker is drawn on.
		/// </summary>
		Dictionary<int, int> markerIdToTraceId = new Dictionary<int, int>();

		System.Threading.Mutex paintRemoveMutex;

		public MarkerTool(FastLine fast, Colors colors, Mutex paintMutex)
		{
			fastLine = fast;
			// The mouse-up subscription closes drags started through any DragPoint tool.
			fastLine.tChart.MouseUp += OnMouseUp;
			automaticColors = colors;
			paintRemoveMutex = paintMutex;
		}

		/// <summary>
		/// An existing entity with the same ID has its series removed and is replaced by a fresh,
		/// empty timestamp entity.
		/// </summary>
		public void AddNewMarkerEntity(int markerID, List<int> sourceChannelIDs)
		{
			paintRemoveMutex.WaitOne();
			if (markers.ContainsKey(markerID))
			{
				fastLine.tChart.Series.Remove(markers[markerID].Series);
				markers.Remove(markerID);
			}
			markers.Add(markerID, new TimeStampMarkerEntity(markerID, sourceChannelIDs, fastLine));
			fastLine.tChart.Series.Add(markers[markerID].Series);
			paintRemoveMutex.ReleaseMutex();
		}

		/// <summary>
		/// Same replacement as for timestamp entities, but creates a duration entity.
		/// </summary>
		public void AddNewDurationEntity(int entityID, List<int> sourceChannelIDs)
		{
			bool channelExists = sourceChannelIDs.Any(x => fastLine.Traces.ContainsKey(x));
			paintRemoveMutex.WaitOne();
			if (markers.ContainsKey(entityID))
			{
				fastLine.tChart.Series.Remove(markers[entityID].Series);
				markers.Remove(entityID);
			}
			markers.Add(entityID, new DurationMarkerEntity(entityID, sourceChannelIDs, fastLine));
			fastLine.tChart.Series.Add(markers[entityID].Series);
			paintRemoveMutex.ReleaseMutex();
		}

		/// <summary>
		/// Ignored for unknown IDs. An existing mapping is overwritten, then Y is recomputed for
		/// every mapped marker.
		/// </summary>
		public void AssignMarkerEntityToRasterTrace(int entityID, int rasterTraceID)
		{
			if (markers.ContainsKey(entityID))
			{
				if (!markerIdToTraceId.ContainsKey(entityID))
				{
					markerIdToTraceId.Add(entityID, rasterTraceID);
				}
				markerIdToTraceId[entityID] = rasterTraceID;
				HandleRasterTraceAddOrRemove();
			}
		}

		public void AssignDurationEntityToRasterTrace(int entity, int rasterTraceID)
		{
			if (markers.ContainsKey(entity))
			{
				AssignMarkerEntityToRasterTrace(entity, rasterTraceID);
			}
		}

		/// <summary>
		/// Without a color, the next unused automatic color is taken. markerID must exist, since
		/// the dictionary indexer throws otherwise.
		/// </summary>
		public void SetMarkerEntityColor(int markerID, Color? color = null)
		{
			paintRemoveMutex.WaitOne();
			if (!color.HasValue)
			{
				markers[markerID].SetColor(automaticColors.GetNextUnusedColor());
			}
			else
			{
				markers[markerID].SetColor((Color)color);
			}
			paintRemoveMutex.ReleaseMutex();
		}

		public void SetMarkerEntityPosition(int markerID, enMarkerPos position)
		{
			markers[markerID].SetPosition(position);
		}

		public void SetMarkerEntityPointer(int markerID, enPointerStyle style, Size s)
		{
			paintRemoveMutex.WaitOne();
			markers[markerID].SetGeometry(style, s);
			paintRemoveMutex.ReleaseMutex();
		}

		public void SetMarkerEntityTitle(int markerID, string title)
		{
			paintRemoveMutex.WaitOne();
			markers[markerID].Series.Title = title;
			paintRemoveMutex.ReleaseMutex();
		}

		public bool IsMarkerEntityPresent(int markerID)
		{
			return markers.ContainsKey(markerID);
		}

		/// <summary>
		/// Uses y 0 as an already converted value, so chartY is 0 unless the marker is pinned to a
		/// raster row.
		/// </summary>
		public void AddMarker(int markerID, long timestamp)
		{
			AddMarker(markerID, timestamp, 0, true);
		}

		public void AddMarker(int markerID, long timestamp, long y, bool converted = false)
		{
			AddMarkerInternal(markerID, timestamp, y, converted);
		}
		public void AddMarker(int markerID, long timestamp, double y, bool converted = false)
		{
			AddMarkerInternal(markerID, timestamp, y, converted);
		}
		/// <summary>
		/// Dropped while the chart is paused. In raster style with a mapping, Y is the trace's row
		/// index plus half the trace distance; index 2 with distance 2 gives 3, and a trace missing
		/// from the sequence leaves 0. Otherwise the first source channel that is a current trace
		/// supplies the conversion factor, defaulting to 1. For example, y 200, factor 3 and
		/// YAxisUnitFactor 0.001 give 0.6.
		/// </summary>
		void AddMarkerInternal<T>(int markerID, long timestamp, T y, bool converted) where T:IConvertible
		{
			if (fastLine.Pause)
				return;

			double chartX = timestamp * fastLine.Settings.XAxisUnitFactor;

			double chartY = 0;
			if (fastLine.Style == FastLine.enStyle.Raster && markerIdToTraceId.ContainsKey(markerID))
			{
				var sequence = new List<int>(((RasterTrace)fastLine.Traces).TraceSequence);
				if (sequence.Contains(markerIdToTraceId[markerID]))
				{
					chartY = sequence.IndexOf(markerIdToTraceId[markerID]);
					chartY += ((SettingsRasterTrace)fastLine.Settings).TraceDistance / 2;
				}
			}
			else
			{
				if (!converted)
				{
					long convFactor = 1;
					// to not lose precision on binary channels, convert all values separately
					foreach (var channelID in markers[markerID].SourceChannels)
					{
						if (fastLine.Traces.ContainsKey(channelID))
						{
							convFactor = fastLine.Settings.SettingsTrace[channelID].ConversionFactor;
							break;
						}
					}
					chartY = y.ToDouble(System.Globalization.CultureInfo.InvariantCulture) * convFactor * fastLine.Settings.YAxisUnitFactor;
				}
				else
				{
					chartY = y.ToDouble(System.Globalization.CultureInfo.InvariantCulture) * fastLine.Settings.YAxisUnitFactor;
				}
			}
			
			markers[markerID].Add(chartX, chartY);
		}
		/// <summary>
		/// Ignored unless the ID is a duration entity; extends to the timestamp with Y 0, which Top
		/// and Bottom handlers overwrite at draw time.
		/// </summary>
		public void ExtendDuration(int markerID, long timeStamp)
		{
			if (!(markers.ContainsKey(markerID) && markers[markerID] is DurationMarkerEntity))
				return;

			((DurationMarkerEntity)markers[markerID]).Extend(timeStamp * fastLine.Settings.XAxisUnitFactor, 0);
		}
		/// <summary>
		/// Applies the same conversion as AddMarkerInternal, but without the raster row mapping.
		/// </summary>
		public void ExtendDuration(int markerID, long timeStamp, long y, bool converted = false)
		{
			if (!(markers.ContainsKey(markerID) && markers[markerID] is DurationMarkerEntity))
				return;

			double chartX = timeStamp * fastLine.Settings.XAxisUnitFactor;

			double chartY = 0;
			if (!converted)
			{
				long convFactor = 1;
				// to not lose precision on binary channels, convert all values separately
				foreach (var channelID in markers[markerID].SourceChannels)
				{
					if (fastLine.Traces.ContainsKey(channelID))
					{
						convFactor = fastLine.Settings.SettingsTrace[channelID].ConversionFactor;
						break;
					}
				}
				chartY = (double)y * convFactor * fastLine.Settings.YAxisUnitFactor;
			}
			else
			{
				chartY = y * fastLine.Settings.YAxisUnitFactor;
			}

			((DurationMarkerEntity)markers[markerID]).Extend(chartX, chartY);
		}

		/// <summary>
		/// Empties the entity's points but keeps the entity, its series and its settings.
		/// </summary>
		public void ClearMarker(int markerID)
		{
			markers[markerID].Clear();
		}

        public void ClearMarkers()
        {
            foreach (var marker in markers.Values)
            {
				marker.Series.Clear();
            }
        }

        /// <summary>
        /// markerID must exist. This releases the marker's color back to the automatic pool, drops
        /// its row mapping and drag tool, and hides the legend once no traces or markers are left.
        /// </summary>
        public void RemoveMarkerEntity(int markerID)
		{
			paintRemoveMutex.WaitOne();
			fastLine.tChart.Series.Remove(markers[markerID].Series);
            automaticColors.ResetUsedColor(markers[markerID].Color);
            markers.Remove(markerID);
			if (markerIdToTraceId.ContainsKey(markerID))
			{
				markerIdToTraceId.Remove(markerID);
			}
			if ((fastLine.Traces.Count() + markers.Count) == 0)
			{
				fastLine.tChart.Legend.Visible = false;
			}
			if (markerDragPoints.ContainsKey(markerID))
			{
				markerDragPoints[markerID].Drag -= OnMarkerDrag;
				fastLine.tChart.Tools.Remove(markerDragPoints[markerID]);
				markerDragPoints.Remove(markerID);
			}
			paintRemoveMutex.ReleaseMutex();
		}

		/// <summary>
		/// Unlike single removal, this hides the legend whenever no traces remain.
		/// </summary>
		public void RemoveMarkerEntities()
		{
			paintRemoveMutex.WaitOne();
			foreach (var item in new List<int>(markers.Keys))
			{
				fastLine.tChart.Series.Remove(markers[item].Series);
				automaticColors.ResetUsedColor(markers[item].Color);
				if (markerDragPoints.ContainsKey(item))
				{
					markerDragPoints[item].Drag -= OnMarkerDrag;
					fastLine.tChart.Tools.Remove(markerDragPoints[item]);
					markerDragPoints.Remove(item);
				}
			}
            markers.Clear();
			markerIdToTraceId.Clear();
			if (fastLine.Traces.Count() == 0)
			{
				fastLine.tChart.Legend.Visible = false;
			}
			paintRemoveMutex.ReleaseMutex();
		}

		internal bool ContainsKey(int key)
		{
			return markers.ContainsKey(key);
		}

		internal int Count()
		{
			return markers.Count;
		}

		/// <summary>
		/// Forwards to each entity, where only Custom markers change.
		/// </summary>
		internal void ScaleUp()
		{
			foreach (var item in markers.Keys)
			{
				markers[item].ScaleUp();
			}
		}
		internal void ScaleDown()
		{
			foreach (var item in markers.Keys)
			{
				markers[item].ScaleDown();
			}
		}

		public void SetVisibilityInLegend(int markerID, bool visible)
		{
			paintRemoveMutex.WaitOne();
			markers[markerID].Series.Legend.Visible = visible;
			paintRemoveMutex.ReleaseMutex();
		}

		/// <summary>
		/// Removing and re-adding each marker series moves it to the end of the chart's series
		/// list, after series added since, such as new traces.
		/// </summary>
		public void ReAddMarkerSeries()
		{
			paintRemoveMutex.WaitOne();
			foreach (MarkerEntity item in markers.Values)
			{
				fastLine.tChart.Series.Remove(item.Series);
				fastLine.tChart.Series.Add(item.Series);
			}
			paintRemoveMutex.ReleaseMutex();
		}

		/// <summary>
		/// Only timestamp entities get a DragPoint tool. Asking for the state already in place
		/// changes nothing, and duration entities are ignored.
		/// </summary>
		public void SetMarkerEntityMovable(int markerID, bool movable)
		{
			paintRemoveMutex.WaitOne();
			if (markers.ContainsKey(markerID))
			{
				if (markers[markerID] is TimeStampMarkerEntity)
				{
					if (markerDragPoints.ContainsKey(markerID) && !movable)
					{
						markerDragPoints[markerID].Drag -= OnMarkerDrag;
						fastLine.tChart.Tools.Remove(markerDragPoints[markerID]);
						markerDragPoints.Remove(markerID);
					}
					else if (!markerDragPoints.ContainsKey(markerID)&&movable )
					{
						Tools.DragPoint tool = new Tools.DragPoint(markers[markerID].Series);
						tool.Style = Tools.DragPointStyles.Filled;
						tool.Cursor = System.Windows.Forms.Cursors.SizeAll;
						tool.Drag += OnMarkerDrag;
						fastLine.tChart.Tools.Add(tool);
						markerDragPoints.Add(markerID, tool);
					}
				}
			}
			paintRemoveMutex.ReleaseMutex();
		}

		/// <summary>
		/// Finds the entity by matching the sending tool, records the drag so mouse up can finish
		/// it, and reports the current point in raw resolution.
		/// </summary>
		void OnMarkerDrag(Tools.DragPoint sender, int index)
		{
			int entityID = -1;
			foreach (var item in markerDragPoints)
			{
				if (item.Value == sender)
				{
					entityID = item.Key;
				}
			}
			ongoingMarkerDrag = true;
			ongoingMarkerDragEntityID = entityID;
			ongoingMarkerDragPointIndex = index;
            var pos = GetMarkerPosition(entityID, index);
            EvtMarkerDrag?.Invoke(this, new MarkerDragEventArgs(entityID, index, pos.Item1, pos.Item2, false));
		}

		/// <summary>
		/// Reports the last dragged point once with Finished true, then clears the flag so further
		/// mouse ups send nothing.
		/// </summary>
		void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (ongoingMarkerDrag)
			{
				var pos = GetMarkerPosition(ongoingMarkerDragEntityID, ongoingMarkerDragPointIndex);
				EvtMarkerDrag?.Invoke(this, new MarkerDragEventArgs(ongoingMarkerDragEntityID, ongoingMarkerDragPointIndex, pos.Item1, pos.Item2, true));
				ongoingMarkerDrag = false;
			}
		}

		/// <summary>
		/// Divides by the unit factors and truncates: chart x 2.5 with XAxisUnitFactor 0.001 gives
		/// 2500. Throws for unknown IDs and for duration entities.
		/// </summary>
		public Tuple<long, long> GetMarkerPosition(int markerID, int pointIndex)
		{
			if (markers.ContainsKey(markerID) && markers[markerID] is TimeStampMarkerEntity)
			{
				Tuple<double, double> pos = ((TimeStampMarkerEntity)markers[markerID]).GetMarkerPosition(pointIndex);
				//return position in original resolution
				return new Tuple<long, long>((long)(pos.Item1 / fastLine.Settings.XAxisUnitFactor), (long)(pos.Item2 / fastLine.Settings.YAxisUnitFactor));
			}
			else
			{
				throw new KeyNotFoundException("Marker with key " + markerID + "not found");
			}
		}

		/// <summary>
		/// Silently ignored for unknown IDs and duration entities. It converts like
		/// AddMarkerInternal but without raster rows, then overwrites the point at index.
		/// </summary>
		public void SetMarkerPosition(int markerID, int index, long timestamp, long y, bool converted=false)
		{
			if (!(markers.ContainsKey(markerID) && markers[markerID] is TimeStampMarkerEntity))
				return;

			double chartX = timestamp * fastLine.Settings.XAxisUnitFactor;

			double chartY = 0;
			if (!converted)
			{
				long convFactor = 1;
				// to not lose precision on binary channels, convert all values separately
				foreach (var channelID in markers[markerID].SourceChannels)
				{
					if (fastLine.Traces.ContainsKey(channelID))
					{
						convFactor = fastLine.Settings.SettingsTrace[channelID].ConversionFactor;
						break;
					}
				}
				chartY = (double)y * convFactor * fastLine.Settings.YAxisUnitFactor;
			}
			else
			{
				chartY = y * fastLine.Settings.YAxisUnitFactor;
			}
			((TimeStampMarkerEntity)markers[markerID]).SetMarkerPosition(index, chartX, chartY);
		}

		/// <summary>
		/// Clamps to 0..100, so 150 becomes 100 and -5 becomes 0.
		/// </summary>
		public void SetMarkerEntityTransparency(int markerID, int transparency)
		{
			if (markers.ContainsKey(markerID))
			{
				transparency = Math.Max(0, transparency);
				transparency = Math.Min(100, transparency);
				markers[markerID].Series.Transparency = transparency;
			}
		}

		public void SetMarkerEntityVisible(int markerID, bool visible)
		{
			if (markers.ContainsKey(markerID))
			{
				paintRemoveMutex.WaitOne();
				markers[markerID].Series.Visible = visible;
				paintRemoveMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Only acts in raster style. Since the Y value is the row index in the current sequence,
		/// adding or removing a trace shifts rows, and every point of each mapped marker is reset
		/// to its trace's new row. A trace that is no longer in the sequence moves its markers to
		/// 0.
		/// </summary>
		internal void HandleRasterTraceAddOrRemove()
		{
			if (fastLine.Style == FastLine.enStyle.Raster)
			{
				List<int> sequence = new List<int>(((RasterTrace)fastLine.Traces).TraceSequence);
				foreach (KeyValuePair<int, int> pair in markerIdToTraceId)
				{
					double chartY = 0;
					if (sequence.Contains(pair.Value))
					{
						chartY = sequence.IndexOf(pair.Value);
						chartY += ((SettingsRasterTrace)fastLine.Settings).TraceDistance / 2;
					}
					markers[pair.Key].Series.YValues.Value = Array.ConvertAll(markers[pair.Key].Series.YValues.Value, x => { return chartY; });
				}
			}
		}
	}
}
