/*
 * Checks that a recording written with Writer reads back through Reader with the same headers and
 * data. xUnit makes a new instance for each test, so every test gets its own temporary folder and
 * file, deleted again in Dispose. Write builds one recording with a stream of each kind, and Open
 * writes it and returns a Reader that the test must close with FileClose. The headers and values
 * are rebuilt on every helper call, so a test can compare what it reads with a fresh copy of what
 * was written. The tests cover whole channels, tick ranges, frames, single sensors, events, time
 * stamps, segments, averages, and how unknown IDs and missing files are reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Xunit;

namespace Branelor.Tests
{
  public class RawDataFileIOTests : IDisposable
  {
    // One recording with a 2x2 frame, two analog channels, an event, two segment entities
    // (spikes and an average) and a time stamp entity.
    static readonly Guid F = Guid.NewGuid(), A = Guid.NewGuid(), E = Guid.NewGuid(), S = Guid.NewGuid(), T = Guid.NewGuid();
    /// <summary>
    /// Recording ID under which the header is written and then passed to every Reader lookup.
    /// </summary>
    const int Rec = 7;

    /// <summary>
    /// Format "N" gives the GUID's 32 hex digits without hyphens, so the folder name is unique to
    /// this test instance.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "rawio" + Guid.NewGuid().ToString("N"));
    readonly string file;

    public RawDataFileIOTests()
    {
      Directory.CreateDirectory(dir);
      file = Path.Combine(dir, "rec.msrd");
    }

    public void Dispose()
    {
      Directory.Delete(dir, true);
    }

    static FileHeader FileHdr()
    {
      return new FileHeader
      {
        MeaName = "Chip65", MeaSN = "SN-1", MeaLayout = "65x65", DateTicks = new DateTime(2024, 1, 2).Ticks,
        ProgramName = "Tests", ProgramVersion = "1.0", Guid = new Guid("0b7e3c52-0d8c-4a4e-9f43-7d5d16b0c2aa"),
        TickUnit = new Unit(enUnit.enSecond, -6), Comment = "first file", CheckSum = 42
      };
    }

    /// <summary>
    /// Every channel has group 1 and the label "ch" plus its ID; the read test checks channel 4's
    /// fields one by one against these values.
    /// </summary>
    static InfoChannel Channel(int id)
    {
      return new InfoChannel
      {
        ID = id, GroupID = 1, Label = "ch" + id, RawDataType = enRawDataType.Int32, ADZero = 8, ADCBits = 12,
        Unit = new Unit(enUnit.enVolt, -6), ConversionFactor = 12, Tick = 100,
        HighPassFilterType = "Butterworth", HighPassFilterOrder = 2, HighPassFilterCutOffFrequency = 1.5m
      };
    }

    /// <summary>
    /// EntityMap gives each entity an index from 0 to 6 by stream GUID and entity ID; these indices
    /// are the keys of EntitySizes that the writer fills in.
    /// </summary>
    static RecordingHeader RecordingHdr()
    {
      var hdr = new RecordingHeader { RecordingID = Rec, RecordingType = "Spontaneous", Label = "rec", Comment = "c" };
      var frame = new InfoFrame { ID = 1, Label = "roi", RawDataType = enRawDataType.Int16, Tick = 40, Unit = new Unit(enUnit.Volt, -6) };
      // A 2x2 sensor frame from (1,1) to (2,2) inside a 65x65 reference frame, so each written
      // frame holds the 4 values of FrameValues.
      frame.Frame = new Frame(1, 1, 2, 2);
      frame.ReferenceFrame = new Frame(1, 1, 65, 65);
      // The read test expects this to give the factor array {{1,1},{5,1}}: 5 at index [1,0] and 1
      // everywhere else.
      frame.SetSensorConversionFactor(2, 1, 5);
      var fs = new InfoStreamFrame { Stream = F, StreamType = enStreamType.Frame, DataSubType = enFrameSubType.SensorFrame, Label = "frames" };
      fs.Entities.Add(frame);
      var an = new InfoStreamAnalog { Stream = A, StreamType = enStreamType.Analog, Label = "analog" };
      an.Entities.Add(Channel(3));
      an.Entities.Add(Channel(4));
      var ev = new InfoEvent { ID = 5, RawDataType = enRawDataType.Int32 };
      // Source channels are keyed by channel ID and carry a full description of channel 3.
      ev.SourceChannels.Add(3, Channel(3));
      var es = new InfoStreamEvent { Stream = E, StreamType = enStreamType.EVENT };
      es.Entities.Add(ev);
      var spikes = new InfoSegment { ID = 6, SegmentType = enSegmentType.Spike, PreInterval = 200, PostInterval = 300 };
      spikes.SourceChannels.Add(3, Channel(3));
      var ss = new InfoStreamSegment { Stream = S, StreamType = enStreamType.SEGMENT };
      ss.Entities.Add(spikes);
      // The average entity has no source channels; its chunks carry mean and standard deviation
      // arrays.
      ss.Entities.Add(new InfoSegment { ID = 8, SegmentType = enSegmentType.Average });
      var ts = new InfoTimeStamp { ID = 7, Label = "stamps" };
      ts.Unit.Type = enUnit.enSecond;
      ts.Unit.Exponent = -6;
      var tss = new InfoStreamTimeStamp { Stream = T, StreamType = enStreamType.TIMESTAMP };
      tss.Entities.Add(ts);
      hdr.FrameStreams.Add(F, fs);
      hdr.AnalogStreams.Add(A, an);
      hdr.EventStreams.Add(E, es);
      hdr.SegmentStreams.Add(S, ss);
      hdr.TimeStampStreams.Add(T, tss);
      hdr.EntityMap.Add(F, new Dictionary<int, int> { { 1, 0 } });
      hdr.EntityMap.Add(A, new Dictionary<int, int> { { 3, 1 }, { 4, 2 } });
      hdr.EntityMap.Add(E, new Dictionary<int, int> { { 5, 3 } });
      hdr.EntityMap.Add(S, new Dictionary<int, int> { { 6, 4 }, { 8, 5 } });
      hdr.EntityMap.Add(T, new Dictionary<int, int> { { 7, 6 } });
      return hdr;
    }

    /// <summary>
    /// Sensor i of frame k holds 10i + k, so sensor 2 reads 20 + k, which the frame channel tests
    /// rely on.
    /// </summary>
    static short[] FrameValues(int k) { return new short[] { (short)k, (short)(10 + k), (short)(20 + k), (short)(30 + k) }; }
    /// <summary>
    /// Ten consecutive values; at channel tick 100 one chunk covers 1000 ticks, so chunks written
    /// at 0, 1000 and 2000 join without gaps.
    /// </summary>
    static int[] Samples(int first) { return Enumerable.Range(first, 10).ToArray(); }

    // Entities are written interleaved, so each entity's chunks are spread over the file.
    RecordingHeader Write()
    {
      // The header returned is the same object passed to WriteRecordingHdr; the count test reads
      // the EntitySizes the writer fills into it.
      var hdr = RecordingHdr();
      var w = new Writer();
      w.Open(file);
      w.WriteFileHdr(FileHdr());
      w.WriteRecordingHdr(hdr);
      // Each pass writes a frame at 40k, a 10-sample chunk of channel 3 at 1000k and a spike
      // segment at 300 + 1000k holding [k, -k, 2k] for channel 3.
      for (int k = 0; k < 3; k++)
      {
        w.WriteFrame(F, 1, 40 * k, FrameValues(k), 2);
        w.WriteAnalog(A, 3, 1000 * k, Samples(10 * k), 4);
        w.WriteSegment(S, 6, 300 + 1000 * k, new Dictionary<int, int[]> { { 3, new[] { k, -k, 2 * k } } }, 4);
      }
      // Channel 4 gets one chunk, holding 100 to 109, written after all of channel 3's.
      w.WriteAnalog(A, 4, 0, Samples(100), 4);
      w.WriteEvent(E, 5, 500, 20, new[] { 1, 2 }, 4);
      w.WriteEvent(E, 5, 1500, 30, new[] { 3, 4 }, 4);
      // Two time stamp chunks cover 0 to 1000 and 1000 to 2000, with two stamps each.
      w.WriteTimeStamp(T, 7, 0, 1000, new long[] { 100, 600 });
      w.WriteTimeStamp(T, 7, 1000, 2000, new long[] { 1100, 1900 });
      w.WriteAverage(S, 8, 0, 1000, new[] { 1, 2, 3 }, new[] { 4, 5, 6 }, 10, 4);
      // Sets the duration the reader reports as 3000.
      w.FinishRecording(3000);
      w.Close();
      return hdr;
    }

    /// <summary>
    /// The caller owns the returned Reader and must call FileClose on it.
    /// </summary>
    Reader Open()
    {
      Write();
      var r = new Reader();
      r.FileOpen(file);
      return r;
    }

    [Fact]
    public void Write_CountsSamplesAndChunksPerEntity()
    {
      var hdr = Write();

      // analog and time stamps count samples, the others chunks
      var expected = new Dictionary<int, long> { { 0, 3 }, { 1, 30 }, { 2, 10 }, { 3, 2 }, { 4, 3 }, { 5, 1 }, { 6, 4 } };
      // Index 0 counts 3 frame chunks, 1 channel 3's 30 samples, 2 channel 4's 10, 3 the 2 events,
      // 4 the 3 spike chunks, 5 the single average and 6 the 4 stamps.
      Assert.Equal(expected, hdr.EntitySizes);
      Assert.True(new FileInfo(file).Length > 0);
    }

    [Fact]
    public void Read_GivesTheWrittenHeaders()
    {
      Write();
      var r = new Reader();
      var info = r.GetFileInfo(file);
      // GetFileInfo reads magic and version without FileOpen.
      Assert.Equal(("MSRD", 14), (info.Magic, info.Version));

      r.FileOpen(file);
      var f = FileHdr();
      var fh = r.FileHdr;
      // Comparing object arrays lets one Assert.Equal check all eleven header fields element by
      // element.
      Assert.Equal(new object[] { f.MeaName, f.MeaSN, f.MeaLayout, f.DateTicks, f.ProgramName, f.ProgramVersion, f.Guid, f.TickUnit.Type, f.TickUnit.Exponent, f.Comment, f.CheckSum },
        new object[] { fh.MeaName, fh.MeaSN, fh.MeaLayout, fh.DateTicks, fh.ProgramName, fh.ProgramVersion, fh.Guid, fh.TickUnit.Type, fh.TickUnit.Exponent, fh.Comment, fh.CheckSum });

      Assert.Equal(new List<int> { Rec }, r.Recordings);
      var h = r.RecordingHdr[Rec];
      // Duration comes from FinishRecording(3000).
      Assert.Equal(("Spontaneous", 3000L, "rec", "c"), (h.RecordingType, h.Duration, h.Label, h.Comment));
      // The entity map and channel 3's sample count come back from the file unchanged.
      Assert.Equal(RecordingHdr().EntityMap, h.EntityMap);
      Assert.Equal(30, h.EntitySizes[1]);

      var frame = h.FrameStreams[F].Entities.GetItem(1);
      Assert.Equal((1, 1, 2, 2), (frame.Frame.Left, frame.Frame.Top, frame.Frame.Right, frame.Frame.Bottom));
      Assert.Equal((65, 65), (frame.ReferenceFrame.Right, frame.ReferenceFrame.Bottom));
      Assert.Equal(new long[,] { { 1, 1 }, { 5, 1 } }, frame.SensorConversionFactors);
      Assert.Equal((enFrameSubType.SensorFrame, "frames", enRawDataType.Int16, 40L), (h.FrameStreams[F].DataSubType, h.FrameStreams[F].Label, frame.RawDataType, frame.Tick));

      var ch = h.AnalogStreams[A].Entities.GetItem(4);
      Assert.Equal(("ch4", 8, 12, enUnit.enVolt, -6, 12L, 100L, "Butterworth", 2, 1.5m),
        (ch.Label, ch.ADZero, ch.ADCBits, ch.Unit.Type, ch.Unit.Exponent, ch.ConversionFactor, ch.Tick, ch.HighPassFilterType, ch.HighPassFilterOrder, ch.HighPassFilterCutOffFrequency));
      Assert.Equal("ch3", h.EventStreams[E].Entities.GetItem(5).SourceChannels[3].Label);
      var spikes = h.SegmentStreams[S].Entities.GetItem(6);
      Assert.Equal((enSegmentType.Spike, 200L, 300L, 1), (spikes.SegmentType, spikes.PreInterval, spikes.PostInterval, spikes.SourceChannels.Count));
      Assert.Equal(enSegmentType.Average, h.SegmentStreams[S].Entities.GetItem(8).SegmentType);
      var ts = h.TimeStampStreams[T].Entities.GetItem(7);
      Assert.Equal(("stamps", enUnit.enSecond, -6), (ts.Label, ts.Unit.Type, ts.Unit.Exponent));

      // the info of a file leaves the open file readable
      Assert.Equal(14, r.GetFileInfo(file).Version);
      Assert.Equal(Samples(100), r.GetChannelData<int>(Rec, A, 4)[0]);
      r.FileClose();
    }

    [Fact]
    public void GetChannelData_JoinsTheChunksAndCutsARange()
    {
      var r = Open();

      // Results map each block's first tick to its samples; channel 3's three chunks are
      // contiguous, so they come back as one block at tick 0 holding 0 to 29.
      var whole = r.GetChannelData<int>(Rec, A, 3);
      Assert.Equal(new long[] { 0 }, whole.Keys);
      Assert.Equal(Enumerable.Range(0, 30), whole[0]);
      Assert.Equal(Samples(100), r.GetChannelData<int>(Rec, A, 4)[0]);

      // 1250..2550 starts at the sample of tick 1200 and stops before tick 2600
      var part = r.GetChannelData<int>(Rec, A, 3, 1250, 2550);
      Assert.Equal(new long[] { 1200 }, part.Keys);
      // Range(12, 13) is the values 12 to 24, the samples at ticks 1200 to 2400.
      Assert.Equal(Enumerable.Range(12, 13), part[1200]);

      // The multi-channel overload adds a level keyed by channel ID above the per-channel blocks.
      var both = r.GetChannelData<int>(Rec, A, new[] { 3, 4 }, 0, 3000);
      Assert.Equal(Enumerable.Range(0, 30), both[3][0]);
      Assert.Equal(Samples(100), both[4][0]);
      r.FileClose();
    }

    [Fact]
    public void GetFrameData_StopsWhereTheFramesEnd()
    {
      var r = Open();

      // the duration holds 75 frames of 40 ticks, but only 3 were written
      var packet = r.GetFrameData<short>(Rec, F, 1);
      // Data is keyed by frame position 0 to 2, and To is the time stamp of the last frame read,
      // 80.
      Assert.Equal(3, packet.Data.Count);
      Assert.Equal(80, packet.To);
      for (int k = 0; k < 3; k++)
      {
        Assert.Equal(40 * k, packet.Data[k].TimeStamp);
        Assert.Equal(FrameValues(k), packet.Data[k].Data);
      }
      // The end of 40..80 is exclusive: only the frame at 40 comes back, not the one at 80.
      Assert.Equal(new long[] { 40 }, r.GetFrameData<short>(Rec, F, 1, 40, 80).Data.Values.Select(c => c.TimeStamp));

      // sensor index 2 of each frame, in time order
      var sensor = r.GetFrameChannelData<short>(Rec, F, 1, 2);
      Assert.Equal(new short[] { 20, 21, 22 }, sensor.OrderBy(b => b.Key).SelectMany(b => b.Value));
      // The single block starts at the first frame's tick 0.
      Assert.Equal(0, sensor.Keys.Min());
      // a range after the last frame holds no values
      Assert.Empty(r.GetFrameChannelData<short>(Rec, F, 1, 2, 1000, 1400));
      r.FileClose();
    }

    [Fact]
    public void GetFrameChannelData_ReadsARangeInsideTheRecording()
    {
      var w = new Writer();
      w.Open(file);
      w.WriteFileHdr(FileHdr());
      w.WriteRecordingHdr(RecordingHdr());
      // 75 frames of 40 ticks fill the whole 3000-tick duration.
      for (int k = 0; k < 75; k++)
        w.WriteFrame(F, 1, 40 * k, FrameValues(k), 2);
      w.FinishRecording(3000);
      w.Close();
      var r = new Reader();
      r.FileOpen(file);

      // 1000..1400 holds the frames 25 to 34
      var sensor = r.GetFrameChannelData<short>(Rec, F, 1, 2, 1000, 1400);
      Assert.Equal(new[] { 1000L }, sensor.Keys);
      // Frames 25 to 34 sit at ticks 1000 to 1360 and the frame at 1400 is left out; sensor 2 of
      // frame k holds 20 + k, giving 45 to 54.
      Assert.Equal(Enumerable.Range(25, 10).Select(k => (short)(20 + k)), sensor.OrderBy(b => b.Key).SelectMany(b => b.Value));
      r.FileClose();
    }

    [Fact]
    public void TimeStampRanges_HoldOnlyTheStampsFromFromToTo()
    {
      var r = Open();

      // the first chunk holds 500 but its 100 lies before it
      Assert.Equal(new long[] { 600, 1100 }, r.GetTimeStamps(Rec, T, 7, 500, 1200));
      // Of the stamps 100, 600, 1100 and 1900 only 600 and 1100 lie in 500..1200; From is the
      // requested start 500, not the first stamp found.
      var span = r.GetDataTimeStamp(Rec, T, 7, 500, 1200);
      Assert.Equal(new long[] { 600, 1100 }, span.TimeStamps);
      Assert.Equal(500, span.From);
      r.FileClose();
    }

    [Fact]
    public void EventsTimeStampsSegmentsAndAverages_ReadBackAlongTheChain()
    {
      var r = Open();

      // Events come back in chain order with stamps 500 and 1500, durations 20 and 30 and their
      // data; Last marks the second as the end of the chain.
      var events = r.GetEvents<int>(Rec, E, 5);
      Assert.Equal(new[] { (500L, 20L, 1, 2), (1500L, 30L, 3, 4) }, events.Select(e => (e.TimeStamp, e.Duration, e.Data[0], e.Data[1])));
      Assert.True(events[1].Last);

      Assert.Equal(new long[] { 100, 600, 1100, 1900 }, r.GetTimeStamps(Rec, T, 7));

      bool more;
      // 0..2000 takes the segments at 300 and 1300 but not 2300, and more reports that later
      // segments remain; early[1] is the k = 1 segment, [1, -1, 2] for channel 3.
      var early = r.GetDataSegment(Rec, S, 6, 0, 2000, out more);
      Assert.Equal(new long[] { 300, 1300 }, early.Select(s => s.TimeStamp));
      Assert.Equal(new[] { 1, -1, 2 }, early[1].Segments[3]);
      Assert.True(more);

      // forward over all three segments, then back over the two before the last
      Assert.True(r.SetReaderPosition(Rec, S, 6));
      // Both reads move the one reader position set by SetReaderPosition, so their order matters.
      Assert.Equal(new long[] { 300, 1300, 2300 }, r.ReadSegments<int>(S, 6, 4, 10, true).Select(s => s.TimeStamp));
      Assert.Equal(new long[] { 300, 1300 }, r.ReadSegments<int>(S, 6, 4, 10, false).Select(s => s.TimeStamp));

      Assert.True(r.SetReaderPosition(Rec, S, 8));
      // The single average chunk comes back with Last set; the next read returns null because the
      // chain holds no more.
      var average = r.ReadNextAverage<int>(S, 8, 4);
      Assert.Equal((0L, 1000L, 10, true), (average.TimeStamp, average.TickAverage, average.NumberOfStimulations, average.Last));
      Assert.Equal(new[] { 1, 2, 3 }, average.Mean);
      Assert.Equal(new[] { 4, 5, 6 }, average.StdDev);
      Assert.Null(r.ReadNextAverage<int>(S, 8, 4));
      r.FileClose();
    }

    [Fact]
    public void Mistakes_AreReportedAsBefore()
    {
      var r = new Reader();
      // A missing file gives version -1 rather than an exception, while FileOpen on it throws
      // ExcFileIO.
      var info = r.GetFileInfo(Path.Combine(dir, "missing.msrd"));
      Assert.Equal(("", -1), (info.Magic, info.Version));
      Assert.Throws<ExcFileIO>(() => r.FileOpen(Path.Combine(dir, "missing.msrd")));

      r = Open();
      // unknown recording, channel or stream: empty results or false
      Assert.Empty(r.GetChannelData<int>(99, A, 3));
      // 42 is not an entity ID in the header's EntityMap.
      Assert.Empty(r.GetChannelData<int>(Rec, A, 42));
      Assert.Empty(r.GetFrameData<short>(Rec, F, 42).Data);
      Assert.False(r.SetReaderPosition(Rec, Guid.NewGuid(), 3));
      Assert.Empty(r.GetTimeStamps(Rec, T, 42));
      // where the code indexes the recording first, the lookup throws
      Assert.Throws<KeyNotFoundException>(() => r.GetEvents<int>(99, E, 5));
      r.FileClose();
    }
  }
}
