using System.Drawing;

namespace BranelorVideoCreator
{
    /// <summary>
    /// Container, codec, frame rates and frame size of the video the VideoCreator writes.
    /// </summary>
    public class VideoCreatorSettings
    {
        #region - (nested subclasses) ----------------------------------------

        public enum enCodec
        {
            MJPEG
        }

        public enum enFormat
        {
            AVI
        }

        #endregion

        #region - (public properties) ----------------------------------------

        public enFormat Format { get; set; } = enFormat.AVI;
        public enCodec Codec { get; set; } = enCodec.MJPEG;

        /// <summary>
        /// Rate of the frames given to Add: InputFrameRate / InputFrameRateDenom frames per second.
        /// </summary>
        public int InputFrameRate { get; set; } = 25;
        public int InputFrameRateDenom { get; set; } = 1;

        /// <summary>
        /// Frames per second of the written file; frames are repeated or dropped to keep the input timing.
        /// </summary>
        public int OutputFrameRate { get; set; } = 25;

        /// <summary>
        /// Size of the written frames; bitmaps of another size are scaled to it.
        /// </summary>
        public Size OutputSize { get; set; } = new Size(800, 600);

        #endregion
    }
}
