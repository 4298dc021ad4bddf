/*
 * Round-trip tests for the data types. A spike goes to an array and back. Spike stream info and a
 * neuron unit go to XML and back through the XML helpers of CMOSDeviceSettingsTests, and the unit
 * is also packed into an HDF5 row and unpacked. A last test checks how a peak source keeps its
 * threshold across Set, assignment and Clear. The Unit helper builds the one unit that both the
 * XML and the row test compare against, so changing a value there means changing the expected
 * arrays in both.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.DataTypes;
using Branelor.DataTypes.Sorter;
using Xunit;

namespace Branelor.Tests
{
  public class DataTypesTests
  {
    [Fact]
    public void Spike_ToBytesAndBack()
    {
      // The time stamp is larger than Int32 can hold, so the check fails if only the low half of
      // the long survives the byte round trip.
      var spike = new Spike(42, 123456789012L, new[] { 1.5, -2.25, 3.0 });
      var back = new Spike(spike.ToArray());
      Assert.Equal(42, back.SensorID);
      Assert.Equal(123456789012L, back.TimeStamp);
      Assert.Equal(spike.Waveform, back.Waveform);

      // ToArray(77) puts 77 in the output as the time stamp, and the next assertion shows that the
      // source spike keeps its own time stamp.
      var moved = new Spike(spike.ToArray(77));
      Assert.Equal(77, moved.TimeStamp);
      Assert.Equal(123456789012L, spike.TimeStamp);
      // A spike built from only a sensor and a time stamp is expected to read back with a null
      // waveform, not an empty one.
      Assert.Null(new Spike(new Spike(3, 4).ToArray()).Waveform);
    }

    [Fact]
    public void InfoStreamSpike_XmlWriteThenReadGivesSameValues()
    {
      var stream = new InfoStreamSpike { Stream = System.Guid.NewGuid(), SourceStream = System.Guid.NewGuid(), StreamType = enStreamType.SEGMENT, DataSubType = enSpikeSubType.Spike, Label = "Spikes" };
      for (int id = 1; id <= 2; id++)
      {
        // PostInterval is 2000 for entity 1 and 4000 for entity 2, so the read-back of entity 2
        // cannot be mistaken for entity 1.
        var info = new InfoSpike { ID = id, GroupID = 10 + id, Label = "Sensor " + id, Tick = 50, PreInterval = 1000, PostInterval = 2000 * id, DataType = enRawDataType.Double };
        info.Unit.Type = enUnit.enVolt;
        info.Unit.Exponent = -6;
        stream.Entities.Add(info);
      }

      var back = new InfoStreamSpike();
      // stream.Write is passed as the callback that fills the XML text, which the helper's reader
      // then feeds to Read.
      back.Read(CMOSDeviceSettingsTests.Reader(CMOSDeviceSettingsTests.Xml(stream.Write)));

      Assert.Equal(stream.Stream, back.Stream);
      Assert.Equal(stream.SourceStream, back.SourceStream);
      Assert.Equal(enStreamType.SEGMENT, back.StreamType);
      Assert.Equal("Spikes", back.Label);
      Assert.Equal(2, back.Entities.Count);
      // Entities are indexed by ID here, so [2] is the entity with ID 2.
      var second = back.Entities[2];
      Assert.Equal(new object[] { 12, "Sensor 2", 50L, 1000L, 4000L, enRawDataType.Double, enUnit.enVolt, -6 },
        new object[] { second.GroupID, second.Label, second.Tick, second.PreInterval, second.PostInterval, second.DataType, second.Unit.Type, second.Unit.Exponent });
      // WaveformLength is never set, and the expected 100 equals (PreInterval + PostInterval) /
      // Tick = (1000 + 4000) / 50 for entity 2.
      Assert.Equal(100, second.WaveformLength);

      var copy = (InfoStreamSpike)stream.Copy();
      Assert.Equal(stream.Entities.GetIDs(), copy.Entities.GetIDs());
      Assert.Equal((12, "Sensor 2"), (copy.Entities[2].GroupID, copy.Entities[2].Label));
      // The copy must be deep: setting the copy's exponent to -3 leaves the original at -6.
      copy.Entities[1].Unit.Exponent = -3;
      Assert.Equal(-6, stream.Entities[1].Unit.Exponent);
    }

    /// <summary>
    /// Every field gets a distinct value so that a swapped or dropped field shows up. The tests
    /// expect the constructor's 4 back as RoiIndex and its 50 back as Tick.
    /// </summary>
    static NeuronUnit Unit()
    {
      var unit = new NeuronUnit(4, new MergedSpatialRoi(), new Dictionary<int, double[]> { { 7, new[] { 0.5, -0.25 } }, { 9, new[] { 1.0, 2.0 } } }, 50)
      {
        SDScore = 1.25, NoiseStd = 3.5, ChannelIndex = 12, Row = 3, Column = 5, SNR = 8.75, IcaIterations = 17, IcaConverged = true,
        SourceSignalTick = 25, State = NeuronUnit.enState.Single, STA = new MemoryStaSource()
      };
      unit.Roi.Sensors.AddRange(new[] { 100, 101, 165 });
      // The peak at 3000 is flagged false, and the XML test expects only the 1000 and 2000 peaks
      // back in Time and Amplitude.
      unit.Peaks.Set(new List<SourcePeak> { new SourcePeak(1000, 4.0), new SourcePeak(2000, 9.0), new SourcePeak(3000, 6.0, false) }, 25);
      unit.STA.Add(7, new[] { 1.0, -3.0, 2.0 });
      unit.Tags.AddRange(new[] { "good", "bursty" });
      return unit;
    }

    [Fact]
    public void NeuronUnit_XmlWriteThenRead()
    {
      var unit = Unit();
      var xml = CMOSDeviceSettingsTests.Xml(w => unit.Write(w).Wait());
      var back = new NeuronUnit();
      back.Read(CMOSDeviceSettingsTests.Reader(xml));

      Assert.Equal(unit.ID, back.ID);
      Assert.Equal(new object[] { 1.25, 3.5, 12, 3, 5, 8.75, 17, true, 25L, 50L, 4, NeuronUnit.enState.Single },
        new object[] { back.SDScore, back.NoiseStd, back.ChannelIndex, back.Row, back.Column, back.SNR, back.IcaIterations, back.IcaConverged, back.SourceSignalTick, back.Tick, back.RoiIndex, back.State });
      Assert.Equal(new long[] { 1000, 2000 }, back.Time);
      Assert.Equal(new[] { 4.0, 9.0 }, back.Amplitude);
      Assert.IsType<MergedSpatialRoi>(back.Roi);
      Assert.Equal(new[] { 100, 101, 165 }, back.Roi.Sensors);
      Assert.Equal(new[] { 0.5, -0.25 }, back.Unmixing[7]);
      Assert.Equal(new[] { "good", "bursty" }, back.Tags);
      // Only the sensor keys of the STA are compared, not its waveform values.
      Assert.Equal(new[] { 7 }, back.STA.GetAsync().Result.Keys);
    }

    [Fact]
    public void NeuronUnit_Hdf5RowToArrayAndToObject()
    {
      var unit = Unit();
      // The value 6 passed to ToArray is what ToObject is expected to return when it reads the row
      // from offset 1.
      var row = unit.ToArray(6, true);
      var back = new NeuronUnit();
      Assert.Equal(6, back.ToObject(row, 1, true));
      Assert.Equal(unit.ID, back.ID);
      Assert.Equal(new object[] { 12, 3, 5, 4, 50L, 25L, 1.25, 3.5, 8.75, true, 17 },
        new object[] { back.ChannelIndex, back.Row, back.Column, back.RoiIndex, back.Tick, back.SourceSignalTick, back.SDScore, back.NoiseStd, back.SNR, back.IcaConverged, back.IcaIterations });
      // Tags come back in alphabetical order, not in the order they were added.
      Assert.Equal(new[] { "bursty", "good" }, back.Tags);
      // The tagged row type has three more columns than the base type: one for each of the two
      // tags and one more.
      Assert.Equal(NeuronUnit.GetH5DataTypeWithTags(unit.Tags).Count, NeuronUnit.GetH5DataType().Count + 1 + 2);
      // Reading the same row from offset 2 is expected to fail with ArgumentException.
      Assert.Throws<System.ArgumentException>(() => back.ToObject(row, 2, true));
    }

    [Fact]
    public void MemoryPeakSource_ThresholdKeepsPeaksUpToIt()
    {
      var source = new MemoryPeakSource();
      // Amplitudes 2.0, 7.0 and 5.0 are included and 9.0 is not, so 7.0 is the largest that
      // counts.
      source.Set(new List<SourcePeak> { new SourcePeak(1, 2.0), new SourcePeak(2, 7.0), new SourcePeak(3, 5.0), new SourcePeak(4, 9.0, false) }, 50);
      // without applying, the threshold takes the largest included amplitude
      Assert.Equal(7.0, source.Threshold);
      source.Threshold = 5.0;
      // With the threshold at 5.0, peaks 1 (2.0) and 3 (5.0) stay included and peak 2 (7.0) drops
      // out, so the bound is inclusive.
      Assert.Equal(new long[] { 1, 3 }, source.GetWithoutCutout().Where(p => p.IncludePeak).Select(p => p.TimeStamp));
      // Passing true applies the kept threshold of 5.0 to the new list, so 4.0 stays and 6.0 is
      // excluded.
      source.Set(new List<SourcePeak> { new SourcePeak(5, 4.0), new SourcePeak(6, 6.0) }, 50, true);
      Assert.Equal(new long[] { 5 }, source.GetWithoutCutout().Where(p => p.IncludePeak).Select(p => p.TimeStamp));
      source.Clear();
      // Clear resets the threshold as well as the peaks.
      Assert.Equal(double.MaxValue, source.Threshold);
    }
  }
}
