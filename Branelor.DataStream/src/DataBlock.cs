using System;

namespace Branelor.DataStream
{
    /// <summary>
    /// Description of a data block: its time span, the sensor region it covers and per-sensor values.
    /// </summary>
    public class DataBlockMeta
    {
        /// <summary>
        /// Time of the first frame (µs).
        /// </summary>
        public long From { get; set; }

        /// <summary>
        /// End time: From plus frames times Tick.
        /// </summary>
        public long To { get; set; }

        /// <summary>
        /// Time per frame (µs).
        /// </summary>
        public long Tick { get; set; }

        /// <summary>
        /// The sensors covered by the columns and rows of the block.
        /// </summary>
        public Frame Region { get; set; }

        /// <summary>
        /// Conversion factor per sensor, [column, row].
        /// </summary>
        public long[,] ConversionFactor { get; set; }

        /// <summary>
        /// Sensor ID per sensor, [column, row].
        /// </summary>
        public int[,] SensorID { get; set; }

        public DataBlockMeta()
        {
        }

        public DataBlockMeta(DataBlockMeta source)
        {
            From = source.From;
            To = source.To;
            Tick = source.Tick;
            Region = source.Region;
            ConversionFactor = source.ConversionFactor;
            SensorID = source.SensorID;
        }
    }

    /// <summary>
    /// A block of frames × columns × rows in one flat array; the element (frame, col, row) is at
    /// (frame * Dims[1] + col) * Dims[2] + row.
    /// </summary>
    public class DataBlock<T>
    {
        public T[] Data { get; private set; }

        /// <summary>
        /// { frames, columns (width), rows (height) }
        /// </summary>
        public int[] Dims { get; private set; }

        public DataBlockMeta Meta { get; set; }

        /// <summary>
        /// A deep copy of the source's data and dimensions.
        /// </summary>
        public DataBlock(DataBlock<T> source)
        {
            Data = (T[])source.Data.Clone();
            Dims = (int[])source.Dims.Clone();
            Meta = source.Meta == null ? null : new DataBlockMeta(source.Meta);
        }

        /// <summary>
        /// Wraps the caller's array without copying it.
        /// </summary>
        public DataBlock(ref T[] data, int[] dims, DataBlockMeta meta)
        {
            Data = data;
            Dims = dims;
            Meta = meta;
        }

        /// <summary>
        /// A zeroed block of the given dimensions.
        /// </summary>
        public DataBlock(int[] dims, DataBlockMeta meta)
        {
            Dims = (int[])dims.Clone();
            Data = new T[Dims[0] * Dims[1] * Dims[2]];
            Meta = meta;
        }

        private int FrameSize { get { return Dims[1] * Dims[2]; } }

        /// <summary>
        /// A copy of one frame, column by column.
        /// </summary>
        public T[] Get(int frame)
        {
            var result = new T[FrameSize];
            Array.Copy(Data, frame * FrameSize, result, 0, FrameSize);
            return result;
        }

        /// <summary>
        /// The time trace of one sensor.
        /// </summary>
        public T[] Get(int col, int row)
        {
            var result = new T[Dims[0]];
            for (int f = 0; f < Dims[0]; f++)
            {
                result[f] = Get(f, col, row);
            }
            return result;
        }

        public T Get(int frame, int col, int row)
        {
            return Data[(frame * Dims[1] + col) * Dims[2] + row];
        }

        /// <summary>
        /// One frame as [column, row].
        /// </summary>
        public T[,] Get2D(int frame)
        {
            var result = new T[Dims[1], Dims[2]];
            int offset = frame * FrameSize;
            for (int c = 0; c < Dims[1]; c++)
            {
                for (int r = 0; r < Dims[2]; r++)
                {
                    result[c, r] = Data[offset + c * Dims[2] + r];
                }
            }
            return result;
        }

        public void Set(int frame, int col, int row, T value)
        {
            Data[(frame * Dims[1] + col) * Dims[2] + row] = value;
        }
    }
}
