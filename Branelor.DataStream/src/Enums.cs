namespace Branelor.DataStream
{
    /// <summary>
    /// Kind of a data stream. Frame and Analog are the same values as FRAME and ANALOG.
    /// </summary>
    public enum enStreamType
    {
        FRAME,
        ANALOG,
        EVENT,
        SEGMENT,
        TIMESTAMP,
        Frame = FRAME,
        Analog = ANALOG
    }

    /// <summary>
    /// Kind of a frame (sensor array) stream.
    /// </summary>
    public enum enFrameSubType
    {
        RAW_DATA_FRAME,
        SensorFrame
    }

    /// <summary>
    /// Kind of an analog channel stream.
    /// </summary>
    public enum enAnalogSubType
    {
        RAW_DATA_CHANNEL,
        AuxiliaryData,
        DigitalData,
        DacData
    }

    /// <summary>
    /// Kind of an event stream.
    /// </summary>
    public enum enEventSubType
    {
        DigitalEvent,
        StimulusEvent
    }

    /// <summary>
    /// Kind of a segment stream.
    /// </summary>
    public enum enSegmentSubType
    {
        SPIKE
    }

    /// <summary>
    /// Kind of a time stamp stream.
    /// </summary>
    public enum enTimeStampSubType
    {
        TimeStamp
    }

    /// <summary>
    /// Kind of the segments of one segment entity.
    /// </summary>
    public enum enSegmentType
    {
        Spike,
        Average
    }

    /// <summary>
    /// Physical quantity of a unit. none and Volt are the same values as enNone and enVolt.
    /// </summary>
    public enum enUnit
    {
        enNone,
        enVolt,
        enAmpere,
        enCelsius,
        enSecond,
        none = enNone,
        Volt = enVolt
    }

    /// <summary>
    /// Element type of samples and of the fields of stored records.
    /// </summary>
    public enum enRawDataType
    {
        Byte,
        SByte,
        Char,
        RawChar,
        Int,
        Int16,
        Int32,
        RawInt32,
        Int64,
        RawInt64,
        Long,
        Single,
        Double,
        String,
        Text,
        hString,
        hInteger,
        TwoByte,
        FourByte,
        EightByte,
        UTwoByte,
        UFourByte,
        UEightByte
    }

    /// <summary>
    /// State of a data queue.
    /// </summary>
    public enum enDataQueueState
    {
        Started,
        Finished
    }

    /// <summary>
    /// Sensor chip: nMos16 and nMos32 differ in their sensor pitch.
    /// </summary>
    public enum enChipType
    {
        Unknown,
        nMos16,
        nMos32
    }

    /// <summary>
    /// Where the data come from.
    /// </summary>
    public enum enSourceType
    {
        SensorChip,
        Simulator
    }

    /// <summary>
    /// Signal of the simulator.
    /// </summary>
    public enum enSimulatorSignalType
    {
        Spike
    }

    internal static class RawDataTypeExtensions
    {
        /// <summary>
        /// Bytes per sample of the type; strings count as one pointer.
        /// </summary>
        public static int Bytes(this enRawDataType type)
        {
            switch (type)
            {
                case enRawDataType.Byte:
                case enRawDataType.SByte:
                case enRawDataType.Char:
                    return 1;
                case enRawDataType.Int16:
                case enRawDataType.TwoByte:
                case enRawDataType.UTwoByte:
                    return 2;
                case enRawDataType.Int:
                case enRawDataType.Int32:
                case enRawDataType.RawInt32:
                case enRawDataType.FourByte:
                case enRawDataType.UFourByte:
                case enRawDataType.Single:
                case enRawDataType.hInteger:
                    return 4;
                default:
                    return 8;
            }
        }
    }
}
