/*
 * Drives the trace display controls in real forms and checks their output pixel by pixel. NewPanel
 * builds a two-channel panel with fixed scales so expected columns and rows follow from sample
 * times and values; later tests change span or offset and recompute them. Other tests cover
 * coordinate clamping, square-grid and tool strip centring, overlay cutout expiry and counting,
 * click routing to the channel, and settings surviving an XML round trip and Copy.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Branelor.MeaTrace;
using Xunit;

namespace Branelor.Tests
{
  public class MeaTraceTests
  {
    // Two channels side by side, each plot 200 x 200 px. 50 µs per sample and a 100 ms
    // continuous span give 10 samples per pixel column; Y runs from -1000 (bottom) to +1000 (top),
    // so a value v lands on row (1000 - v) / 10.
    static Form NewPanel(out PanelGrid panel)
    {
      // A fixed position and a 400 x 200 client area give each of the two side-by-side plots
      // exactly 200 x 200 px.
      var form = new Form { ClientSize = new Size(400, 200), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
      panel = new PanelGrid();
      form.Controls.Add(panel);
      panel.SetGridLayout(2, 1, 1, 0);
      for (int id = 0; id < 2; id++)
      {
        var p = new Plots(id);
        p.SignalTick = 50;
        p.AxisXContinuousSpan = 100000;
        p.AxisXOverlayInterval = 3000;
        p.AxisYMin = -1000;
        p.AxisYSpan = 2000;
        // ConversionFactor 2 doubles each sample before plotting, so 250 becomes 500 and is drawn
        // at row (1000 - 500) / 10 = 50.
        p.ConversionFactor = 2;
        p.Label = "Ch " + id;
        p.BackColor = Color.White;
        p.SetTrace(Color.Blue, 1);
        p.SetMarkerColor(Color.Red);
        panel.SetRelativePlotPosition(p, id, 0);
        panel.Grid.Add(id, p);
      }
      // The form is shown and the message queue pumped so layout and sizing have run before any
      // test reads bounds or pixels.
      form.Show();
      panel.Grid.SizePlots();
      Application.DoEvents();
      return form;
    }

    static Bitmap Shot(Control c)
    {
      var bmp = new Bitmap(c.Width, c.Height);
      c.DrawToBitmap(bmp, new Rectangle(0, 0, c.Width, c.Height));
      return bmp;
    }

    static bool Is(Bitmap b, int x, int y, Color c)
    {
      // Compared by ARGB value because Color equality also takes the colour's name into account.
      return b.GetPixel(x, y).ToArgb() == c.ToArgb();
    }

    static short[] Flat(int n, short v)
    {
      return Enumerable.Repeat(v, n).ToArray();
    }

    [Fact]
    public void ContinuousTracesScrollWithMarkersAndDurations()
    {
      Gui.Run(() =>
      {
        PanelGrid panel;
        using (NewPanel(out panel))
        {
          PlotRawData plot = panel.Grid[1].ContinuousPlot;
          // Channel 1 sits in the right half of the 400 px form.
          Assert.Equal(new Rectangle(200, 0, 200, 200), plot.Bounds);
          Assert.True(plot.Visible);
          // 1000 samples (100 columns) at 250, converted to 500 (row 50), then 1000 at -250 (row 150).
          plot.ExtractDisplayData(Flat(1000, 250), 0);
          // 75000 µs at 50 µs per sample is sample 1500, which falls in column 150 at 10 samples
          // per column.
          plot.NewMarker(75000);          // first sample of column 150
          // 55000 to 70000 µs are samples 1100 to 1400, so columns 110 to 140.
          plot.NewDuration(55000, 70000); // columns 110 to 140
          plot.ExtractDisplayData(Flat(1000, -250), 50000);
          using (var b = Shot(plot))
          {
            Assert.True(Is(b, 50, 50, Color.Blue));
            Assert.True(Is(b, 150, 150, Color.Blue));
            Assert.False(Is(b, 150, 50, Color.Blue));
            // Markers are expected at row 196 and duration bars at row 189; pixel 125 lies inside
            // the bar, pixel 100 has no marker.
            Assert.True(Is(b, 150, 196, Color.Red));
            Assert.True(Is(b, 125, 189, Color.Red));
            Assert.False(Is(b, 100, 196, Color.Red));
          }
          // The converted range is 250 and -250 times the factor 2.
          Assert.Equal(-500, panel.Grid[1].ConvertedYMin);
          Assert.Equal(500, panel.Grid[1].ConvertedYMax);

          // 100 more columns at 150 (row 85) push the first block out and move the marker left.
          plot.ExtractDisplayData(Flat(1000, 75), 100000);
          using (var b = Shot(plot))
          {
            Assert.False(Is(b, 50, 50, Color.Blue));
            Assert.True(Is(b, 50, 150, Color.Blue));
            Assert.True(Is(b, 150, 85, Color.Blue));
            Assert.True(Is(b, 50, 196, Color.Red));
            Assert.False(Is(b, 150, 196, Color.Red));
          }
          // The -500 block is still on screen, but the maximum drops to 150 once the 500 block has
          // scrolled away.
          Assert.Equal(150, panel.Grid[1].ConvertedYMax);
        }
      });
    }

    [Fact]
    public void DurationBarsSitWhereTheirSamplesAreDrawnWhenSamplesAreFewerThanPixels()
    {
      Gui.Run(() =>
      {
        PanelGrid panel;
        using (NewPanel(out panel))
        {
          // 5000 µs at 50 µs per sample is 100 samples across 200 px.
          panel.Grid[1].AxisXContinuousSpan = 5000;   // 100 samples over 200 px: 2 px per sample
          PlotRawData plot = panel.Grid[1].ContinuousPlot;
          plot.NewDuration(2500, 5000);                // samples 50 to 100, pixels 100 to 200
          plot.ExtractDisplayData(Flat(100, 250), 0);
          using (var b = Shot(plot))
          {
            Assert.True(Is(b, 150, 189, Color.Red));
            Assert.False(Is(b, 75, 189, Color.Red));
          }
        }
      });
    }

    [Fact]
    public void MarkersAndDurationBarsSitOnTheirColumnsBehindAnOffset()
    {
      Gui.Run(() =>
      {
        PanelGrid panel;
        using (NewPanel(out panel))
        {
          // 100 px on the left are taken by the offset, so the remaining 100 px hold 100 samples,
          // one per pixel.
          panel.Grid[1].Offset = 100;
          panel.Grid[1].AxisXContinuousSpan = 5000;   // 100 samples over the 100 px right of the offset
          PlotRawData plot = panel.Grid[1].ContinuousPlot;
          plot.NewMarker(2500);                        // column 51, pixel 151
          plot.NewDuration(1000, 2000);                // columns 20 to 40, pixels 120 to 140
          plot.ExtractDisplayData(Flat(100, 250), 0);
          using (var b = Shot(plot))
          {
            Assert.True(Is(b, 151, 196, Color.Red));
            Assert.False(Is(b, 51, 196, Color.Red));
            Assert.True(Is(b, 130, 189, Color.Red));
            Assert.False(Is(b, 30, 189, Color.Red));
          }
        }
      });
    }

    class PixelProbe : TraceCreator
    {
      /// <summary>
      /// The empty overrides let the abstract base be created alone so only its pixel mapping is
      /// exercised.
      /// </summary>
      protected override void ClearContent() { }
      protected override void ScaleY() { }
      public int Pixel(double value) { return PointToPixel(value); }
    }

    [Fact]
    public void ValuesFarOutsideTheAxisGoToTheNearEdge()
    {
      var probe = new PixelProbe();
      probe.SetSize(200, 200);
      probe.AxisYMin = -1;
      probe.AxisYSpan = 2;   // 100 px per unit
      // At 100 px per unit these inputs map about 3000000000 px away, beyond the int range;
      // results are expected clamped to ±100000000, with -3e7 going below the plot and 3e7 above
      // it.
      Assert.Equal(100000000, probe.Pixel(-3e7));
      Assert.Equal(-100000000, probe.Pixel(3e7));
    }

    [Fact]
    public void SquareGridIsCentred_VerticalToolStripItemsAreCentredOnTheHeight()
    {
      Gui.Run(() =>
      {
        PanelGrid panel;
        using (var form = NewPanel(out panel))
        {
          panel.ForceSquareGrid = true;
          form.ClientSize = new Size(300, 200);
          Application.DoEvents();
          // A 300 x 200 client area forces a 200 x 200 square grid, centred at x (300 - 200) / 2 =
          // 50.
          Assert.Equal(new Rectangle(50, 0, 200, 200), panel.Grid.Bounds);
        }
        using (var form = new Form { ClientSize = new Size(400, 200) })
        {
          var strips = new PanelToolStrip();
          form.Controls.Add(strips);
          int index = strips.AddToolStrip(DockStyle.Left, true);
          var first = new ToolStripButton("A") { AutoSize = false };
          strips.AddToolStripItem(index, first, new Size(30, 20));
          strips.AddToolStripItem(index, new ToolStripButton("B") { AutoSize = false }, new Size(30, 20));
          form.Show();
          form.ClientSize = new Size(400, 300);   // 40 px of items on a 300 px high panel
          Application.DoEvents();
          // Two 20 px items total 40 px; centring them on 300 px gives a top margin of (300 - 40)
          // / 2 = 130.
          Assert.Equal(130, first.Margin.Top);
        }
      });
    }

    [Fact]
    public void OverlayCutoutsExpireAndAreCounted()
    {
      Gui.Run(() =>
      {
        PanelGrid panel;
        using (NewPanel(out panel))
        {
          // Overlay mode hides the continuous plot and shows the overlay plot on each channel.
          panel.Grid.SetDisplayMode(MeaTraceSettings.enDisplayMode.Overlay);
          Plots ch = panel.Grid[0];
          Assert.False(ch.ContinuousPlot.Visible);
          Assert.True(ch.OverlayPlot.Visible);
          PlotOverlay plot = ch.OverlayPlot;
          plot.DisplaySampleCount = true;
          plot.OverlayBufferTime = 100000;
          // 3 ms cutouts of 60 samples, 3 px per sample, centred: x from 11 to 188.
          plot.AddDisplayData(Flat(60, 250), 0, true);
          // Both cutouts in the list share the time 50000 µs and the colour green, drawn at rows
          // 150 and 100; the single cutout above uses the trace colour blue at row 50.
          plot.AddDisplayDataList(new[] { Flat(60, -250), Flat(60, 0) }, 50000, Color.Green, true);
          Assert.Equal("n=3", plot.LabelAddOn);
          using (var b = Shot(plot))
          {
            Assert.True(Is(b, 100, 50, Color.Blue));
            Assert.True(Is(b, 100, 150, Color.Green));
            Assert.True(Is(b, 100, 100, Color.Green));
            Assert.False(Is(b, 5, 100, Color.Green));
          }
          // The first cutout is now older than the 100 ms buffer time.
          plot.SetCurrentTime(120000);
          // At 120000 µs the cutout from time 0 is older than the 100000 µs buffer and is dropped,
          // leaving two.
          Assert.Equal("n=2", plot.LabelAddOn);
          using (var b = Shot(plot))
          {
            Assert.False(Is(b, 100, 50, Color.Blue));
            Assert.True(Is(b, 100, 150, Color.Green));
          }
          plot.SetCurrentTime(200000);
          // At 200000 µs both remaining cutouts are 150000 µs old and expire, and the label shows
          // nothing rather than a zero count.
          Assert.Equal("", plot.LabelAddOn);
        }
      });
    }

    [Fact]
    public void ClickOnPlotRaisesChannelId()
    {
      Gui.Run(() =>
      {
        PanelGrid panel;
        using (NewPanel(out panel))
        {
          object sender = null;
          int chId = -1;
          panel.Grid[1].EvtMouseClick += (s, e) => { sender = s; chId = e.ChID; };
          // A left button press and release at (20, 30), delivered as the window system does.
          Control plot = panel.Grid[1].ContinuousPlot;
          // WndProc is protected, so it is called through reflection to deliver raw messages as if
          // from the window system.
          MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
          // The position word packs y into the high 16 bits and x into the low 16 bits, giving
          // (20, 30).
          IntPtr pos = (IntPtr)((30 << 16) | 20);
          foreach (int msg in new[] { 0x201, 0x202 })
            wndProc.Invoke(plot, new object[] { Message.Create(plot.Handle, msg, (IntPtr)(msg == 0x201 ? 1 : 0), pos) });
          Application.DoEvents();
          // The event must come from the channel's Plots object, not from the inner plot control
          // that received the messages.
          Assert.Same(panel.Grid[1], sender);
          Assert.Equal(1, chId);
        }
      });
    }

    [Fact]
    public void SettingsSurviveXmlAndCopy()
    {
      Gui.Run(() =>
      {
        var s = new MeaTraceSettings();
        s.SignalExponent = -6;
        s.YAxisUnit = "mV";
        s.XAxisRange = new MeaTraceSettings.AxisRange(100, 2000000);
        s.YAxisRange = new MeaTraceSettings.AxisRange(-300, 700);
        s.OverlayInterval = 5000;
        s.OverlayBufferTime = 250000;
        var sb = new StringBuilder();
        using (var w = XmlWriter.Create(sb))
          s.Write(w);
        var r = new MeaTraceSettings();
        int resets = 0;
        // Counts resets raised on the reading instance; exactly one is expected across Read.
        r.EvtReset += e => resets++;
        // As saved by a trace panel in overlay mode (DisplayMode is set only by reading).
        sb.Replace(">Continuous<", ">Overlay<");
        using (var x = XmlReader.Create(new StringReader(sb.ToString())))
          r.Read(x);
        var c = new MeaTraceSettings();
        // Copy takes every setting from the instance read back from XML, so the checks below cover
        // both the XML path and Copy.
        c.Copy(r);
        foreach (var t in new[] { r, c })
        {
          Assert.Equal(-6, t.SignalExponent);
          Assert.Equal("mV", t.YAxisUnit);
          Assert.Equal(100, t.XAxisRange.Min);
          Assert.Equal(2000000, t.XAxisRange.Max);
          Assert.Equal(-300, t.YAxisRange.Min);
          Assert.Equal(700, t.YAxisRange.Max);
          Assert.Equal(MeaTraceSettings.enDisplayMode.Overlay, t.DisplayMode);
          Assert.Equal(5000, t.OverlayInterval);
          Assert.Equal(250000, t.OverlayBufferTime);
        }
        Assert.Equal(1, resets);
        // Copy must give the copy its own AxisRange instance rather than sharing the source's.
        Assert.NotSame(r.YAxisRange, c.YAxisRange);
      });
    }
  }
}
