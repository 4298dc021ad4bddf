using Branelor.CMOS.DeviceSettings;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    public enum enProcessingMode {Segment, File, Browse, Batch }
    public enum enToolState {Idle, Busy, Disabled}
    /// <summary>
    /// base class of a tool; defines interfaces for connection to GUI control and handling of tool state
    /// </summary>
    public interface ICMosToolView
    {
        void SetMode(enProcessingMode mode);
    }
}
