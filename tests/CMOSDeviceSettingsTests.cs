/*
 * Round-trips the CMOS device settings classes through XML, templates and row arrays, and checks
 * the values derived from them. Xml and Reader are shared helpers that the GUI tests also use: a
 * settings object's Write fills an in-memory writer, and the text is read back with whitespace
 * ignored. The chip test checks sensor geometry and ROI indexing. The data-source test checks
 * channel and ROI selection, how the tick spreads and how version 1 files are read. The
 * calibration test checks derived values, including zero inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Branelor.CMOS.DeviceSettings;
using Branelor.DataStream;
using Xunit;

namespace Branelor.Tests
{
  public class CMOSDeviceSettingsTests
  {
    /// <summary>
    /// Runs the write callback against a writer over a StringBuilder. Disposing the writer flushes
    /// it, so the text is read only after the using block.
    /// </summary>
    internal static string Xml(Action<XmlWriter> write)
    {
      var text = new StringBuilder();
      using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
      {
        write(writer);
      }
      return text.ToString();
    }

    internal static XmlReader Reader(string xml)
    {
      // IgnoreWhitespace keeps the indentation written by Xml from reaching the Read methods as
      // text nodes.
      return XmlReader.Create(new StringReader(xml), new XmlReaderSettings { IgnoreWhitespace = true });
    }

    [Fact]
    public void SettingsCMOSMea_ChipFramesSitesAndRoundTrips()
    {
      var mea = new SettingsCMOSMea();
      // Reset sets chip type, name and serial number; for nMos32 the assertions expect a 65 x 65
      // sensor grid and a 32 x 32 stimulation grid.
      mea.Reset(enChipType.nMos32, "chip", "SN-7");
      mea.Layout = "layout A";
      mea.GateVoltage = -5;

      Assert.Equal(65, mea.SensorFrame.Width);
      Assert.Equal(65, mea.SensorFrame.Height);
      Assert.Equal(32, mea.StimulationFrame.Width);
      Assert.Equal(65 * 65, mea.SensorSiteInfos.Count);
      Assert.Equal(32 * 32, mea.StimulusSiteInfos.Count);
      // Sensor at grid column 3, row 2. Its ID is expected to be 2 * 65 + 2 and its X coordinate
      // 64, while GridX gives back column 3.
      var site = mea.GetSensorInfo(3, 2);
      Assert.Equal(2 * 65 + 2, site.ID);
      Assert.Equal(64, site.X);
      Assert.Equal(3, mea.GetSensorInfo(site.ID).GridX);
      // Frame arguments are left, top, right and bottom, so this ROI spans columns 3 to 5 and rows
      // 2 to 4.
      var roi = new Frame(3, 2, 5, 4);
      Assert.True(mea.Contains(roi, site.ID));
      Assert.False(mea.Contains(roi, mea.GetSensorInfo(6, 2).ID));
      Assert.Equal(0, mea.GetFrameDataIndex(roi, site.ID));
      // Data inside a frame is indexed column by column. Sensor (4, 4) is column 1, row 2 of a
      // 3-row frame: (4 - 3) * 3 + (4 - 2) = 5.
      Assert.Equal(1 * 3 + 2, mea.GetFrameDataIndex(roi, mea.GetSensorInfo(4, 4).ID));
      // A sensor outside the frame gives -1.
      Assert.Equal(-1, mea.GetFrameDataIndex(roi, mea.GetSensorInfo(1, 1).ID));

      var back = new SettingsCMOSMea();
      back.Read(Reader(Xml(mea.Write)));
      Assert.Equal(new object[] { enChipType.nMos32, "chip", "SN-7", "layout A", -5, 65 * 65 },
        new object[] { back.Type, back.ChipName, back.SerialNumber, back.Layout, back.GateVoltage, back.SensorSiteInfos.Count });

      var template = new SettingsCMOSMea();
      template.Reset(enChipType.nMos16, "other", "SN-8");
      // A template read keeps the target's own chip type and name (nMos16, "other") but takes the
      // gate voltage. Sensor positions follow the nMos16 chip, so column 2 has X 16.
      template.ReadTemplate(Reader(Xml(mea.WriteTemplate)));
      Assert.Equal(new object[] { enChipType.nMos16, "other", -5 }, new object[] { template.Type, template.ChipName, template.GateVoltage });
      Assert.Equal(16, template.GetSensorInfo(2, 1).X);
      // Reset from another settings object takes its type, name, layout and voltage.
      template.Reset(mea);
      Assert.Equal(new object[] { enChipType.nMos32, "chip", "layout A", -5 }, new object[] { template.Type, template.ChipName, template.Layout, template.GateVoltage });

      var row = new SettingsCMOSMea();
      // The row form round-trips through ToArray and ToObject with version 1; GetH5DataType
      // describes its 12 fields.
      row.ToObject(mea.ToArray(), 1);
      Assert.Equal(new object[] { enChipType.nMos32, "chip", "SN-7", "layout A", -5, mea.SensorSourceDrainVoltage },
        new object[] { row.Type, row.ChipName, row.SerialNumber, row.Layout, row.GateVoltage, row.SensorSourceDrainVoltage });
      Assert.Equal(12, mea.GetH5DataType().Count);

      // A row from default settings reads back as an Unknown chip with empty strings, not nulls.
      row.ToObject(new SettingsCMOSMea().ToArray(), 1);
      Assert.Equal(new object[] { enChipType.Unknown, "", "" }, new object[] { row.Type, row.ChipName, row.Layout });
    }

    /// <summary>
    /// Three channels in each input stream, then a 65 x 65 nMos32 chip. The frame output stream
    /// then holds one entity, ID 1, over the whole chip.
    /// </summary>
    static SettingsDataSource Source()
    {
      var source = new SettingsDataSource();
      for (int id = 1; id <= 3; id++)
      {
        source.InputStreamAuxiliary.Entities.Add(new InfoChannel { ID = id, Label = "Aux " + id });
        source.InputStreamDigital.Entities.Add(new InfoChannel { ID = id, Label = "Dig " + id });
        source.InputStreamCurrent.Entities.Add(new InfoChannel { ID = id });
        source.InputStreamTemperature.Entities.Add(new InfoChannel { ID = id });
        source.InputStreamStgSideband.Entities.Add(new InfoChannel { ID = id });
        source.InputStreamStgWaveform.Entities.Add(new InfoChannel { ID = id });
      }
      source.ResetChip(enChipType.nMos32, new Frame(1, 1, 65, 65));
      return source;
    }

    [Fact]
    public void SettingsDataSource_SelectionFactorsTickAndXml()
    {
      var source = Source();
      Assert.Equal(new[] { 1 }, source.OutputStreamFrame.Entities.GetIDs());
      Assert.Equal(65, source.OutputStreamFrame.Entities[1].Frame.Width);

      var factors = new long[65, 65];
      // Factors are indexed [x - 1, y - 1], so this is sensor (5, 10), the top-left sensor of ROI
      // 2.
      factors[4, 9] = 250;
      source.SetConversionFactors(factors);
      // The ROIs become entities 2 and 3 and replace the whole-chip entity 1, as the reloaded IDs
      // show; labels are "ROI " plus the ID.
      source.SelectROIs(new Dictionary<int, Frame> { { 2, new Frame(5, 10, 8, 12) }, { 3, new Frame(30, 30, 31, 31) } });
      var roi = source.OutputStreamFrame.Entities[2];
      Assert.Equal("ROI 2", roi.Label);
      // The ROI gives the chip's factor both by chip coordinate and by its own index [0, 0].
      Assert.Equal(250, roi.GetSensorConversionFactor(5, 10));
      Assert.Equal(250, roi.SensorConversionFactors[0, 0]);
      Assert.Equal(new Frame(1, 1, 65, 65).Width, roi.ReferenceFrame.Width);

      // Each Select call replaces the earlier selection rather than adding to it: auxiliary 1 and
      // 3 later becomes just 3.
      source.SelectAuxiliaryChannels(new List<int> { 1, 3 });
      source.SelectDigitalChannels(new List<int> { 2 });
      source.SelectStgSidebandChannel(2);
      source.SelectStgWaveformChannels(new List<int> { 1, 2 });
      // Removal leaves waveform channel 2 of the two selected.
      source.RemoveStgWaveformChannel(1);
      source.SelectAuxiliaryChannels(new List<int> { 3 });
      Assert.Equal(new[] { 3 }, source.OutputStreamAuxiliary.Entities.GetIDs());
      Assert.Equal(new[] { 2 }, source.OutputStreamStgWaveform.Entities.GetIDs());

      int ticks = 0;
      source.EvtTick += e => ticks++;
      // The expected Tick of 40 equals 1,000,000 / 25,000. EvtTick fires once, and the ROI and the
      // input channels take the new tick too.
      source.SampleRate = 25000;
      Assert.Equal(40, source.Tick);
      Assert.Equal(1, ticks);
      Assert.Equal(40, roi.Tick);
      Assert.Equal(40, source.InputStreamAuxiliary.Entities[1].Tick);

      // Sets every sensor's factor to 7, overwriting the 250 set above.
      source.ResetConversionFactors(7);
      Assert.Equal(7, roi.GetSensorConversionFactor(6, 11));

      var xml = Xml(source.Write);
      var back = new SettingsDataSource();
      back.Read(Reader(xml));
      Assert.Equal(40, back.Tick);
      Assert.Equal(enSourceType.Simulator, back.SourceType);
      // Reloaded entity IDs are sorted before comparing, so the check does not depend on the order
      // they come back in.
      Assert.Equal(new[] { 2, 3 }, back.OutputStreamFrame.Entities.GetIDs().OrderBy(i => i));
      var roiBack = back.OutputStreamFrame.Entities[2];
      Assert.Equal(new[] { 5, 10, 8, 12 }, new[] { roiBack.Frame.Left, roiBack.Frame.Top, roiBack.Frame.Right, roiBack.Frame.Bottom });
      Assert.Equal(7, roiBack.GetSensorConversionFactor(8, 12));
      Assert.Equal(enUnit.enVolt, roiBack.Unit.Type);
      Assert.Equal(-9, roiBack.Unit.Exponent);
      Assert.Equal(enRawDataType.Int16, roiBack.RawDataType);
      // The frame stream settings themselves survive the round trip unchanged.
      Assert.Equal(source.OutputStreamFrame.Stream, back.OutputStreamFrame.Stream);
      Assert.Equal(new[] { 3 }, back.OutputStreamAuxiliary.Entities.GetIDs());
      Assert.Equal("Aux 3", back.OutputStreamAuxiliary.Entities[3].Label);
      Assert.Equal(new[] { 2 }, back.OutputStreamStgSideband.Entities.GetIDs());
      Assert.Equal(new[] { 2 }, back.OutputStreamStgWaveform.Entities.GetIDs());

      // a template restores the selection on a source with its own chip and channels
      var other = Source();
      // ReadTemplate keeps this source's chip and channel lists but takes the ROI and channel
      // selections and the tick from the file.
      other.ReadTemplate(Reader(xml));
      Assert.Equal(new[] { 2, 3 }, other.OutputStreamFrame.Entities.GetIDs().OrderBy(i => i));
      Assert.Equal(12, other.OutputStreamFrame.Entities[2].Frame.Bottom);
      Assert.Equal(new[] { 2 }, other.OutputStreamDigital.Entities.GetIDs());
      Assert.Equal(40, other.Tick);

      // a version 1 file holds six output streams and no waveform selection
      var v1 = XDocument.Parse(xml);
      // Makes the file version 1 by setting the attribute to 1 and removing the last output stream
      // element, the waveform one.
      v1.Root.SetAttributeValue("Version", 1);
      v1.Root.Element("OutputStreams").Elements().Last().Remove();
      // Read and ReadTemplate both accept the shortened file: the other selections still load, and
      // the waveform selection comes back empty instead of keeping its earlier state.
      back.Read(Reader(v1.ToString()));
      Assert.Equal(new[] { 3 }, back.OutputStreamAuxiliary.Entities.GetIDs());
      Assert.Empty(back.OutputStreamStgWaveform.Entities.GetIDs());
      other.ReadTemplate(Reader(v1.ToString()));
      Assert.Equal(new[] { 2 }, other.OutputStreamDigital.Entities.GetIDs());
      Assert.Empty(other.OutputStreamStgWaveform.Entities.GetIDs());
    }

    [Fact]
    public void SettingsCalibration_PeriodeBaselineAndXml()
    {
      var calibration = new SettingsCalibration { StimulusFrequency = 70, StimulusTick = 10, StimulusPPAmplitude = 3001 };
      // Periode and StimulusBaselineShift are derived from the stimulus settings; the test pins
      // 14280 and 1500 for these inputs.
      Assert.Equal(14280, calibration.Periode);
      Assert.Equal(1500, calibration.StimulusBaselineShift);

      calibration.MeasureDuration = 12345;
      var back = new SettingsCalibration();
      back.Read(Reader(Xml(calibration.Write)));
      Assert.Equal(new object[] { 70, 10L, 3001, 12345L, calibration.MeasureWaitStart }, new object[] { back.StimulusFrequency, back.StimulusTick, back.StimulusPPAmplitude, back.MeasureDuration, back.MeasureWaitStart });

      back.StimulusFrequency = 0;
      // A zero frequency, and below a zero tick, gives -1 rather than a division by zero.
      Assert.Equal(-1, back.Periode);
      back.StimulusFrequency = 70;
      back.StimulusTick = 0;
      Assert.Equal(-1, back.Periode);
    }
  }
}
