using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace BranelorVideoCreator
{
    /// <summary>
    /// Writes bitmaps to a Motion-JPEG AVI file: RIFF 'AVI ' with hdrl (avih, one video strl),
    /// a movi list of '00dc' chunks holding one JPEG frame each, and an idx1 index.
    /// </summary>
    public class VideoCreator
    {
        #region - (constructor) ----------------------------------------------

        /// <param name="flag">The callers give no hint what it means; it does not change the output.</param>
        public VideoCreator(bool flag)
        {
            Settings = new VideoCreatorSettings();
        }

        #endregion

        #region - (public properties) ----------------------------------------

        public VideoCreatorSettings Settings { get; private set; }

        #endregion

        #region - (public methods) -------------------------------------------

        /// <summary>
        /// Creates (or overwrites) the video file.
        /// </summary>
        public void Initialize(string fileName)
        {
            writer?.Close();
            writer = new BinaryWriter(File.Create(fileName));
        }

        /// <summary>
        /// Takes frame size and rates from Settings and writes the file header.
        /// </summary>
        public void Start()
        {
            size = Settings.OutputSize;
            outputRate = Settings.OutputFrameRate;
            inputRate = Settings.InputFrameRate;
            inputRateDenom = Settings.InputFrameRateDenom;
            inputFrames = 0;
            maxChunk = 0;
            moviSize = 4;
            riffSize = 216;
            index.Clear();
            WriteHeaders();
        }

        /// <summary>
        /// Adds one input frame, scaled to OutputSize when its size differs. To keep the input timing at the
        /// output frame rate the frame is written as often as output frames fall into its time (maybe never).
        /// </summary>
        public void Add(Bitmap bm)
        {
            long copies = OutputFramesBefore(inputFrames + 1) - OutputFramesBefore(inputFrames);
            inputFrames++;
            if (copies == 0)
                return;

            byte[] jpeg;
            using (MemoryStream ms = new MemoryStream())
            {
                if (bm.Size == size)
                    bm.Save(ms, jpegCodec, null);
                else
                    using (Bitmap scaled = new Bitmap(size.Width, size.Height))
                    {
                        using (Graphics g = Graphics.FromImage(scaled))
                            g.DrawImage(bm, 0, 0, size.Width, size.Height);
                        scaled.Save(ms, jpegCodec, null);
                    }
                jpeg = ms.ToArray();
            }

            for (long i = 0; i < copies; i++)
            {
                index.Add(new KeyValuePair<int, int>((int)(writer.BaseStream.Position - moviTagPosition), jpeg.Length));
                WriteFourCC("00dc");
                writer.Write(jpeg.Length);
                writer.Write(jpeg);
                if (jpeg.Length % 2 == 1)
                    writer.Write((byte)0);
            }
            maxChunk = Math.Max(maxChunk, jpeg.Length);
        }

        /// <summary>
        /// Writes the index, completes the header and closes the file.
        /// </summary>
        public void Stop()
        {
            if (writer == null)
                return;

            moviSize = (int)(writer.BaseStream.Position - moviTagPosition);
            WriteFourCC("idx1");
            writer.Write(index.Count * 16);
            foreach (KeyValuePair<int, int> entry in index)
            {
                WriteFourCC("00dc");
                writer.Write(0x10);         // AVIIF_KEYFRAME
                writer.Write(entry.Key);    // offset from the 'movi' tag
                writer.Write(entry.Value);
            }
            riffSize = (int)(writer.BaseStream.Position - 8);

            writer.Seek(0, SeekOrigin.Begin);
            WriteHeaders();
            writer.Close();
            writer = null;
        }

        #endregion

        #region - (private methods) ------------------------------------------

        /// <summary>
        /// Output frames that start before input frame n starts: ceil(n * outputRate * denom / inputRate).
        /// </summary>
        private long OutputFramesBefore(long n)
        {
            return (n * outputRate * inputRateDenom + inputRate - 1) / inputRate;
        }

        /// <summary>
        /// Writes the 224 header bytes up to the movi data; sizes and counts are those known so far.
        /// </summary>
        private void WriteHeaders()
        {
            int frames = index.Count;

            WriteFourCC("RIFF");
            writer.Write(riffSize);
            WriteFourCC("AVI ");

            WriteFourCC("LIST");
            writer.Write(192);
            WriteFourCC("hdrl");

            WriteFourCC("avih");
            writer.Write(56);
            writer.Write(1000000 / outputRate);     // microseconds per frame
            writer.Write(maxChunk * outputRate);    // max bytes per second
            writer.Write(0);                        // padding granularity
            writer.Write(0x10);                     // AVIF_HASINDEX
            writer.Write(frames);
            writer.Write(0);                        // initial frames
            writer.Write(1);                        // streams
            writer.Write(maxChunk);                 // suggested buffer size
            writer.Write(size.Width);
            writer.Write(size.Height);
            writer.Write(new byte[16]);             // reserved

            WriteFourCC("LIST");
            writer.Write(116);
            WriteFourCC("strl");

            WriteFourCC("strh");
            writer.Write(56);
            WriteFourCC("vids");
            WriteFourCC("MJPG");
            writer.Write(0);                        // flags
            writer.Write((short)0);                 // priority
            writer.Write((short)0);                 // language
            writer.Write(0);                        // initial frames
            writer.Write(1);                        // scale
            writer.Write(outputRate);               // rate: rate / scale frames per second
            writer.Write(0);                        // start
            writer.Write(frames);                   // length
            writer.Write(maxChunk);                 // suggested buffer size
            writer.Write(-1);                       // quality
            writer.Write(0);                        // sample size
            writer.Write((short)0);                 // frame rectangle
            writer.Write((short)0);
            writer.Write((short)size.Width);
            writer.Write((short)size.Height);

            WriteFourCC("strf");                    // BITMAPINFOHEADER
            writer.Write(40);
            writer.Write(40);
            writer.Write(size.Width);
            writer.Write(size.Height);
            writer.Write((short)1);                 // planes
            writer.Write((short)24);                // bit count
            WriteFourCC("MJPG");
            writer.Write(size.Width * size.Height * 3);
            writer.Write(new byte[16]);             // resolution, colours

            WriteFourCC("LIST");
            writer.Write(moviSize);
            moviTagPosition = writer.BaseStream.Position;
            WriteFourCC("movi");
        }

        private void WriteFourCC(string fourCC)
        {
            writer.Write(Encoding.ASCII.GetBytes(fourCC));
        }

        #endregion

        #region - (variables) ------------------------------------------------

        private static readonly ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageEncoders().First(c => c.MimeType == "image/jpeg");

        private BinaryWriter writer;
        private Size size;
        private int outputRate;
        private int inputRate;
        private int inputRateDenom;
        private long inputFrames;
        private int maxChunk;
        private int moviSize;
        private int riffSize;
        private long moviTagPosition;
        private List<KeyValuePair<int, int>> index = new List<KeyValuePair<int, int>>();

        #endregion
    }
}
