/*
 * Drives the CMOS GUI controls on a real form: a sensor-array view with its map field, legend and
 * toolbar, the ROI settings and dialog, the video creator, and the map and video settings. Each
 * test runs inside Gui.Run and builds the view with NewView. Mouse input reaches the field by
 * reflection through Mouse and Drag, so pointer handling runs with no real input. Pixel checks
 * render the control with DrawToBitmap and find sensors through the sensor size s taken from the
 * field's size. The video test parses the headers and frame chunks of the written AVI file
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Branelor.CMOS.GuiTools;
using Branelor.CMOS.Tools;
using Xunit;
using static BranelorVideoCreator.VideoCreatorSettings;

namespace Branelor.Tests
{
  public class CMOSGuiToolsTests
  {
    // A 600 x 480 form: the map field is at most 520 x 445 px, so each sensor is
    // s = min(width, height) / 65 px square and sensor (x, y) starts at pixel ((x-1)s, (y-1)s).
    static Form NewView(out SensorArrayView view, out MeaField field)
    {
      // Show and DoEvents let the form lay out its controls, so the field has its final size
      // before any test reads it.
      var form = new Form { ClientSize = new Size(600, 480), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
      view = new SensorArrayView();
      form.Controls.Add(view);
      form.Show();
      Application.DoEvents();
      field = Find<MeaFieldView>(view).MeaField;
      return form;
    }

    /// <summary>
    /// Depth-first search of the control tree that returns the first control of type T found, or
    /// null.
    /// </summary>
    static T Find<T>(Control c) where T : Control
    {
      foreach (Control child in c.Controls)
      {
        var hit = child as T ?? Find<T>(child);
        if (hit != null)
          return hit;
      }
      return null;
    }

    /// <summary>
    /// The division is an integer one, so a strip of pixels may remain right of or below the last
    /// sensor.
    /// </summary>
    static int SensorSize(MeaField f) { return Math.Min(f.Width, f.Height) / 65; }

    // Hands mouse input to the field as WinForms would.
    static void Mouse(MeaField f, string what, int x, int y)
    {
      // Calls the field's non-public OnMouseDown, OnMouseMove or OnMouseUp by name. A move carries
      // no button; a press or release carries the left button, one click and no wheel delta.
      typeof(MeaField).GetMethod("OnMouse" + what, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
        .Invoke(f, new object[] { new MouseEventArgs(what == "Move" ? MouseButtons.None : MouseButtons.Left, 1, x, y, 0) });
    }

    /// <summary>
    /// A press, one move and a release; with equal start and end points it acts as a click.
    /// </summary>
    static void Drag(MeaField f, int x0, int y0, int x1, int y1)
    {
      Mouse(f, "Down", x0, y0);
      Mouse(f, "Move", x1, y1);
      Mouse(f, "Up", x1, y1);
    }

    static Bitmap Shot(Control c)
    {
      var bmp = new Bitmap(c.Width, c.Height);
      // Renders into a bitmap of the control's own size, so bitmap coordinates match the control's
      // client area.
      c.DrawToBitmap(bmp, new Rectangle(0, 0, c.Width, c.Height));
      return bmp;
    }

    // The colour at (x, y) or at one of its eight neighbours (pen widths straddle the edge).
    static bool Near(Bitmap b, int x, int y, Color c)
    {
      // The search covers a 3 x 3 square, so the point must lie at least one pixel inside the
      // bitmap.
      for (int dx = -1; dx <= 1; dx++)
        for (int dy = -1; dy <= 1; dy++)
          if (b.GetPixel(x + dx, y + dy).ToArgb() == c.ToArgb())
            return true;
      return false;
    }

    /// <summary>
    /// Reduces a ROI to left, top, width and height for array comparisons.
    /// </summary>
    static int[] Box(Roi r) { return new[] { r.Left, r.Top, r.Width, r.Height }; }

    static string[] VisibleItems(SensorArrayView view)
    {
      // Names of the visible toolbar items, separators left out, in toolbar order.
      return Find<ToolStrip>(view).Items.Cast<ToolStripItem>().Where(i => i.Visible && !(i is ToolStripSeparator)).Select(i => i.Name).ToArray();
    }

    [Fact]
    public void SensorArrayView_ShowsMapLegendRoisAndToolbarGroups()
    {
      Gui.Run(() =>
      {
        SensorArrayView view;
        MeaField field;
        using (NewView(out view, out field))
        {
          // By default only the electrode position label shows; the ROI and range groups appear
          // once their properties are set.
          Assert.Equal(new[] { "toolStripLabelCurrentElectrodePosition" }, VisibleItems(view));
          view.ToolStripRoiVisible = true;
          view.ToolStripRangeVisible = true;
          Assert.Equal(new[] { "toolStripLabelCurrentElectrodePosition", "toolStripLabelROICursor", "toolStripButtonAddROICursor", "toolStripButtonSetROICursor",
            "toolStripButtonRemoveROICursor", "toolStripLabelRange", "toolStripNumericUpDownColorMapMinMax", "toolStripLabelColorMapScaleUnit" }, VisibleItems(view));

          view.SetChipRegion(new Roi(1, 1, 65, 65));
          // Each map pixel is coloured by its coordinates, so a pixel drawn at the wrong sensor
          // shows up as a different colour.
          var map = new Bitmap(65, 65);
          for (int x = 0; x < 65; x++)
            for (int y = 0; y < 65; y++)
              map.SetPixel(x, y, Color.FromArgb(x * 3, 100, y * 3));
          view.SetMap(map, true);
          view.SetLegend("-5 uV", "5 uV", new List<Color> { Color.Blue, Color.Red });
          view.SetLegendVisible(true);
          view.SetDefaultRoi();
          int s = SensorSize(field);
          Assert.True(s >= 2);

          // Map pixel (39, 19) is sensor (40, 20), whose centre is at 39s + s / 2. Pixel 9s is the
          // left edge of sensor 10, and 11s lies inside rows 10 to 13 of the default ROI.
          using (var b = Shot(field))
          {
            // map sensor (40, 20), the default trace ROI (10, 10, 4, 4) framed in black
            Assert.Equal(map.GetPixel(39, 19).ToArgb(), b.GetPixel(39 * s + s / 2, 19 * s + s / 2).ToArgb());
            Assert.True(Near(b, 9 * s, 11 * s, Color.Black));
          }
          var legend = Find<ColorMapLegend>(view);
          Assert.True(legend.Visible);
          using (var b = Shot(legend))
          {
            // The last legend colour, red, is drawn at the top and the first, blue, at the bottom.
            Assert.Equal(Color.Red.ToArgb(), b.GetPixel(legend.Width / 2, legend.Height / 4).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(legend.Width / 2, legend.Height * 3 / 4).ToArgb());
          }

          // SetRois replaces the default ROI, so the next picture has no black at its edge.
          view.SetRois(new[] { Tuple.Create(SettingsRoi.enRoiType.TraceRoi, new Roi(20, 20, 4, 4)),
            Tuple.Create(SettingsRoi.enRoiType.SensorSelectionRoi, new Roi(40, 40, 10, 5)) });
          Assert.Equal(new[] { new[] { 20, 20, 4, 4 }, new[] { 40, 40, 10, 5 } }, view.Rois.Select(Box).ToArray());
          // Inside the selection ROI, columns 40 to 49 and rows 40 to 44, sensor (45, 42) must
          // differ from its map pixel (44, 41).
          using (var b = Shot(field))
          {
            Assert.False(Near(b, 9 * s, 11 * s, Color.Black));
            // The trace ROI's left edge is at column 20, checked at row 22.
            Assert.True(Near(b, 19 * s, 21 * s, Color.Black));
            // The selection ROI's top edge on row 40 lies at 39s; some pixel along its 10 sensors
            // must be blue.
            Assert.Contains(Enumerable.Range(39 * s, 10 * s), x => Near(b, x, 39 * s, Color.Blue));
            // the selection ROI is filled with translucent light blue over the map
            Assert.NotEqual(map.GetPixel(44, 41).ToArgb(), b.GetPixel(44 * s + s / 2, 41 * s + s / 2).ToArgb());
          }
          view.SetLegendVisible(false);
          Assert.False(legend.Visible);

          // a map smaller than the chip region is stretched over all of it
          var small = new Bitmap(13, 13);
          using (var g = Graphics.FromImage(small))
            g.Clear(Color.Green);
          view.SetMap(small, true);
          // Drawn at one pixel per sensor, the 13 x 13 map would cover only the first 13 sensors,
          // so green at sensor (60, 60) shows that it fills the region.
          using (var b = Shot(field))
            Assert.Equal(Color.Green.ToArgb(), b.GetPixel(59 * s + s / 2, 59 * s + s / 2).ToArgb());

          // the range is set in colour-map units (mV here, the signal in uV); a value that
          // scales below the spinner's minimum of 1 is dropped
          var ranges = new List<decimal>();
          view.EvtColorMapMinMax += e => ranges.Add(e.MinMax);
          view.SignalUnit = new Branelor.DataStream.Unit(Branelor.DataStream.enUnit.Volt, -6);
          view.ColorMapUnit = new Branelor.DataStream.Unit(Branelor.DataStream.enUnit.Volt, -3);
          // 5000 uV is 5 mV and is reported.
          view.SetToolStripColorMapMax(5000);
          // 500 uV is 0.5 mV, below the spinner minimum of 1, so no event is raised.
          view.SetToolStripColorMapMax(500);
          Assert.Equal(new[] { 5m }, ranges.ToArray());
        }
      });
    }

    [Fact]
    public void MeaField_RoiCursorsFollowTheSelectionModes()
    {
      Gui.Run(() =>
      {
        SensorArrayView view;
        MeaField field;
        using (NewView(out view, out field))
        {
          int s = SensorSize(field);
          // Centre pixel of a sensor on either axis.
          Func<int, int> px = sensor => (sensor - 1) * s + s / 2;
          var added = new List<int[]>();
          var removed = new List<int>();
          var moved = new List<int[]>();
          view.EvtRoiCursorAdd += e => added.Add(Box(e.SensorRegion));
          view.EvtRoiCursorRemove += e => removed.Add(e.ID);
          // Each move records the previous region and then the new one, eight numbers in all.
          view.EvtRoiCursorPos += e => moved.Add(Box(e.PreviousSensorRegion).Concat(Box(e.NewSensorRegion)).ToArray());

          // MultipleSensors: a drag from sensor (5, 6) to sensor (8, 9) adds a 4 x 4 trace ROI
          view.RoiSelectionMode = MeaField.enSelectionMode.MultipleSensors;
          // Sensors 5 to 8 and 6 to 9, both ends included, give 4 x 4. After one ROI is added the
          // mode falls back to Off.
          Drag(field, px(5), px(6), px(8), px(9));
          Assert.Equal(new[] { new[] { 5, 6, 4, 4 } }, added.ToArray());
          Assert.Equal(MeaField.enSelectionMode.Off, field.SelectionMode);

          // SingleSensors: a click adds a one-sensor ROI, a second click on it removes it
          view.RoiSelectionMode = MeaField.enSelectionMode.SingleSensors;
          // Press and release on one sensor add a 1 x 1 ROI at (30, 20), which becomes ROI 2.
          Drag(field, px(30), px(20), px(30), px(20));
          Assert.Equal(new[] { 30, 20, 1, 1 }, added[1]);
          Assert.Equal(2, view.SettingsRois.GetRoiIDs().Count);
          // A second click on the same sensor removes ROI 2 and leaves ROI 1.
          Drag(field, px(30), px(20), px(30), px(20));
          Assert.Equal(new[] { 2 }, removed.ToArray());
          Assert.Equal(new[] { 1 }, view.SettingsRois.GetRoiIDs().ToArray());

          // Off: moving the mouse with no button held leaves the ROI where it is; dragging its
          // inside three sensors right moves it
          view.RoiSelectionMode = MeaField.enSelectionMode.Off;
          // No button is held, so the move does not drag ROI 1, which spans columns 5 to 8 and
          // rows 6 to 9.
          Mouse(field, "Move", px(40), px(40));
          Assert.Equal(new[] { 5, 6, 4, 4 }, Box(view.SettingsRois.GetRoi(1).SensorRegion));
          // The press at pixel (6s, 7s) is the corner of sensor (7, 8), inside the ROI. The
          // release at 9s + 1 is inside sensor 10, so the ROI moves three columns, left 5 to 8,
          // with one position event.
          Drag(field, 6 * s, 7 * s, 9 * s + 1, 7 * s);
          Assert.Equal(new[] { new[] { 5, 6, 4, 4, 8, 6, 4, 4 } }, moved.ToArray());
          Assert.Equal(new[] { 8, 6, 4, 4 }, Box(view.SettingsRois.GetRoi(1).SensorRegion));
          // a click on its left border without a drag ends there: later moves and clicks leave it
          Drag(field, 7 * s, px(7), 7 * s, px(7));
          Mouse(field, "Move", px(2), px(7));
          Drag(field, px(60), px(60), px(60), px(60));
          // The earlier press at 7s hit the left edge of sensor 8, now the ROI's left column.
          // Neither that click, the move to column 2 nor the click at (60, 60) changed the region.
          Assert.Equal(new[] { 8, 6, 4, 4 }, Box(view.SettingsRois.GetRoi(1).SensorRegion));

          // SensorArray (toolbar button): a drag selects the sensor array region
          view.ToolStripSensorSelectionVisible = true;
          // Clicking this button enters SensorArray mode.
          Find<ToolStrip>(view).Items["toolStripButtonSensorSelect"].PerformClick();
          // Columns 20 to 50 and rows 30 to 40, both ends included: width 31, height 11.
          Drag(field, px(20), px(30), px(50), px(40));
          var selection = view.SettingsRois.GetRoiIDs().Select(view.SettingsRois.GetRoi).Single(r => r.RoiType == SettingsRoi.enRoiType.SensorSelectionRoi);
          Assert.Equal(new[] { 20, 30, 31, 11 }, Box(selection.SensorRegion));

          // after all ROIs are removed, "select all" adds a selection of the whole chip region
          view.RemoveRois();
          // With no ROIs left, select all adds one selection ROI over the whole chip region, 1 to
          // 65 on both axes.
          Find<ToolStrip>(view).Items["toolStripButtonSensorSelectAll"].PerformClick();
          selection = view.SettingsRois.GetRoi(view.SettingsRois.GetRoiIDs().Single());
          Assert.Equal(SettingsRoi.enRoiType.SensorSelectionRoi, selection.RoiType);
          Assert.Equal(new[] { 1, 1, 65, 65 }, Box(selection.SensorRegion));
        }
      });
    }

    [Fact]
    public void MeaField_DragUpOrLeftCoversThePressedAndThePointersSensor()
    {
      Gui.Run(() =>
      {
        SensorArrayView view;
        MeaField field;
        using (NewView(out view, out field))
        {
          int s = SensorSize(field);
          Func<int, int> px = sensor => (sensor - 1) * s + s / 2;
          var added = new List<int[]>();
          view.EvtRoiCursorAdd += e => added.Add(Box(e.SensorRegion));
          view.RoiSelectionMode = MeaField.enSelectionMode.MultipleSensors;
          // Up and left from (30, 30) to (25, 20), the ROI spans from the pointer's sensor to the
          // pressed one, both included: 30 - 25 + 1 = 6 wide and 30 - 20 + 1 = 11 high.
          Drag(field, px(30), px(30), px(25), px(20));
          // Set again because adding the first ROI returned the field to Off.
          view.RoiSelectionMode = MeaField.enSelectionMode.MultipleSensors;
          // A one-sensor step up and left still gives 2 x 2, covering both sensors.
          Drag(field, px(40), px(50), px(39), px(49));
          Assert.Equal(new[] { new[] { 25, 20, 6, 11 }, new[] { 39, 49, 2, 2 } }, added.ToArray());
        }
      });
    }

    [Fact]
    public void MeaField_ARoiChangedThroughItsSettingsIsReportedAsThatRoi()
    {
      Gui.Run(() =>
      {
        SensorArrayView view;
        MeaField field;
        using (NewView(out view, out field))
        {
          view.SettingsRois.AddRoi(SettingsRoi.enRoiType.TraceRoi, new Roi(5, 5, 2, 2));
          view.SettingsRois.AddRoi(SettingsRoi.enRoiType.TraceRoi, new Roi(20, 20, 3, 3));
          // The ROI added last becomes the field's selected cursor.
          Assert.Equal(2, field.SelectedROICursorID);
          var events = new List<string>();
          field.EvtROICursorPos += e => events.Add("pos " + e.ID + ": " + string.Join(",", Box(e.SensorRegion)));
          field.EvtROICursorSize += e => events.Add("size " + e.ID + ": " + string.Join(",", Box(e.SensorRegion)));
          // ROI 1's region changes through its settings while ROI 2 is selected, and both events
          // carry ID 1: first a move to the new place at the old 2 x 2 size, then the resize.
          view.SettingsRois.GetRoi(1).SensorRegion = new Roi(8, 9, 4, 3);
          Assert.Equal(new[] { "pos 1: 8,9,2,2", "size 1: 8,9,4,3" }, events.ToArray());
        }
      });
    }

    [Fact]
    public void SettingsRois_RaiseEventsAndRoundTripXml()
    {
      Gui.Run(() =>
      {
        var rois = new SettingsRois();
        var log = new List<string>();
        rois.EvtRoiAdded += e => log.Add("add " + e.Settings.RoiID);
        rois.EvtRoiRemoved += e => log.Add("remove " + e.Settings.RoiID);
        rois.EvtRoiChanged += e => log.Add("change " + e.Settings.RoiID);
        rois.EvtSetRois += e => log.Add("set " + string.Join(",", e.Settings.Keys.OrderBy(i => i)));
        rois.EvtRemoveRois += e => log.Add("removeAll " + string.Join(",", e.IDs.OrderBy(i => i)));

        rois.AddRoi(SettingsRoi.enRoiType.TraceRoi, new Roi(3, 4, 5, 6));
        rois.AddRoi(SettingsRoi.enRoiType.TraceRoi, new Roi(7, 8, 2, 2));
        rois.RemoveRoi(1);
        rois.AddRoi(SettingsRoi.enRoiType.TraceRoi, new Roi(1, 1, 1, 1));
        rois.GetRoi(2).Color = Color.Green;
        rois.SetRois(new[] { Tuple.Create(SettingsRoi.enRoiType.TraceRoi, new Roi(10, 11, 3, 2)),
          Tuple.Create(SettingsRoi.enRoiType.SensorSelectionRoi, new Roi(20, 21, 4, 4)) });
        rois.GetRoi(2).Color = Color.Red;
        rois.GetRoi(2).ShowCrossHairLines = false;
        // ID 1 is used again after its removal, and a colour change raises one change event.
        // SetRois first removes all ROIs, then reports the new set, numbered from 1 again.
        Assert.Equal(new[] { "add 1", "add 2", "remove 1", "add 1", "change 2", "removeAll 1,2", "set 1,2", "change 2", "change 2" }, log.ToArray());

        var back = new SettingsRois();
        back.Read(CMOSDeviceSettingsTests.Reader(CMOSDeviceSettingsTests.Xml(rois.Write)));
        Assert.Equal(new[] { 1, 2 }, back.GetRoiIDs().OrderBy(i => i).ToArray());
        Assert.Equal(new[] { 10, 11, 3, 2 }, Box(back.GetRoi(1).SensorRegion));
        Assert.Equal(new[] { 20, 21, 4, 4 }, Box(back.GetRoi(2).SensorRegion));
        Assert.Equal(Color.Red.ToArgb(), back.GetRoi(2).Color.ToArgb());
        Assert.Equal(new[] { true, false }, new[] { back.GetRoi(1).ShowCrossHairLines, back.GetRoi(2).ShowCrossHairLines });
        // the selection ROI keeps its type, limit and style through XML and through Copy
        Func<SettingsRois, object[]> style = r => r.GetRoiIDs().OrderBy(i => i).Select(r.GetRoi)
          .SelectMany(i => new object[] { i.RoiType, i.MaxSensorsPerRoi, i.DashStyle, i.RectFillColor.ToArgb(), i.RectFillColorAlpha }).ToArray();
        // Copy duplicates the ROIs without XML; the XML copy and this copy must both keep the
        // selection ROI's style values.
        var copy = new SettingsRois();
        copy.Copy(rois);
        Assert.Equal(style(rois), style(back));
        Assert.Equal(style(rois), style(copy));

        log.Clear();
        // RemoveRois raises a single event with every ID, not one remove event per ROI.
        rois.RemoveRois();
        Assert.Equal(new[] { "removeAll 1,2" }, log.ToArray());
        Assert.Empty(rois.GetRoiIDs());

        // default ROIs each have their own region, apart from the default cursor's
        rois.SetTraceDefaultRoi();
        rois.SetTraceDefaultRoi();
        // Two default trace ROIs both start at left 10. Moving ROI 1's region in place leaves ROI
        // 2 and the default cursor at 10, so they hold no shared region object.
        rois.GetRoi(1).SensorRegion.Left = 30;
        Assert.Equal(new[] { 10, 10 }, new[] { rois.GetRoi(2).SensorRegion.Left, rois.DefaultRoiCursor.SensorRegion.Left });
      });
    }

    [Fact]
    public void DlgSetROICursor_SetsPositionAndSizeOfTheRoi()
    {
      Gui.Run(() =>
      {
        SensorArrayView view;
        MeaField field;
        using (NewView(out view, out field))
        {
          view.SetDefaultRoi();
          int id = field.SelectedROICursorID;
          var moved = new List<int[]>();
          view.EvtRoiCursorPos += e => moved.Add(Box(e.NewSensorRegion));
          view.EvtRoiCursorSize += e => moved.Add(Box(e.SensorRegion));
          Func<DlgSetROICursor, string, NumericUpDown> box = (d, name) => (NumericUpDown)d.Controls.Find(name, false).Single();

          using (var dlg = new DlgSetROICursor(view.SettingsRois.GetRoi(id)))
          {
            // The dialog is filled from the ROI; the default ROI's left is 10.
            Assert.Equal(10m, box(dlg, "numericUpDownLeft").Value);
            // ShowDialog blocks until the dialog closes, so the values are entered and OK is
            // clicked from its Shown handler.
            dlg.Shown += (o, e) =>
            {
              box(dlg, "numericUpDownLeft").Value = 30;
              box(dlg, "numericUpDownTop").Value = 12;
              box(dlg, "numericUpDownWidth").Value = 6;
              box(dlg, "numericUpDownHeight").Value = 2;
              ((Button)dlg.AcceptButton).PerformClick();
            };
            Assert.Equal(DialogResult.OK, dlg.ShowDialog());
          }
          Assert.Equal(new[] { 30, 12, 6, 2 }, Box(view.SettingsRois.GetRoi(id).SensorRegion));
          // the field moves the cursor, then sizes it
          Assert.Equal(new[] { new[] { 30, 12, 4, 4 }, new[] { 30, 12, 6, 2 } }, moved.ToArray());

          // size locked: only the position can be edited
          using (var dlg = new DlgSetROICursor(view.SettingsRois.GetRoi(id)) { EnableUISize = false })
          {
            // With EnableUISize false the width and height boxes are disabled.
            Assert.Equal(new[] { true, true, false, false }, new[] { "Left", "Top", "Width", "Height" }.Select(n => box(dlg, "numericUpDown" + n).Enabled).ToArray());
            dlg.Shown += (o, e) =>
            {
              box(dlg, "numericUpDownTop").Value = 50;
              ((Button)dlg.AcceptButton).PerformClick();
            };
            dlg.ShowDialog();
          }
          // Only top changed; left and the 6 x 2 size stay.
          Assert.Equal(new[] { 30, 50, 6, 2 }, Box(view.SettingsRois.GetRoi(id).SensorRegion));
        }
      });
    }

    [Fact]
    public void VideoCreator_WritesFramesWithMapLegendAndTimeStamp()
    {
      Gui.Run(() =>
      {
        // A unique temporary directory, deleted with its contents in finally whether the test
        // passes or fails.
        string dir = Path.Combine(Path.GetTempPath(), "guitools-" + Guid.NewGuid());
        Directory.CreateDirectory(dir);
        try
        {
          string file = Path.Combine(dir, "map.avi");
          var video = new VideoCreator();
          video.Settings.FrameSize = new Size(320, 240);
          video.SetLegend("-5", "5", new List<Color> { Color.Blue, Color.Red });
          // Prepare takes the output file before Start; after Start the creator reports Recording.
          video.Prepare(file);
          video.Start();
          Assert.Equal(VideoCreator.enState.Recording, video.State);
          var map = new Bitmap(65, 65);
          using (var g = Graphics.FromImage(map))
            g.Clear(Color.FromArgb(0, 160, 0));
          // Three copies of one green map with time stamps 1234567, 2234567 and 3234567.
          video.Add(map, 1234567);
          video.Add(map, 2234567);
          video.Add(map, 3234567);
          video.Stop();

          byte[] avi = File.ReadAllBytes(file);
          string text = Encoding.ASCII.GetString(avi);
          // In the AVI main header, after the 4-byte ID and 4-byte size, the total frame count
          // sits at +24, the width at +40 and the height at +44.
          int avih = text.IndexOf("avih");
          Assert.Equal(new[] { 3, 320, 240 }, new[] { BitConverter.ToInt32(avi, avih + 24), BitConverter.ToInt32(avi, avih + 40), BitConverter.ToInt32(avi, avih + 44) });
          // The idx1 chunk size is 3 index entries of 16 bytes.
          Assert.Equal(3 * 16, BitConverter.ToInt32(avi, text.IndexOf("idx1") + 4));

          var frames = new List<Bitmap>();
          // Each 00dc chunk in the movi list holds one compressed frame: its size follows the ID,
          // and its bytes start 8 bytes in. The next search starts past the current ID.
          for (int at = text.IndexOf("00dc", text.IndexOf("movi")); frames.Count < 3; at = text.IndexOf("00dc", at + 8))
            frames.Add(new Bitmap(new MemoryStream(avi, at + 8, BitConverter.ToInt32(avi, at + 4))));
          // scale 3 (65 sensors in 240 - 30 px for the time stamp): map at (37, 7), 195 px square,
          // the 50 px legend right of it and the time stamp below
          Func<Color, Color, bool> like = (a, b) => Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B) < 60;
          // The like check allows a total channel difference below 60, room for lossy compression.
          // (37 + 97, 7 + 97) is the centre of the 195 px map.
          Assert.True(like(Color.FromArgb(0, 160, 0), frames[0].GetPixel(37 + 97, 7 + 97)));
          // Pixel (20, 100) lies in the white margin left of the map.
          Assert.True(like(Color.White, frames[0].GetPixel(20, 100)));
          // 232 = 37 + 195, where the legend starts; 25 px in is its middle column, red near the
          // top and blue lower down.
          Assert.True(like(Color.Red, frames[0].GetPixel(232 + 25, 70)));
          Assert.True(like(Color.Blue, frames[0].GetPixel(232 + 25, 150)));
          // the time stamps (1:234:567, 2:234:567) differ in their first digit only
          Func<Bitmap, bool[]> ink = f => Enumerable.Range(0, 320 * 35).Select(i => f.GetPixel(i % 320, 205 + i / 320).GetBrightness() < 0.4f).ToArray();
          // Rows 205 to 239, below the map's bottom at 7 + 195 = 202, count as ink where
          // brightness is below 0.4.
          Assert.True(ink(frames[0]).Count(dark => dark) > 100);
          // Between 10 and 300 pixels change from one frame to the next, since only the first
          // digit of the stamp differs.
          Assert.InRange(ink(frames[0]).Zip(ink(frames[1]), (a, b) => a != b).Count(d => d), 10, 300);
        }
        finally
        {
          Directory.Delete(dir, true);
        }
      });
    }

    [Fact]
    public void MapAndVideoSettings_RoundTripXmlAndHdf5Rows()
    {
      Gui.Run(() =>
      {
        var map = new SettingsMapCreator("map");
        map.ActivityType = enActivityType.SpikeCount;
        map.SensorSize = new Size(3, 2);
        map.ColorMap = enColorMap.WhiteRed;
        map.ColorCount = 64;
        map.InvertMap = true;
        map.AutoMinMax = true;
        map.Min = -5;
        map.Max = 7;
        map.Interpolation = InterpolationMode.Bilinear;
        // Every property set above is compared after each round trip.
        Func<SettingsMapCreator, object[]> mapValues = m => new object[] { m.ActivityType, m.SensorSize, m.ColorMap, m.ColorCount, m.InvertMap, m.AutoMinMax, m.Min, m.Max, m.Interpolation };

        var xml = new SettingsMapCreator("map");
        xml.Read(CMOSDeviceSettingsTests.Reader(CMOSDeviceSettingsTests.Xml(map.Write)));
        Assert.Equal(mapValues(map), mapValues(xml));
        var row = new SettingsMapCreator("map");
        // ToObject reads the row with the version the settings object reports.
        row.ToObject(map.ToArray(), map.Version);
        Assert.Equal(mapValues(map), mapValues(row));

        var video = new SettingsVideoCreator("video");
        video.FrameSize = new Size(640, 480);
        video.InputFrameRate = 50;
        video.OutputFrameRate = 10;
        video.PlaybackSpeedFactor = 250;
        video.ShowTimestamp = false;
        Func<SettingsVideoCreator, object[]> videoValues = v => new object[] { v.Codec, v.Format, v.FrameSize, v.InputFrameRate, v.OutputFrameRate, v.PlaybackSpeedFactor, v.ShowTimestamp };
        var videoRow = new SettingsVideoCreator("video");
        videoRow.ToObject(video.ToArray(), video.Version);
        Assert.Equal(videoValues(video), videoValues(videoRow));
        // Codec and format were never set, so these are their default values, MJPEG and AVI, kept
        // through the row.
        Assert.Equal(new object[] { enCodec.MJPEG, enFormat.AVI }, videoValues(videoRow).Take(2).ToArray());
      });
    }
  }
}
