/*
 * Composes video frames: each incoming bitmap is drawn on a white canvas of the configured frame
 * size, enlarged by an integer scale factor and centred, with an optional colour legend to its
 * right and an optional timestamp below. The composed frame is then passed to the
 * BranelorVideoCreator writer. Calls go Prepare(file), Start, any number of Add calls, then Stop,
 * and Add does nothing unless State is Recording. SetLegend has to run before Start, because Start
 * copies the settings to the writer and computes the scale factor, which subtracts the legend
 * width. Settings changes are re-applied at once, except while recording.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using BranelorVideoCreator;

namespace Branelor.CMOS.GuiTools
{
    public class VideoCreator
    {
        #region - (nested subclasses) ----------------------------------------

        public enum enState
        {
            Idle,
            /// <summary>
            /// Set by Prepare; Start does not check for this state.
            /// </summary>
            Prepared,
            Recording
        }

        #endregion

        #region - (constructor) ----------------------------------------------

        /// <summary>
        /// Subscribes to the settings' EvtReset so later changes reach the writer. The writer's own
        /// settings are first filled in by Start or by the first settings change.
        /// </summary>
        public VideoCreator()
        {
            settings = new SettingsVideoCreator("SettingsVideoControl");
            settings.EvtReset += OnSettingsReset;
            writer = new global::BranelorVideoCreator.VideoCreator(false);
            State = enState.Idle;
        }

        #endregion

        #region - (public properties) ----------------------------------------

        public enState State { get; private set; }
        public SettingsVideoCreator Settings { get { return settings; } }

        #endregion

        #region - (public methods) -------------------------------------------

        /// <summary>
        /// Renders a ColorMapLegend control 50 px wide and 70% of the current frame height into a
        /// bitmap, disposing any earlier one. For example, a 600 px frame gives a 420 px legend.
        /// The height follows FrameSize at the time of this call and is not changed by later
        /// FrameSize changes.
        /// </summary>
        public void SetLegend(string labelMin, string labelMax, List<Color> colorPalette)
        {
            hasLegend = true;

            ColorMapLegend legend = new ColorMapLegend();
            legend.Create(colorPalette);
            legend.LabelMin = labelMin;
            legend.LabelMax = labelMax;
            legend.BackColor = Color.White;
            legend.Width = 50;
            legend.Height = (int)(settings.FrameSize.Height * 0.7);
            legend.Refresh();

            legendBitmap?.Dispose();
            legendBitmap = new Bitmap(legend.Width, legend.Height);
            legend.DrawToBitmap(legendBitmap, new Rectangle(0, 0, legend.Width, legend.Height));
            legend.Dispose();
        }

        /// <summary>
        /// Ignored while recording, so the output file name cannot change under a running writer.
        /// </summary>
        public void Prepare(string file)
        {
            if (State != enState.Recording)
            {
                fileName = file;
                State = enState.Prepared;
            }
        }

        /// <summary>
        /// Does not check State: without Prepare, the writer is initialized with the empty default
        /// file name. Settings are applied just before Initialize, so the writer starts with the
        /// current format, codec, rates and size.
        /// </summary>
        public void Start()
        {
            UpdateFromSettings();
            writer.Initialize(fileName);
            writer.Start();
            State = enState.Recording;
        }

        /// <summary>
        /// Frames that arrive in any other state are dropped silently. A new canvas is built and
        /// disposed for every frame. The legend and timestamp are positioned from the scaled
        /// bitmap's left edge and width.
        /// </summary>
        public void Add(Bitmap bm, long timeStamp)
        {
            if (State == enState.Recording)
            {
                using (Bitmap frame = new Bitmap(settings.FrameSize.Width, settings.FrameSize.Height))
                {
                    using (Graphics g = Graphics.FromImage(frame))
                    {
                        // fill with white
                        using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(Color.White))
                            g.FillRectangle(b, 0, 0, settings.FrameSize.Width, settings.FrameSize.Height);

                        // calculate and draw bitmap location
                        Point bitmapLocation = GetBitmapPosition(bm.Width, bm.Height);
                        DrawBitmap(g, bm, bitmapLocation);

                        // draw legend
                        if (hasLegend)
                            DrawLegend(g, bitmapLocation.X, scaleFactor * bm.Width);

                        // draw time stamp
                        if (settings.ShowTimestamp)
                            DrawTimestamp(g, timeStamp, bitmapLocation.X, scaleFactor * bm.Width);

                    }
                    writer.Add(frame);
                }
            }
        }

        #endregion

        #region - (private methods) ------------------------------------------

        /// <summary>
        /// The lock keeps Start and a settings event from interleaving the writer update and the
        /// scale-factor update.
        /// </summary>
        private void UpdateFromSettings()
        {
            lock (updateSettings)
            {
                UpdateVideoCreatorSettings();
                UpdateScaleFactor();
            }
        }

        /// <summary>
        /// Divides the usable width and height by the 65×65 grid and keeps the smaller integer
        /// result. Example: 800×600 with a 50 px legend and a timestamp gives (800−50)/65 = 11 and
        /// (600−30)/65 = 8, so the scale is 8. A frame too small to fit 65 pixels plus these
        /// margins gives 0, and the bitmap is then drawn with zero size.
        /// </summary>
        private void UpdateScaleFactor()
        {
            int widthScaleFactor = settings.FrameSize.Width;
            if (hasLegend)
                widthScaleFactor -= legendBitmap.Width;
            widthScaleFactor /= columnCount; // CMOS has 65 columns

            int heightScaleFactor = settings.FrameSize.Height;
            if (settings.ShowTimestamp)
                heightScaleFactor -= timeStampHeight;
            heightScaleFactor /= rowCount;  // CMOS has 65 rows

            scaleFactor = Math.Min(widthScaleFactor, heightScaleFactor);
        }

        private void UpdateVideoCreatorSettings()
        {
            writer.Settings.Format = settings.Format;
            writer.Settings.Codec = settings.Codec;
            writer.Settings.InputFrameRate = settings.InputFrameRate;
            writer.Settings.InputFrameRateDenom = 1;
            writer.Settings.OutputFrameRate = settings.OutputFrameRate;
            writer.Settings.OutputSize = settings.FrameSize;
        }

        /// <summary>
        /// Centres the scaled bitmap, then shifts it left by half the legend width and up by 15 px
        /// when a timestamp is shown. Continuing the 800×600 example with a 65×65 bitmap at scale
        /// 8: left = (800−520)/2 − 25 = 115 and top = (600−520)/2 − 15 = 25.
        /// </summary>
        private System.Drawing.Point GetBitmapPosition(int bitmapWidth, int bitmapHeight)
        {
            int left = settings.FrameSize.Width - scaleFactor * bitmapWidth;
            left /= 2;

            int top = settings.FrameSize.Height - scaleFactor * bitmapHeight;
            top /= 2;

            if(hasLegend)
                left -= legendBitmap.Width / 2;
            if (settings.ShowTimestamp)
                top -= 15;

            return new Point(left, top);
        }

        /// <summary>
        /// Nearest-neighbour sampling with a half-pixel offset keeps each source pixel a sharp
        /// scale×scale block instead of blurring it.
        /// </summary>
        private void DrawBitmap(Graphics g, Bitmap bm, Point location)
        {
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            g.DrawImage(bm, new Rectangle(location.X, location.Y, scaleFactor * bm.Width, scaleFactor * bm.Height));
        }

        /// <summary>
        /// Places the legend against the bitmap's right edge, vertically centred and raised 15 px
        /// like the bitmap when a timestamp is shown. Example: a 420 px legend in a 600 px frame
        /// gives top = (600−420)/2 − 15 = 75.
        /// </summary>
        private void DrawLegend(Graphics g, int bitmapLeft, int bitmapWidth)
        {
            int left = bitmapLeft + bitmapWidth;

            int top = settings.FrameSize.Height - legendBitmap.Height;
            top /= 2;
            if (settings.ShowTimestamp)
                top -= 15;

            g.DrawImage(legendBitmap, new Rectangle(left, top, legendBitmap.Width, legendBitmap.Height));
        }

        /// <summary>
        /// Centres the text horizontally under the bitmap and vertically within the bottom 30 px
        /// band of the frame.
        /// </summary>
        private void DrawTimestamp(Graphics g, long timeStamp, int bitmapLeft, int bitmapWidth)
        {
            string timestamp = TimestampToString(timeStamp);
            Font font = new Font(System.Drawing.FontFamily.GenericSansSerif, 12, System.Drawing.FontStyle.Bold);

            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            SizeF textSize = g.MeasureString(timestamp, font);

            float left = bitmapLeft + (bitmapWidth - textSize.Width) / 2;
            float top = settings.FrameSize.Height - ((timeStampHeight + textSize.Height) / 2);

            using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(Color.Black))
                g.DrawString(timestamp, font, b, new PointF(left, top));
        }

        /// <summary>
        /// Takes microseconds and splits them into seconds, milliseconds and microseconds, padding
        /// the last two to three digits. Example: 1234567 gives "1:234:567   [s:ms:µs]". For −1500
        /// the sign is stripped first and prefixed at the end, giving "-0:001:500   [s:ms:µs]". For
        /// long.MinValue, Math.Abs throws OverflowException.
        /// </summary>
        private static string TimestampToString(long timeStamp)
        {
            bool negative = timeStamp < 0;
            timeStamp = Math.Abs(timeStamp);

            int seconds = (int)(timeStamp * 1e-6);
            timeStamp -= seconds * 1000000L;
            int milliseconds = (int)(timeStamp * 1e-3);
            timeStamp -= milliseconds * 1000L;
            int microseconds = (int)timeStamp;
            string timestamp = String.Format("{0}:{1}:{2}   [s:ms:µs]", seconds, milliseconds.ToString("000"), microseconds.ToString("000"));
            if (negative)
                timestamp = "-" + timestamp;
            return timestamp;
        }

        /// <summary>
        /// State goes to Idle before the writer stops, so any Add made after this point returns
        /// without writing.
        /// </summary>
        public void Stop()
        {
            State = enState.Idle;
            writer.Stop();
        }

        #endregion

        #region - (event handler) --------------------------------------------

        /// <summary>
        /// Changes made while recording are not lost, because Start re-reads the settings the next
        /// time it runs.
        /// </summary>
        private void OnSettingsReset(object sender, SettingsVideoCreator.SettingsEventArgs e)
        {
            // Do not allow reset during recording
            if (State != enState.Recording)
                UpdateFromSettings();
        }

        #endregion

        #region - (variables) ------------------------------------------------

        private object updateSettings = new object();

        global::BranelorVideoCreator.VideoCreator writer;

        private SettingsVideoCreator settings;
        /// <summary>
        /// Recomputed by UpdateScaleFactor; stays 1 until Start or the first settings change.
        /// </summary>
        private int scaleFactor = 1;
        private string fileName = "";
        /// <summary>
        /// The scale factor is computed for this fixed grid, not from the size of the bitmaps
        /// passed to Add.
        /// </summary>
        private const int columnCount = 65;
        private const int rowCount = 65;

        /// <summary>
        /// Height of the band reserved at the bottom of the frame for the timestamp.
        /// </summary>
        private const int timeStampHeight = 30;
        private System.Drawing.Bitmap legendBitmap;
        private bool hasLegend;

        #endregion
    }

}
