/*
 * Integration tests for the HDF5 layer, each running in its own temporary directory that the
 * constructor creates and Dispose deletes recursively. The low-level tests build groups, datasets
 * and attributes through Hdf5File and reopen the file to read them. The higher-level tests record
 * a file through Writer using Record, which fills frame, analog, event, spike and segment streams
 * with predictable values, then read it with Reader or Hdf5File. Sample encodes the channel and
 * the index in each value, so an offset or channel mix-up shows as a wrong number. Some tests call
 * non-public members by reflection to drive chunked reading and group reloading directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Branelor.DataStream;
using Branelor.DataTypes;
using Branelor.Hdf5.FileIO;
using Xunit;

namespace Branelor.Tests
{
  public class Hdf5FileIOTests : IDisposable
  {
    /// <summary>
    /// The stream IDs are static, so every Record call and every test in the class uses the same
    /// IDs, and one writer can record the same streams twice.
    /// </summary>
    static readonly Guid frames = Guid.NewGuid(), analog = Guid.NewGuid(), events = Guid.NewGuid(), spikes = Guid.NewGuid(), segments = Guid.NewGuid();

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own directory and no files
    /// are shared.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "Hdf5FileIOTests-" + Guid.NewGuid().ToString("N"));

    public Hdf5FileIOTests()
    {
      Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
      Directory.Delete(dir, true);
    }

    static short Sample(int channel, int i)
    {
      // Channel 1 at index 5 gives 105, and channel 2 at index 15 gives 215.
      return (short)(channel * 100 + i);
    }

    static short[] Samples(int channel, int first, int count)
    {
      return Enumerable.Range(first, count).Select(i => Sample(channel, i)).ToArray();
    }

    static byte[] Bytes(Action<BinaryWriter> write)
    {
      var stream = new MemoryStream();
      write(new BinaryWriter(stream));
      return stream.ToArray();
    }

    static string Text(BinaryReader reader)
    {
      // String columns hold an 8-byte pointer to ANSI text, so the pointer is read as Int64 and
      // turned back into a string with Marshal.
      return Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64()));
    }

    // 10 frames (Tick 50) of the 5x5 region (3,4)-(7,8), two channels of 40 samples, two events,
    // two spikes and one segment of two channels; the recording lasts 2000.
    string Record(string name, Writer writer = null)
    {
      string path = Path.Combine(dir, name);
      // A writer passed in lets a test record several files with one Writer.
      writer = writer ?? new Writer();
      writer.Open(path, new FileMeta(), new LabBook());
      var acquisition = writer.AddAcquisition("Acquisition", new DataSourceMeta());

      var frameStream = new InfoStreamFrame { Stream = frames, Label = "Sensors", DataSubType = enFrameSubType.SensorFrame };
      // Rows 3..7 and columns 4..8 give 5 × 5 = 25 sensors inside a 65 × 65 reference frame.
      var region = new InfoFrame { ID = 1, Frame = new Frame(3, 4, 7, 8), ReferenceFrame = new Frame(1, 1, 65, 65), RawDataType = enRawDataType.Int16, Tick = 50 };
      // Factor 7 goes on sensor (4,5), which is index [1,1] of a region starting at (3,4), where
      // the reader test looks for it.
      region.SetSensorConversionFactor(4, 5, 7);
      frameStream.Entities.Add(region);
      writer.AddStreamDatasets(writer.AddStream(acquisition, frameStream), frameStream);
      short[] block = Enumerable.Range(0, 250).Select(i => (short)i).ToArray();
      // The 250 values are 10 frames × 5 × 5, written from 0 to 500, which is 10 frames at Tick
      // 50.
      writer.WriteDataBlock(frames, 1, 0, 500, new DataBlock<short>(ref block, new[] { 10, 5, 5 }, new DataBlockMeta()));

      var analogStream = new InfoStreamAnalog { Stream = analog, Label = "Analog", DataSubType = enAnalogSubType.AuxiliaryData };
      foreach (int id in new[] { 1, 2 })
      {
        analogStream.Entities.Add(new InfoChannel { ID = id, RawDataType = enRawDataType.Int16, Tick = 50, ConversionFactor = 3 });
      }
      writer.AddStreamDatasets(writer.AddStream(acquisition, analogStream), analogStream);
      var chunks = new[] { 1, 2 }.ToDictionary(c => c, c => new DataChunk<short>(c, 0, false, Samples(c, 0, 20)));
      // The first 20 samples per channel go in as a packet covering 0..1000 (20 × 50), and the
      // next call appends samples 20..39 from 1000. Reading must return 0..39 in order.
      writer.WriteChannel(analog, 0, new RawDataPacket<short>(0, 1000, chunks));
      writer.WriteChannel(analog, 1000, new[] { 1, 2 }.ToDictionary(c => c, c => Samples(c, 20, 20)));

      AddEventAndSpikeStreams(writer, acquisition);
      // Two events of entity 5 are written: at 100 lasting 20 through a DataEvent, and at 300
      // lasting 10 through the loose-argument overload.
      writer.WriteEvent(events, new DataEvent<int>(5, 100, 20, false, new[] { 42 }));
      writer.WriteEvent(events, 5, 300, 10, new[] { 43 });
      // The spikes come from sensors 130 and 131, each with three samples.
      writer.WriteSpike(spikes, 130, 5000, new[] { 1.0, 2.0, 3.0 });
      writer.WriteSpike(spikes, 131, 6000, new[] { 4.0, 5.0, 6.0 });

      var segmentStream = new InfoStreamSegment { Stream = segments, Label = "Segments", DataSubType = enSegmentSubType.SPIKE };
      // Segment 9 spans 100 before and 100 after its time stamp and takes channels 1 and 2 from
      // the analog stream.
      var segment = new InfoSegment { ID = 9, PreInterval = 100, PostInterval = 100, SourceFrame = analogStream.Entities[1] };
      segment.SourceChannels.Add(1, analogStream.Entities[1]);
      segment.SourceChannels.Add(2, analogStream.Entities[2]);
      segmentStream.Entities.Add(segment);
      writer.AddStream(acquisition, segmentStream);
      // Each channel's segment holds samples 0..3 at time stamp 700.
      writer.WriteSegment(segments, 9, new DataSegment<short>(9, 700, false, new[] { 1, 2 }.ToDictionary(c => c, c => Samples(c, 0, 4))));

      // This duration is what the file's LB.RecordingDuration and the acquisition's To attribute
      // later report as 2000.
      writer.UpdateAcquisitionDuration(2000);
      writer.Close();
      return path;
    }

    [Fact]
    public void Hdf5File_GroupsDatasetsAndAttributesReadBackAfterReopen()
    {
      string path = Path.Combine(dir, "generic.h5");
      var id = new Identifier("Generic", Guid.NewGuid(), "Test", Guid.NewGuid());
      var rowType = new List<Tuple<string, enRawDataType>> { Tuple.Create("ID", enRawDataType.Int), Tuple.Create("Name", enRawDataType.String), Tuple.Create("Gain", enRawDataType.Double) };
      // Two rows are built, (1, "Row 1", 0.25) and (2, "Row 2", 0.5). Each is a 4-byte ID, an
      // 8-byte pointer to the name and an 8-byte gain, in rowType order.
      byte[] rows = Bytes(w => { foreach (int i in new[] { 1, 2 }) { w.Write(i); w.Write(Marshal.StringToHGlobalAnsi("Row " + i).ToInt64()); w.Write(i / 4.0); } });
      using (var file = Hdf5File.Create(path, id))
      {
        var group = file.Groups.Add("Group");
        var values = group.Datasets.Add("Values");
        values.Initialize(null, enRawDataType.Int32, 4);
        // Writes of 3 and then 2 elements read back as five values in order, so the second write
        // appends after the first.
        values.Write(new DatasetPacket<int>(new[] { 1, 2, 3 }, new ulong[] { 3 }));
        values.Write(new DatasetPacket<int>(new[] { 4, 5 }, new ulong[] { 2 }));
        var table = group.Datasets.Add("Rows");
        table.Initialize(null, rowType, new ulong[] { 2 }, new ulong[] { 2 });
        table.Write(new DatasetPacket<byte>(rows, new ulong[] { 2 }));
        var cube = group.Groups.Add("Sub").Datasets.Add("Cube");
        // A ulong.MaxValue extent, HDF5's unlimited value, leaves the first dimension open. After
        // 2 × 3 × 2 = 12 shorts are written, the file space is expected to be 2,3,2.
        cube.Initialize(null, enRawDataType.TwoByte, new ulong[] { ulong.MaxValue, 3, 2 }, new ulong[] { 4, 3, 2 });
        cube.Write(new DatasetPacket<short>(Enumerable.Range(0, 12).Select(i => (short)i).ToArray(), new ulong[] { 2, 3, 2 }));

        group.Attributes.Add("Count", 7);
        group.Attributes.Add("Name", "first");
        group.Attributes.Add("Gain", 1.5);
        // Count is set to a long and written with Update, and the reopen expects 8L. Gain is then
        // deleted and must be absent.
        group.Attributes["Count"].Value = 8L;
        group.Attributes.Update(group.Attributes["Count"]);
        group.Attributes.Delete(group.Attributes["Gain"]);
      }

      Assert.True(Hdf5File.HasBranelorIdentifier(path));
      using (var file = new Hdf5File(path))
      {
        Assert.Equal(id.InstanceID, file.BranelorID.InstanceID);
        var group = file.Groups["Group"];
        Assert.Equal(8L, group.Attributes["Count"].Value);
        Assert.Equal("first", group.Attributes["Name"].Value);
        Assert.False(group.Attributes.Contains("Gain"));

        int[] values = new int[5];
        // Five ints are 20 bytes, copied from the raw byte array.
        Buffer.BlockCopy(group.Datasets["Values"].ReadByteArray().Data, 0, values, 0, 20);
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, values);

        var table = new BinaryReader(new MemoryStream(group.Datasets["Rows"].ReadByteArray().Data));
        foreach (int i in new[] { 1, 2 })
        {
          Assert.Equal(i, table.ReadInt32());
          Assert.Equal("Row " + i, Text(table));
          Assert.Equal(i / 4.0, table.ReadDouble());
        }

        var cube = group.Groups["Sub"].Datasets["Cube"];
        Assert.Equal(new ulong[] { 2, 3, 2 }, cube.FileSpace.Dims);
        // In a 2 × 3 × 2 row-major cube, element (i,j,k) is i·6 + j·2 + k. Offset (1,1,0) with
        // size (1,2,2) picks 8, 9, 10 and 11.
        Assert.Equal(new short[] { 8, 9, 10, 11 }, cube.ReadRegion<short>(new ulong[] { 1, 1, 0 }, new ulong[] { 1, 2, 2 }).Data);
      }
    }

    [Fact]
    public void Hdf5Dataset_RowsBeyondItsFixedLength_FailToWrite()
    {
      using (var file = Hdf5File.Create(Path.Combine(dir, "fixed.h5"), new Identifier()))
      {
        var table = file.Datasets.Add("Table");
        table.Initialize(new List<Tuple<string, enRawDataType>> { Tuple.Create("ID", enRawDataType.Int) }, 2);
        foreach (int i in new[] { 1, 2, 3 })
        {
          // Three single rows of one Int column are accepted into the buffer, and a fourth is
          // expected to throw.
          table.WriteToBuffer(BitConverter.GetBytes(i), 1);
        }
        Assert.Throws<Exception>(() => table.WriteToBuffer(BitConverter.GetBytes(4), 1));
      }
    }

    [Fact]
    public void Hdf5Group_LoadsTheChildrenOfACreatedGroup_WhosePathsNameItAsParent()
    {
      using (var file = Hdf5File.Create(Path.Combine(dir, "groups.h5"), new Identifier()))
      {
        var group = file.Groups.Add("a");
        group.Groups.Add("b");
        // The child list is cleared in memory only. The non-public LoadChildObjects is then
        // invoked to rebuild it from the file, and b must come back.
        group.Groups.Clear();
        typeof(Hdf5Group).GetMethod("LoadChildObjects", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(group, null);
        Assert.Equal(new[] { "b" }, group.Groups.Select(g => g.Name));
      }
      // ParentPath of /a/b is the parent's name "a", not a full path.
      Assert.Equal("a", new Hdf5Path("/").Append("a").Append("b").ParentPath);
    }

    [Fact]
    public void Writer_RecordingFillsAndClosesTheStreamDatasets()
    {
      // the writer has recorded a file with the same streams before
      var writer = new Writer();
      Record("first.h5", writer);
      string path = Record("recording.h5", writer);

      Assert.True(Hdf5File.HasBranelorIdentifier(path));
      using (var file = new Hdf5File(path))
      {
        Assert.Equal(2000L, file.Attributes["LB.RecordingDuration"].Value);
        var acquisition = file.Groups["Acquisition"];
        Assert.Equal(2000L, acquisition.Attributes["To"].Value);
        // The dims 10,5,5 match the block written in Record, and From and To are the 0 and 500 it
        // was written with.
        var sensors = acquisition.Groups["Sensors"].Datasets["SensorData 1 1"];
        Assert.Equal(new ulong[] { 10, 5, 5 }, sensors.FileSpace.Dims);
        Assert.Equal(0L, sensors.Attributes["From"].Value);
        Assert.Equal(500L, sensors.Attributes["To"].Value);
        // The channel dataset ends at 2000, which is also where its 40 samples at Tick 50 end.
        Assert.Equal(2000L, acquisition.Groups["Analog"].Datasets["ChannelData 1"].Attributes["To"].Value);
        // buffered until the writer was closed
        Assert.Equal(2ul, acquisition.Groups["Events"].Datasets["EventData"].FileSpace.Dims[0]);
        // Two spikes, two events and one segment were written, so each count matches one row per
        // element.
        Assert.Equal(2ul, acquisition.Groups["Spikes"].Datasets["SpikeData"].FileSpace.Dims[0]);
        Assert.Equal(1ul, acquisition.Groups["Segments"].Datasets["SegmentData"].FileSpace.Dims[0]);
      }
    }

    [Fact]
    public async Task Reader_GivesBackWhatWasRecorded()
    {
      var reader = new Reader();
      Assert.True(reader.Open(Record("recording.h5")));
      try
      {
        Assert.Equal(2000L, reader.File.LabBook.RecordingDuration);

        var whole = await reader.ReadSensorDataAsync<short>(frames, 1, 1, new Frame(3, 4, 7, 8));
        Assert.Equal(Enumerable.Range(0, 250).Select(i => (short)i), whole.Data);
        // Sensor IDs count row-major across the 65-wide reference frame: (row − 1) · 65 + column.
        // That makes (3,4) sensor 134 and (7,8) sensor 398.
        Assert.Equal((3 - 1) * 65 + 4, whole.Meta.SensorID[0, 0]);
        Assert.Equal((7 - 1) * 65 + 8, whole.Meta.SensorID[4, 4]);
        Assert.Equal(7L, whole.Meta.ConversionFactor[1, 1]);

        // frames 2..5 of the sensors (4,5)-(5,6)
        var part = await reader.ReadSensorDataAsync<short>(frames, 1, 1, new Frame(4, 5, 5, 6), 100, 300);
        // From 100 to 300 at Tick 50 selects frames 2..5, giving dims 4,2,2. Region (4,5) is one
        // row and one column past (3,4), hence the offsets f + 2, c + 1 and r + 1.
        Assert.Equal(new[] { 4, 2, 2 }, part.Dims);
        // Index [1,1] of the part region is sensor (5,6), so 4 · 65 + 6 = 266.
        Assert.Equal(4 * 65 + 6, part.Meta.SensorID[1, 1]);
        for (int f = 0; f < 4; f++)
          for (int c = 0; c < 2; c++)
            for (int r = 0; r < 2; r++)
              Assert.Equal(whole.Get(f + 2, c + 1, r + 1), part.Get(f, c, r));

        var channels = await reader.ReadChannelDataAsync<short>(analog, 1);
        Assert.Equal(Samples(1, 0, 40), channels[1]);
        Assert.Equal(Samples(2, 0, 40), channels[2]);
        var range = await reader.ReadChannelDataAsync<short>(analog, 1, 500, 1500);
        // The range 500..1500 at Tick 50 covers samples 10 to 29, which is Samples(2, 10, 20).
        Assert.Equal(Samples(2, 10, 20), range[2]);
        await Assert.ThrowsAsync<KeyNotFoundException>(() => reader.ReadChannelDataAsync<short>(analog, 2));

        // Events come back grouped by entity ID, here 5, in time order.
        var evts = (await reader.ReadEventsAsync<int>(events))[5];
        Assert.Equal(new long[] { 100, 300 }, evts.Select(e => e.TimeStamp));
        Assert.Equal(new long[] { 20, 10 }, evts.Select(e => e.Duration));
        Assert.Equal(new[] { 42, 43 }, evts.Select(e => e.Data.Single()));

        // Spikes come back grouped by sensor ID.
        var spks = await reader.ReadSpikesAsync(spikes);
        Assert.Equal(5000L, spks[130].Single().TimeStamp);
        Assert.Equal(new[] { 4.0, 5.0, 6.0 }, spks[131].Single().Waveform);

        var segment = (await reader.ReadSegmentsAsync<short>(segments, 9)).Single();
        Assert.Equal(700L, segment.TimeStamp);
        Assert.Equal(Samples(1, 0, 4), segment.Segments[1]);
        Assert.Equal(Samples(2, 0, 4), segment.Segments[2]);
      }
      finally
      {
        reader.Close();
      }
    }

    [Fact]
    public async Task Writer_CustomDatasetAndLinkToAcquisitionInAnotherFile()
    {
      string recording = Record("recording.h5");
      string path = Path.Combine(dir, "settings.h5");
      var tool = new Identifier("Tool", Guid.NewGuid(), "Spike detector", Guid.NewGuid());
      var settings = new Identifier("Settings", Guid.NewGuid(), "Settings", Guid.NewGuid());
      var rowType = new List<Tuple<string, enRawDataType>> { Tuple.Create("Method", enRawDataType.String), Tuple.Create("Level", enRawDataType.Int), Tuple.Create("Factor", enRawDataType.Double) };
      // One row is built, in rowType order: a pointer to "Threshold", Int32 5 and double 2.5.
      byte[] row = Bytes(w => { w.Write(Marshal.StringToHGlobalAnsi("Threshold").ToInt64()); w.Write(5); w.Write(2.5); });

      var writer = new Writer();
      var file = writer.Open(path, new FileMeta(), new LabBook());
      // The reader later finds this dataset under the tool's InstanceID with the name "Settings",
      // carrying version 3 and the settings InstanceID as attributes.
      writer.WriteCustomDataset(writer.AddGroup(file, tool), settings, 3, rowType, new ulong[] { 1 }, row);
      // The settings file only links to the recording, and the channel read below through this
      // reader returns the recording's samples.
      writer.AddLinkToExternalAcquisition(recording);
      writer.Close();

      var reader = new Reader();
      Assert.True(reader.Open(path));
      try
      {
        var dataset = reader.File.CustomData[tool.InstanceID].Datasets["Settings"];
        Assert.Equal(3, dataset.Attributes["Version"].Value);
        Assert.Equal(settings.InstanceID.ToString(), dataset.Attributes["ID.InstanceID"].Value);
        var back = new BinaryReader(new MemoryStream(dataset.ReadByteArray().Data));
        Assert.Equal("Threshold", Text(back));
        Assert.Equal(5, back.ReadInt32());
        Assert.Equal(2.5, back.ReadDouble());

        Assert.Equal(recording, reader.GetAcquisitionTargetPath());
        Assert.Equal(Samples(1, 0, 40), (await reader.ReadChannelDataAsync<short>(analog, 1))[1]);
      }
      finally
      {
        reader.Close();
      }
    }

    // The event stream (entity 5, one Int32 of info) and the spike stream (three samples a spike).
    void AddEventAndSpikeStreams(Writer writer, Hdf5Group acquisition)
    {
      var eventStream = new InfoStreamEvent { Stream = events, Label = "Events", DataSubType = enEventSubType.DigitalEvent };
      eventStream.Entities.Add(new InfoEvent { ID = 5, RawDataType = enRawDataType.Int32 });
      writer.AddStream(acquisition, eventStream);
      var spikeStream = new InfoStreamSpike { Stream = spikes, Label = "Spikes", DataSubType = enSpikeSubType.Spike };
      // DataType Double matches the double waveforms that Record writes to this stream.
      spikeStream.Entities.Add(new InfoSpike { ID = 1, Tick = 1000, PreInterval = 1000, PostInterval = 2000, DataType = enRawDataType.Double });
      writer.AddStream(acquisition, spikeStream);
    }

    // Four events without info and four spikes without waveform; the elements still hold them.
    Reader RecordWithoutOptionalParts()
    {
      string path = Path.Combine(dir, "bare.h5");
      var writer = new Writer();
      writer.Open(path, new FileMeta(), new LabBook());
      var acquisition = writer.AddAcquisition("Acquisition", new DataSourceMeta());
      AddEventAndSpikeStreams(writer, acquisition);
      // Event i sits at 100 · (i + 1) with duration 10 + i. Spike i comes from sensor 200 + i at
      // time 50 + 10 · i.
      for (int i = 0; i < 4; i++)
      {
        // No data array is passed, so the type argument cannot be inferred and is given
        // explicitly.
        writer.WriteEvent<int>(events, 5, 100 * (i + 1), 10 + i);
        writer.WriteSpike<double>(spikes, 200 + i, 50 + 10 * i);
      }
      writer.UpdateAcquisitionDuration(2000);
      writer.Close();
      // The reader is returned open, and each caller closes it in a finally block.
      var reader = new Reader();
      Assert.True(reader.Open(path));
      return reader;
    }

    [Fact]
    public async Task EventsWrittenWithoutInfo_ReadBackWithTheirTimeStamps()
    {
      var reader = RecordWithoutOptionalParts();
      try
      {
        var evts = await reader.ReadEventsAsync<int>(events);
        Assert.Equal(new[] { 5 }, evts.Keys);
        // The four events keep their time stamps and durations even though none carried info.
        Assert.Equal(new[] { (100L, 10L), (200L, 11L), (300L, 12L), (400L, 13L) }, evts[5].Select(e => (e.TimeStamp, e.Duration)));
      }
      finally
      {
        reader.Close();
      }
    }

    [Fact]
    public async Task SpikesWrittenWithoutWaveform_ReadBackWithTheirSensorsAndTimeStamps()
    {
      var reader = RecordWithoutOptionalParts();
      try
      {
        var spks = await reader.ReadSpikesAsync(spikes);
        // Entries are ordered by sensor key before comparing, so the result does not depend on
        // dictionary order.
        Assert.Equal(new[] { (200, 50L), (201, 60L), (202, 70L), (203, 80L) }, spks.OrderBy(s => s.Key).Select(s => (s.Key, s.Value.Single().TimeStamp)));
      }
      finally
      {
        reader.Close();
      }
    }

    // 10 frames of the 14x14 region (1,1)-(14,14), wider than a chunk of 13 sensors, recorded from
    // 1000; read in chunks twice.
    [Fact]
    public void SensorData_ReadInChunks_StartAtTheRecordingStartOnEveryPass()
    {
      string path = Path.Combine(dir, "chunks.h5");
      var writer = new Writer();
      writer.Open(path, new FileMeta(), new LabBook());
      var frameStream = new InfoStreamFrame { Stream = frames, Label = "Sensors", DataSubType = enFrameSubType.SensorFrame };
      frameStream.Entities.Add(new InfoFrame { ID = 1, Frame = new Frame(1, 1, 14, 14), ReferenceFrame = new Frame(1, 1, 65, 65), RawDataType = enRawDataType.Int16, Tick = 50 });
      writer.AddStreamDatasets(writer.AddStream(writer.AddAcquisition("Acquisition", new DataSourceMeta()), frameStream), frameStream);
      short[] block = Enumerable.Range(0, 10 * 14 * 14).Select(i => (short)i).ToArray();
      // The block is 10 × 14 × 14 = 1960 values written from 1000 to 1500.
      writer.WriteDataBlock(frames, 1, 1000, 1500, new DataBlock<short>(ref block, new[] { 10, 14, 14 }, new DataBlockMeta()));
      writer.Close();

      var reader = new Reader();
      Assert.True(reader.Open(path));
      try
      {
        DataIOArray io = reader.File.Acquisition.SensorData[frames].DataIO[1][1];
        var flags = BindingFlags.Instance | BindingFlags.NonPublic;
        foreach (int pass in new[] { 1, 2 })
        {
          // The position is reset before each pass. On the second pass the first chunk must again
          // start at 1000, not where the first pass stopped.
          typeof(DataIOBase).GetMethod("SetFilePosToFirstChunk", flags).Invoke(io, null);
          // ReadNextChunk is generic and non-public, so it is closed over short before being
          // invoked.
          var chunk = (DataBlock<short>)typeof(DataIOArray).GetMethod("ReadNextChunk", flags).MakeGenericMethod(typeof(short)).Invoke(io, null);
          // The whole block is expected back as one chunk.
          Assert.Equal(block, chunk.Data);
          Assert.Equal((1000L, 1500L), (chunk.Meta.From, chunk.Meta.To));
        }
      }
      finally
      {
        reader.Close();
      }
    }

    [Fact]
    public void Writer_SpikeWaveformOfShortSamples_FillsItsElement()
    {
      string path = Path.Combine(dir, "short.h5");
      var writer = new Writer();
      writer.Open(path, new FileMeta(), new LabBook());
      var spikeStream = new InfoStreamSpike { Stream = spikes, Label = "Spikes", DataSubType = enSpikeSubType.Spike };
      // The entity declares Int16 samples to match the short waveform written below.
      spikeStream.Entities.Add(new InfoSpike { ID = 1, Tick = 1000, PreInterval = 1000, PostInterval = 2000, DataType = enRawDataType.Int16 });
      writer.AddStream(writer.AddAcquisition("Acquisition", new DataSourceMeta()), spikeStream);
      writer.WriteSpike(spikes, 130, 5000, new short[] { 1, 2, 3 });
      writer.Close();

      using (var file = new Hdf5File(path))
      {
        var back = new BinaryReader(new MemoryStream(file.Groups["Acquisition"].Groups["Spikes"].Datasets["SpikeData"].ReadByteArray().Data));
        // The element starts with an Int32 sensor and an Int64 time stamp, followed by the samples
        // as Int16.
        Assert.Equal((130, 5000L), (back.ReadInt32(), back.ReadInt64()));
        Assert.Equal(new short[] { 1, 2, 3 }, new[] { back.ReadInt16(), back.ReadInt16(), back.ReadInt16() });
      }
    }

    [Fact]
    public void Reader_Open_MissingFileOrFileWithoutIdentifier_ReturnsFalse()
    {
      var reader = new Reader();
      // A path with no file makes Open return false rather than throw.
      Assert.False(reader.Open(Path.Combine(dir, "missing.h5")));

      string path = Path.Combine(dir, "plain.h5");
      using (var file = Hdf5File.Create(path, new Identifier()))
      {
        // Deleting only the ID.Type attribute is enough for Open to reject the file.
        file.Attributes.Delete(file.Attributes["ID.Type"]);
      }
      Assert.False(reader.Open(path));
    }
  }
}
