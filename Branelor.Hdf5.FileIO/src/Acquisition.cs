/*
 * Groups the streams of one acquisition into five Guid-keyed dictionaries, one for each stream
 * kind, and gives each stream its subtype plus its data readers or writers. Frame and channel
 * streams hold several DataIO objects, indexed by chunk. Event, spike and segment streams hold one
 * DataIO, which may be null. BranelorHdfFile.Close gathers every DataIO from these dictionaries,
 * closes each non-null one, and then replaces the whole Acquisition with a new one.
 */
using System;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.DataTypes;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// One acquisition: its streams, keyed by stream Guid.
    /// </summary>
    public class Acquisition
    {
        public DataSourceMeta Meta { get; private set; } = new DataSourceMeta();

        /// <summary>
        /// The setters are private, so callers fill these dictionaries but cannot replace them.
        /// Only a new Acquisition starts them empty again.
        /// </summary>
        public Dictionary<Guid, SensorStream> SensorData { get; private set; } = new Dictionary<Guid, SensorStream>();

        public Dictionary<Guid, ChannelStream> ChannelData { get; private set; } = new Dictionary<Guid, ChannelStream>();

        public Dictionary<Guid, EventStream> EventData { get; private set; } = new Dictionary<Guid, EventStream>();

        public Dictionary<Guid, SpikeStream> SpikeData { get; private set; } = new Dictionary<Guid, SpikeStream>();

        public Dictionary<Guid, SegmentStream> SegmentData { get; private set; } = new Dictionary<Guid, SegmentStream>();
    }

    /// <summary>
    /// The frame datasets of a stream: region (entity) ID, then data chunk ID.
    /// </summary>
    public class SensorStream
    {
        /// <summary>
        /// The subtype is fixed at construction. Only the DataIO dictionary stays settable.
        /// </summary>
        public SensorStream(enFrameSubType dataSubType)
        {
            DataSubType = dataSubType;
        }

        public enFrameSubType DataSubType { get; private set; }

        /// <summary>
        /// Each leaf is one frame dataset's reader or writer. BranelorHdfFile.Close walks both
        /// levels to reach and close every one of them.
        /// </summary>
        public Dictionary<int, Dictionary<int, DataIOArray>> DataIO { get; set; } = new Dictionary<int, Dictionary<int, DataIOArray>>();
    }

    /// <summary>
    /// The channel datasets of a stream, by data chunk ID.
    /// </summary>
    public class ChannelStream
    {
        public ChannelStream(enAnalogSubType dataSubType)
        {
            DataSubType = dataSubType;
        }

        public enAnalogSubType DataSubType { get; private set; }

        public Dictionary<int, DataIOChannels> DataIO { get; set; } = new Dictionary<int, DataIOChannels>();
    }

    public class EventStream
    {
        public EventStream(enEventSubType dataSubType)
        {
            DataSubType = dataSubType;
        }

        public enEventSubType DataSubType { get; private set; }

        /// <summary>
        /// Stays null until a reader or writer is attached. BranelorHdfFile.Close skips a null
        /// value.
        /// </summary>
        public DataIOEvent DataIO { get; set; }
    }

    public class SpikeStream
    {
        public SpikeStream(enSpikeSubType dataSubType)
        {
            DataSubType = dataSubType;
        }

        public enSpikeSubType DataSubType { get; private set; }

        public DataIOSpikes DataIO { get; set; }
    }

    public class SegmentStream
    {
        public SegmentStream(enSegmentSubType dataSubType)
        {
            DataSubType = dataSubType;
        }

        public enSegmentSubType DataSubType { get; private set; }

        public DataIOSegment DataIO { get; set; }
    }
}
