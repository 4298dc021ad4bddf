/*
 * Drives the FastLine chart control through its trace, marker, zoom and settings APIs and checks
 * the TeeChart series, axes and tools it builds underneath. The chart tests run their bodies
 * through Gui.Run and create FastLine in either the line or the raster style. User input is
 * simulated by invoking Control's protected paint and mouse handlers through reflection, and
 * painted bitmaps are inspected pixel by pixel. Data is passed in nanovolts against microsecond
 * ticks; the assertions check the conversion to axis units, trimming to the visible span, raster
 * row layout and selection bands. The last tests write settings to XML fragments and read them
 * back, checking that fields survive and axis titles follow the units.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Branelor.DataStream;
using Branelor.TChart.FastLine;
using Steema.TeeChart.Tools;
using Xunit;

namespace Branelor.Tests
{
  public class TChartFastLineTests
  {
    // The chart is driven as a user would: paint and mouse events go through the protected
    // Control methods, so TChartWithMutex and the chart below it handle them.

    static void Raise(Control c, string method, EventArgs e)
    {
      // The parameter type is the runtime type of e, so OnPaint needs a PaintEventArgs and the
      // mouse methods a MouseEventArgs; invoking the virtual method through reflection still runs
      // the override of the chart's class.
      typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
        .Invoke(c, new object[] { e });
    }

    static void Mouse(Control c, string method, int x, int y)
    {
      // A single left-button press with no wheel delta at client point (x, y).
      Raise(c, method, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
    }

    static Bitmap Paint(Control c)
    {
      // The bitmap has the control's size and the caller must dispose it; the Graphics is disposed
      // here once painting ends.
      var bmp = new Bitmap(c.Width, c.Height);
      using (var g = Graphics.FromImage(bmp))
        Raise(c, "OnPaint", new PaintEventArgs(g, c.ClientRectangle));
      return bmp;
    }

    static int CountInColumn(Bitmap bmp, int x, Color color)
    {
      int n = 0;
      // Colors are compared by ARGB because Color.Equals also compares names, so Color.Red would
      // not equal an unnamed pixel of the same value.
      for (int y = 0; y < bmp.Height; y++)
        if (bmp.GetPixel(x, y).ToArgb() == color.ToArgb()) n++;
      return n;
    }

    [Fact]
    public void LiveTraces_BlocksScrollAndAreTrimmedToTheSpan_TraceCallsTakeEffect()
    {
      Gui.Run(() =>
      {
        using (var fl = new FastLine(FastLine.enStyle.FastLine))
        {
          fl.Traces.AddTrace(1);
          fl.Traces.AddTrace(2);
          // Trace 1's samples are multiplied by 2 before display.
          fl.Traces.SetTraceConversionFactor(1, 2);
          // Seven blocks of 1 s at 100 Hz (tick 10000 µs) against the default 5 s span.
          for (int b = 0; b < 7; b++)
          {
            // Block b starts at b seconds (in µs) and holds 100 samples 10000 µs apart, so the
            // data ends at 6.99 s.
            fl.AddData(1, b * 1000000L, 10000, Enumerable.Repeat(1000.0, 100).ToArray());
            fl.AddData(2, b * 1000000L, 10000, Enumerable.Repeat(-20000.0, 100).ToArray());
          }
          var bottom = fl.tChart.Axes.Bottom;
          // With the 5 s span the axis ends at the newest sample, 6.99 s, and starts 5 s earlier
          // at 1.99 s.
          Assert.Equal(1.99, bottom.Minimum, 6);
          Assert.Equal(6.99, bottom.Maximum, 6);
          var trace1 = fl.tChart.Series[0];
          var trace2 = (Steema.TeeChart.Styles.FastLine)fl.tChart.Series[1];
          // Each trace keeps 500 points, blocks 2 to 6, so the first kept point is at 2.0 s.
          Assert.Equal(500, trace1.Count);
          Assert.Equal(2.0, trace1.XValues[0], 6);
          Assert.Equal(2.0, trace1.YValues[0], 9);   // 1000 nV x 2 in µV
          Assert.Equal(-20.0, trace2.YValues[499], 9);

          // Pixel column at 3 s, where trace 2 draws a flat line at -20 µV.
          int x = bottom.CalcXPosValue(3);
          fl.Traces.SetTraceColor(2, Color.Red);
          // A 1-pixel red line crosses the column once, width 3 gives 3 red pixels and a hidden
          // trace none; each change is checked in a fresh painted bitmap.
          using (var bmp = Paint(fl.tChart))
            Assert.Equal(1, CountInColumn(bmp, x, Color.Red));
          fl.Traces.SetTraceWidth(2, 3);
          using (var bmp = Paint(fl.tChart))
            Assert.Equal(3, CountInColumn(bmp, x, Color.Red));
          fl.Traces.SetTraceVisibility(2, false);
          using (var bmp = Paint(fl.tChart))
            Assert.Equal(0, CountInColumn(bmp, x, Color.Red));

          // The label is stored in the settings and shown as the series title.
          fl.Traces.SetTraceLabel(1, "E1");
          Assert.Equal("E1", fl.Settings.SettingsTrace[1].Label);
          Assert.Equal("E1", trace1.Title);
          // Removing a trace removes its series from the chart and its ID from GetTraceIDs.
          fl.Traces.RemoveTrace(1);
          Assert.Equal(new[] { 2 }, fl.Traces.GetTraceIDs().ToArray());
          Assert.False(fl.tChart.Series.Contains(trace1));
        }
      });
    }

    [Fact]
    public void Raster_EventsTickInTheirRows_LabelClickSelectsTheRow()
    {
      Gui.Run(() =>
      {
        using (var fl = new FastLine(FastLine.enStyle.Raster))
        {
          var settings = (SettingsRasterTrace)fl.Settings;
          settings.ShowTraceLabels = true;
          settings.SelectOnLabelClick = true;
          var raster = (RasterTrace)fl.Traces;
          foreach (int id in new[] { 7, 8, 9 })
          {
            raster.AddTrace(id);
            raster.SetTraceLabel(id, "Unit " + id);
          }
          // Trace 7 gets stamps at 1 s and 2 s, trace 8 one at 1.5 s and trace 9 none.
          raster.AddRasterTimeStamps(new Dictionary<int, List<long>> { { 7, new List<long> { 1000000, 2000000 } }, { 8, new List<long> { 1500000 } } });
          // Polls, pumping Windows messages with DoEvents, until AutoRepaint is on, for at most 5
          // s; the series are read only after that.
          Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return fl.tChart.AutoRepaint; }, 5000));

          // Three points per event: a null point, then the top and bottom of the tick in its row.
          Assert.Equal(new[] { 1 - 1e-6, 1, 1, 2 - 1e-6, 2, 2 }, fl.tChart.Series[0].XValues.Value);
          // Row i is centred at i + 0.5, each tick runs from 0.25 above to 0.25 below it, and the
          // null point sits 1 µs before the event at the row centre.
          Assert.Equal(new[] { 0.5, 0.75, 0.25, 0.5, 0.75, 0.25 }, fl.tChart.Series[0].YValues.Value);
          Assert.Equal(new[] { 1.5, 1.75, 1.25 }, fl.tChart.Series[1].YValues.Value);
          Assert.Equal(0, fl.tChart.Series[2].Count);

          var left = fl.tChart.Axes.Left;
          using (var bmp = Paint(fl.tChart))
          {
            // At 1.5 s only trace 8, in the row centred at 1.5, has a tick, so that pixel is black
            // and row 0's centre is not.
            int x = fl.tChart.Axes.Bottom.CalcXPosValue(1.5);
            Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(x, left.CalcYPosValue(1.5)).ToArgb());
            Assert.NotEqual(Color.Black.ToArgb(), bmp.GetPixel(x, left.CalcYPosValue(0.5)).ToArgb());
          }

          IReadOnlyDictionary<int, bool> selection = null;
          raster.EvtTraceSelectionChanged += e => selection = e.TraceSelection;
          int y = left.CalcYPosValue(1.5);
          // Scans the first 100 pixel columns at row 1's height for the first x where a row label
          // is hit.
          int labelX = Enumerable.Range(0, 100).First(i => left.Labels.Clicked(i, y) >= 0);
          Mouse(fl.tChart, "OnMouseDown", labelX, y);
          Mouse(fl.tChart, "OnMouseUp", labelX, y);
          // Clicking the label of the row centred at 1.5 selects trace 8 only and adds one
          // ColorBand tool.
          Assert.NotNull(selection);
          Assert.True(selection[8]);
          Assert.False(selection[7] || selection[9]);
          Assert.Single(fl.tChart.Tools.OfType<ColorBand>());
        }
      });
    }

    [Fact]
    public void Raster_RowsAndSelectionBandsMoveByTraceDistance_BatchesAreTrimmed()
    {
      Gui.Run(() =>
      {
        using (var fl = new FastLine(FastLine.enStyle.Raster))
        {
          var settings = (SettingsRasterTrace)fl.Settings;
          settings.TraceDistance = 2;   // row i centred at 2i + 1, ticks 1/3 tall
          settings.StackDirection = SettingsRasterTrace.enStackDirection.TopToBottom;
          // Only the newest 2 ticks per trace are kept.
          settings.MaximumLinesPerTrace = 2;
          settings.ShowTraceLabels = true;
          settings.SelectOnLabelClick = true;
          var raster = (RasterTrace)fl.Traces;
          raster.AddTrace(7);
          raster.SetTraceLabel(7, "Unit 7");
          raster.AddRasterTimeStamps(new Dictionary<int, List<long>> { { 7, new List<long> { 1000000, 2000000, 3000000 } } });
          Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return fl.tChart.AutoRepaint; }, 5000));
          var trace = fl.tChart.Series[0];
          Assert.Equal(6, trace.Count);   // the oldest of three ticks is trimmed
          // The first kept point is the null point of the 2 s tick.
          Assert.Equal(2 - 1e-6, trace.XValues[0], 9);

          Paint(fl.tChart).Dispose();   // lays out the row labels
          var left = fl.tChart.Axes.Left;
          // 0.5 lies inside row 0, which is centred at 1.
          int y = left.CalcYPosValue(0.5);
          int labelX = Enumerable.Range(0, 100).First(i => left.Labels.Clicked(i, y) >= 0);
          Mouse(fl.tChart, "OnMouseDown", labelX, y);
          Mouse(fl.tChart, "OnMouseUp", labelX, y);
          var band = fl.tChart.Tools.OfType<ColorBand>().Single();
          // The band covers 0.2 to 1.8, 0.8 either side of row 0's centre 1; with TopToBottom
          // stacking Start is the larger value.
          Assert.Equal((1.8, 0.2), (Math.Round(band.Start, 9), Math.Round(band.End, 9)));

          raster.AddTrace(8);      // takes row 0; trace 7 moves up to row 1
          // Trace 7's first point is now at row 1's centre 3, and the band has moved up by the
          // trace distance 2 to 2.2..3.8.
          Assert.Equal(3, trace.YValues[0], 9);
          Assert.Equal((3.8, 2.2), (Math.Round(band.Start, 9), Math.Round(band.End, 9)));
          raster.RemoveTrace(8);   // trace 7 moves back down to row 0
          Assert.Equal(1, trace.YValues[0], 9);
          // The tick top is back at 1 + 1/6, half the 1/3 tick height above the centre.
          Assert.Equal(1 + 1 / 6.0, trace.YValues[1], 9);
          Assert.Equal((1.8, 0.2), (Math.Round(band.Start, 9), Math.Round(band.End, 9)));
        }
      });
    }

    [Fact]
    public void Markers_AreAddedAndExtended_DraggingRaisesEvtMarkerDragUntilMouseUp()
    {
      Gui.Run(() =>
      {
        using (var fl = new FastLine(FastLine.enStyle.FastLine))
        {
          fl.Traces.AddTrace(1);
          // Entity 20 draws on trace 1; its markers at 1 s and 2 s with 10000 and 20000 nV show as
          // 10 and 20 µV.
          fl.Markers.AddNewMarkerEntity(20, new List<int> { 1 });
          fl.Markers.AddMarker(20, 1000000, 10000);
          fl.Markers.AddMarker(20, 2000000, 20000);
          fl.Markers.SetMarkerEntityMovable(20, true);
          // Entity 21 starts at 3 s and is extended to 4 s; the second extension to the same time
          // adds no point, so the bar keeps 3 points.
          fl.Markers.AddNewDurationEntity(21, new List<int> { 1 });
          fl.Markers.AddMarker(21, 3000000, -50000);
          fl.Markers.ExtendDuration(21, 4000000, -50000);
          fl.Markers.ExtendDuration(21, 4000000, -50000);
          Assert.Equal(new[] { 10.0, 20.0 }, fl.tChart.Series[1].YValues.Value);
          var bar = fl.tChart.Series[2];
          // The bar starts with a null point 0.5 µs before its start, then its start and end
          // points.
          Assert.Equal(new[] { 3 - 5e-7, 3, 4 }, bar.XValues.Value);
          Assert.Equal(new[] { -50.0, -50.0, -50.0 }, bar.YValues.Value);

          var events = new List<MarkerTool.MarkerDragEventArgs>();
          fl.Markers.EvtMarkerDrag += (s, e) => events.Add(e);
          var bottom = fl.tChart.Axes.Bottom;
          var left = fl.tChart.Axes.Left;
          // Presses on the second marker (2 s, 20 µV) and drags it to (2.5 s, 50 µV); the move
          // raises one unfinished drag event and the release a finished one.
          Mouse(fl.tChart, "OnMouseDown", bottom.CalcXPosValue(2), left.CalcYPosValue(20));
          Mouse(fl.tChart, "OnMouseMove", bottom.CalcXPosValue(2.5), left.CalcYPosValue(50));
          Assert.Single(events);
          Mouse(fl.tChart, "OnMouseUp", bottom.CalcXPosValue(2.5), left.CalcYPosValue(50));

          Assert.Equal(new[] { false, true }, events.Select(e => e.Finished));
          Assert.All(events, e => Assert.Equal(20, e.MarkerEntity));
          Assert.All(events, e => Assert.Equal(1, e.PointIndex));
          // Drag positions come back in ticks and nanovolts, so 2.5 s is near 2500000 and 50 µV
          // near 50000; the ranges absorb the pixel-to-value conversion.
          Assert.InRange(events[1].X, 2490000, 2510000);
          Assert.InRange(events[1].Y, 49000, 51000);
          Assert.Equal(Tuple.Create(events[1].X, events[1].Y), fl.Markers.GetMarkerPosition(20, 1));
          Assert.Equal(0, bottom.Minimum);   // the drag did not zoom
          Assert.Equal(5, bottom.Maximum);

          // Trace 1 took Black; the duration bar's automatic color is freed with it.
          fl.Markers.SetMarkerEntityColor(21);
          fl.Markers.RemoveMarkerEntity(21);
          fl.Traces.AddTrace(2);
          // Trace 2 gets Green, the color the test expects to be free next.
          Assert.Equal(Color.Green, fl.Settings.SettingsTrace[2].Color);
        }
      });
    }

    [Fact]
    public void YZoom_StepsTheUnitAndRescales_MouseZoomUndoRestoresTheView()
    {
      Gui.Run(() =>
      {
        using (var fl = new FastLine(FastLine.enStyle.FastLine))
        {
          fl.Traces.AddTrace(1);
          // Four samples 1000 µs apart swinging between -40 and 40 µV.
          fl.AddData(1, 0, 1000, new double[] { -40000, 0, 40000, 0 });
          // A color line at 30 on the left axis, checked to be rescaled along with the data.
          var line = new ColorLine { Axis = fl.tChart.Axes.Left, Value = 30 };
          fl.tChart.Tools.Add(line);
          var left = fl.tChart.Axes.Left;
          var trace = fl.tChart.Series[0];

          fl.Settings.YAxesMin = -600000;   // nV, shown as -600..600 µV
          fl.Settings.YAxesMax = 600000;
          Assert.Equal(600, left.Maximum, 9);
          // Zooming out doubles the ±600 µV range to ±1200 µV, which switches the unit to mV:
          // -1.2..1.2, the 40000 nV sample at 0.04, the line at 0.03 and a matching title.
          fl.Zoom.YZoomOut();
          Assert.Equal(-3, fl.Settings.YAxesUnit.Exponent);
          Assert.Equal(-1.2, left.Minimum, 9);
          Assert.Equal(1.2, left.Maximum, 9);
          Assert.Equal(0.04, trace.YValues[2], 9);
          Assert.Equal(0.03, line.Value, 9);
          Assert.Equal("Voltage [mV]", left.Title.Text);

          // Zooming back in returns to µV with ±600 and converts the data and title back.
          fl.Zoom.YZoomIn();
          Assert.Equal(-6, fl.Settings.YAxesUnit.Exponent);
          Assert.Equal(600, left.Maximum, 6);
          Assert.Equal(40, trace.YValues[2], 9);
          Assert.Equal("Voltage [µV]", left.Title.Text);

          // Fits the axis to the signal: its extremes are ±40 µV and the axis becomes ±44.
          fl.Zoom.YAdjustSignal();
          Assert.Equal(-44, left.Minimum, 9);
          Assert.Equal(44, left.Maximum, 9);

          var bottom = fl.tChart.Axes.Bottom;
          // Dragging from (1 s, 20 µV) down-right to (3 s, -20 µV) zooms into that rectangle, up
          // to pixel rounding.
          Mouse(fl.tChart, "OnMouseDown", bottom.CalcXPosValue(1), left.CalcYPosValue(20));
          Mouse(fl.tChart, "OnMouseMove", bottom.CalcXPosValue(3), left.CalcYPosValue(-20));
          Mouse(fl.tChart, "OnMouseUp", bottom.CalcXPosValue(3), left.CalcYPosValue(-20));
          Assert.InRange(bottom.Minimum, 0.98, 1.02);
          Assert.InRange(bottom.Maximum, 2.98, 3.02);
          Assert.InRange(left.Maximum, 19, 21);

          // Dragging up-left from (300, 300) to (200, 200) undoes the zoom, restoring the 0..5 s
          // span and the ±44 range from YAdjustSignal.
          Mouse(fl.tChart, "OnMouseDown", 300, 300);
          Mouse(fl.tChart, "OnMouseUp", 200, 200);
          Assert.Equal(0, bottom.Minimum, 9);
          Assert.Equal(5, bottom.Maximum, 9);
          Assert.Equal(-44, left.Minimum, 9);
          Assert.Equal(44, left.Maximum, 9);
        }
        using (var fl = new FastLine(FastLine.enStyle.FastLine))
        {
          // Already in the signal's unit (nV): zooming below 1 takes half a step in place of a unit change.
          fl.Settings.YAxesUnit = new Unit(enUnit.enVolt, -9);
          fl.Settings.YAxesMin = -1;
          fl.Settings.YAxesMax = 1;
          fl.Zoom.YZoomIn();
          // The unit stays nV while the ±1 range narrows to ±0.75.
          Assert.Equal(-9, fl.Settings.YAxesUnit.Exponent);
          Assert.Equal(-0.75, fl.tChart.Axes.Left.Minimum, 9);
          Assert.Equal(0.75, fl.tChart.Axes.Left.Maximum, 9);
        }
      });
    }

    [Fact]
    public void SpanSetBeforeTheData_ShowsDataFromTimeZero_OnceScrolledTheNewestStaysInView()
    {
      Gui.Run(() =>
      {
        using (var fl = new FastLine(FastLine.enStyle.FastLine))
        {
          // The span is set before any data, so the first 50 samples, 0 to 0.49 s, are shown from
          // time zero.
          fl.Settings.XAxesSpan = 1000000;   // 1 s
          fl.Traces.AddTrace(1);
          fl.AddData(1, 0, 10000, new double[50]);
          var bottom = fl.tChart.Axes.Bottom;
          Assert.Equal((0.0, 1.0), (bottom.Minimum, bottom.Maximum));

          // After data reaching 2.99 s, widening the span to 2 s keeps the newest sample at the
          // right edge: 0.99..2.99.
          fl.AddData(1, 2500000, 10000, new double[50]);
          fl.Settings.XAxesSpan = 2000000;
          Assert.Equal(0.99, bottom.Minimum, 6);
          Assert.Equal(2.99, bottom.Maximum, 6);
        }
        using (var fl = new FastLine(FastLine.enStyle.Raster))
        {
          fl.Settings.XAxesSpan = 1000000;
          var raster = (RasterTrace)fl.Traces;
          raster.AddTrace(7);
          // Stamps at 0.2 s and 0.6 s likewise leave the raster axis at 0..1 from time zero.
          raster.AddRasterTimeStamps(new Dictionary<int, List<long>> { { 7, new List<long> { 200000, 600000 } } });
          Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return fl.tChart.AutoRepaint; }, 5000));
          Assert.Equal((0.0, 1.0), (fl.tChart.Axes.Bottom.Minimum, fl.tChart.Axes.Bottom.Maximum));
        }
      });
    }

    static string Write(SettingsFastLine settings)
    {
      var sb = new StringBuilder();
      // Fragment conformance and no declaration let the settings write any number of top-level
      // nodes into the string.
      using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
        settings.Write(writer);
      return sb.ToString();
    }

    static void Read(SettingsFastLine settings, string xml)
    {
      // Reads with fragment conformance to match how Write produced the XML.
      using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }))
        settings.Read(reader);
    }

    [Fact]
    public void Settings_WriteThenReadGiveTheSameSettings_CaptionsFollowTheUnits()
    {
      Gui.Run(() =>
      {
        // Runs the round trip for both the base settings and the raster settings type.
        foreach (SettingsFastLine source in new[] { new SettingsFastLine(), new SettingsRasterTrace() })
        {
          source.ID = 4;
          source.YAxesUnit = new Unit(enUnit.enVolt, -3);
          source.XAxesUnit = new Unit(enUnit.enSecond, -3);
          source.XAxesSpan = 2000000;
          source.YAxesMin = -50000;
          source.YAxesMax = 70000;
          source.UpdateXAxes = true;
          source.SettingsTrace.Add(3, new SettingsTrace { ID = 3, Label = "E3", Color = Color.Blue, Width = 2, ConversionFactor = 7 });
          source.SettingsTrace.Add(5, new SettingsTrace { ID = 5, Label = "E5" });
          string xml = Write(source);

          // A new instance of the same runtime type, so raster fields are read too; writing it
          // again must give identical XML.
          var copy = (SettingsFastLine)Activator.CreateInstance(source.GetType());
          Read(copy, xml);
          Assert.Equal(xml, Write(copy));
          // Unit factors are compared to 12 decimal places.
          Assert.Equal(source.XAxisUnitFactor, copy.XAxisUnitFactor, 12);
          Assert.Equal(source.YAxisUnitFactor, copy.YAxisUnitFactor, 12);
          // Compared by ARGB since a color read from XML need not equal the named Color.Blue.
          Assert.Equal(Color.Blue.ToArgb(), copy.SettingsTrace[3].Color.ToArgb());
        }

        using (var fl = new FastLine(FastLine.enStyle.FastLine))
        {
          // Default titles of a new chart; reading settings with nA and ms units into the live
          // settings changes them.
          Assert.Equal("Voltage [µV]", fl.tChart.Axes.Left.Title.Text);
          Assert.Equal("Time [s]", fl.tChart.Axes.Bottom.Title.Text);
          var source = new SettingsFastLine { YAxesUnit = new Unit(enUnit.enAmpere, -9), XAxesUnit = new Unit(enUnit.enSecond, -3) };
          Read(fl.Settings, Write(source));
          Assert.Equal("Current [nA]", fl.tChart.Axes.Left.Title.Text);
          Assert.Equal("Time [ms]", fl.tChart.Axes.Bottom.Title.Text);
        }
      });
    }

    static object RasterFields(SettingsRasterTrace s)
    {
      // Gathers the raster fields into one tuple, colors as ARGB, so one Assert.Equal compares
      // them all.
      return (s.TraceDistance, s.StackDirection, s.YAxisAdjustMode, s.ShowTraceLabels, s.MaximumLinesPerTrace, s.SelectOnLabelClick,
        s.SelectedTraceLabelColor.ToArgb(), s.SelectedTraceBackColor.ToArgb(), s.SelectedTraceColorBandRatio, s.XAxesSpan);
    }

    [Fact]
    public void RasterSettings_WriteThenReadAndCopyKeepEveryField()
    {
      // Sets every field that RasterFields compares.
      var source = new SettingsRasterTrace
      {
        TraceDistance = 2.5, StackDirection = SettingsRasterTrace.enStackDirection.TopToBottom,
        YAxisAdjustMode = SettingsRasterTrace.enYAxisAdjustMode.Manual, ShowTraceLabels = true, MaximumLinesPerTrace = 77,
        SelectOnLabelClick = true, SelectedTraceLabelColor = Color.Red, SelectedTraceBackColor = Color.FromArgb(10, 20, 30),
        SelectedTraceColorBandRatio = 0.35, XAxesSpan = 3000000
      };
      var read = new SettingsRasterTrace();
      Read(read, Write(source));
      Assert.Equal(RasterFields(source), RasterFields(read));

      var copy = new SettingsRasterTrace();
      // Copy takes the values straight from source, without XML.
      copy.Copy(source);
      Assert.Equal(RasterFields(source), RasterFields(copy));
    }
  }
}
