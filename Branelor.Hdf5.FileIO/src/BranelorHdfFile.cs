using System;
using System.Collections.Generic;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// The content of one data file: what the Writer adds to it and what the Reader finds in it.
    /// </summary>
    public class BranelorHdfFile
    {
        public Identifier FileID { get; set; }

        public FileMeta Meta { get; set; } = new FileMeta();

        public LabBook LabBook { get; private set; } = new LabBook();

        public Acquisition Acquisition { get; set; } = new Acquisition();

        /// <summary>
        /// Top-level groups that are no acquisition, keyed by their InstanceID.
        /// </summary>
        public Dictionary<Guid, Hdf5Group> CustomData { get; private set; } = new Dictionary<Guid, Hdf5Group>();

        public bool IsOpen { get; set; }

        /// <summary>
        /// Closes every data reader and writer of the acquisition: buffered events, spikes and
        /// segments reach the file, and frame and channel datasets get their From/To attributes.
        /// Runs before the HDF5 file is closed. The content is empty afterwards.
        /// </summary>
        public void Close()
        {
            var dataIO = new List<DataIOBase>();
            foreach (var stream in Acquisition.SensorData.Values)
            {
                foreach (var chunks in stream.DataIO.Values)
                {
                    dataIO.AddRange(chunks.Values);
                }
            }
            foreach (var stream in Acquisition.ChannelData.Values)
            {
                dataIO.AddRange(stream.DataIO.Values);
            }
            foreach (var stream in Acquisition.EventData.Values)
            {
                dataIO.Add(stream.DataIO);
            }
            foreach (var stream in Acquisition.SpikeData.Values)
            {
                dataIO.Add(stream.DataIO);
            }
            foreach (var stream in Acquisition.SegmentData.Values)
            {
                dataIO.Add(stream.DataIO);
            }

            foreach (var io in dataIO)
            {
                io?.Close();
            }

            Acquisition = new Acquisition();
            CustomData.Clear();
            IsOpen = false;
        }
    }
}
