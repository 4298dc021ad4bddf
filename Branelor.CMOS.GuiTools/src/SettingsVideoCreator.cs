/*
 * Holds the video export parameters: frame size, input and output frame rates, codec, container
 * format, playback speed and whether a timestamp is drawn. Each property setter stores its value
 * and, while the inherited Notify flag is on, raises EvtReset carrying this object, so a listener
 * can re-apply every setting after any single change. Copy brings all values over from another
 * instance. ToArray, ToObject and GetH5DataType describe the same eight fields in the same order
 * for binary storage.
 */
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using static BranelorVideoCreator.VideoCreatorSettings;

namespace Branelor.CMOS.GuiTools
{
    public class SettingsVideoCreator : SettingsBase
    {
        #region - (nested subclasses) ----------------------------------------

        public class SettingsEventArgs : EventArgs
        {
            public SettingsVideoCreator Settings { get; private set; }
            public SettingsEventArgs(SettingsVideoCreator settings)
            {
                Settings = settings;
            }
        }

        #endregion

        #region - (construcotr) ----------------------------------------

        /// <summary>
        /// The defaults are 800×600 frames, 25 fps in and out, MJPEG in AVI, playback at 1000‰
        /// (normal speed) and the timestamp shown. Notify is already true here, so each default
        /// assignment raises EvtReset, which has no subscribers yet.
        /// </summary>
        public SettingsVideoCreator(string instance)
        {
            // Combines the static Type and TypeID with the caller's instance name and a fresh
            // GUID, so two instances with the same name still get different IDs.
            ID = new Identifier(Type, TypeID, instance, System.Guid.NewGuid());
            Version = 1;
            Notify = true;
            FrameSize = new Size(800, 600);
            InputFrameRate = 25;
            OutputFrameRate = 25;
            Codec = enCodec.MJPEG;
            Format = enFormat.AVI;
            PlaybackSpeedFactor = 1000;
            ShowTimestamp = true;
        }

        #endregion

        #region - (events) ---------------------------------------------------

        /// <summary>
        /// Raised after each property change while Notify is on, and once at the end of
        /// Copy(SettingsVideoCreator).
        /// </summary>
        public event EventHandler<SettingsEventArgs> EvtReset;

        #endregion

        #region - (properties) ------------------------------------------------

        /// <summary>
        /// Every setter follows this pattern: store the value, then raise EvtReset when Notify is
        /// on. No value is checked or clamped.
        /// </summary>
        public Size FrameSize
        {
            get
            {
                return frameSize;
            }
            set
            {
                frameSize = value;
                if (Notify)
                    EvtReset?.Invoke(this, new SettingsEventArgs(this));
            }
        }

        public int InputFrameRate
        {
            get
            {
                return inputFrameRate;
            }
            set
            {
                inputFrameRate = value;
                if (Notify)
                    EvtReset?.Invoke(this, new SettingsEventArgs(this));
            }
        }

        public int OutputFrameRate
        {
            get
            {
                return outputFrameRate;
            }
            set
            {
                outputFrameRate = value;
                if (Notify)
                    EvtReset?.Invoke(this, new SettingsEventArgs(this));
            }
        }

        public enCodec Codec
        {
            get
            {
                return codec;
            }
            set
            {
                codec = value;
                if (Notify)
                    EvtReset?.Invoke(this, new SettingsEventArgs(this));
            }
        }

        public enFormat Format
        {
            get
            {
                return format;
            }
            set
            {
                format = value;
                if (Notify)
                    EvtReset?.Invoke(this, new SettingsEventArgs(this));
            }
        }

        /// <summary>
        /// Factor of normal video playback (100% = 1000‰)
        /// </summary>
        public int PlaybackSpeedFactor
        {
            get
            {
                return playbackSpeedFactor;
            }
            // Values are per mille: 500 plays at half speed and 2000 at double speed.
            set
            {
                playbackSpeedFactor = value;
                if (Notify)
                    EvtReset?.Invoke(this, new SettingsEventArgs(this));
            }
        }

        /// <summary>
        /// Add time stamp to video.
        /// </summary>
        public bool ShowTimestamp
        {
            get
            {
                return showTimestamp;
            }
            set
            {
                showTimestamp = value;
                if (Notify)
                    EvtReset?.Invoke(this, new SettingsEventArgs(this));
            }
        }

        #endregion

        #region - (public methods)

        /// <summary>
        /// Turns Notify off so the seven assignments raise nothing, then raises a single EvtReset.
        /// Notify is left true afterwards even if it was false on entry, and the final event is
        /// raised without checking it.
        /// </summary>
        public void Copy(SettingsVideoCreator source)
        {
            Notify = false;

            FrameSize = new Size(source.FrameSize.Width, source.FrameSize.Height);
            InputFrameRate = source.InputFrameRate;
            OutputFrameRate = source.OutputFrameRate;
            Codec = source.Codec;
            Format = source.Format;
            PlaybackSpeedFactor = source.PlaybackSpeedFactor;
            ShowTimestamp = source.ShowTimestamp;

            Notify = true;
            EvtReset?.Invoke(this, new SettingsEventArgs(this));
        }

        /// <summary>
        /// Sources of any other type are ignored. Unlike the typed overload, this one does not
        /// touch Notify, so while Notify is on each assignment raises its own EvtReset before
        /// NotifyReset runs.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            if (copyFrom is SettingsVideoCreator)
            {
                SettingsVideoCreator from = (copyFrom as SettingsVideoCreator);

                Codec = from.Codec;
                Format = from.Format;
                FrameSize = new Size(from.FrameSize.Width, from.frameSize.Height);
                InputFrameRate = from.InputFrameRate;
                OutputFrameRate = from.OutputFrameRate;
                PlaybackSpeedFactor = from.PlaybackSpeedFactor;
                ShowTimestamp = from.ShowTimestamp;

                NotifyReset();
            }
        }

        /// <summary>
        /// Read by the constructor to build each instance's Identifier.
        /// </summary>
        public static string Type = "SettingsVideoCreator";
        public static Guid TypeID = new Guid("DE316AC6-AD66-4D78-ACC4-E3F29BD40991");

        /// <summary>
        /// Writes a 44-byte record at the offsets marked on each line. Codec, Format and
        /// ShowTimestamp are not stored as text: each is copied into unmanaged memory with
        /// Marshal.StringToHGlobalAnsi, and the record holds that 64-bit address. Width, height,
        /// both frame rates and the speed factor are stored as 32-bit integers.
        /// </summary>
        public override byte[] ToArray()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            bw.Write(Marshal.StringToHGlobalAnsi(Codec.ToString().Trim()).ToInt64());                  //  0
            bw.Write(Marshal.StringToHGlobalAnsi(Format.ToString().Trim()).ToInt64());                 //  8
            bw.Write(FrameSize.Width);                                                                 // 16
            bw.Write(FrameSize.Height);                                                                // 20
            bw.Write(InputFrameRate);                                                                  // 24
            bw.Write(outputFrameRate);                                                                 // 28
            bw.Write(PlaybackSpeedFactor);                                                             // 32
            bw.Write(Marshal.StringToHGlobalAnsi(ShowTimestamp.ToString().Trim()).ToInt64());          // 36

            return ms.ToArray();
        }

        /// <summary>
        /// Reads the fields in ToArray's order and assigns them through the property setters, so
        /// each one raises EvtReset while Notify is on. The three 64-bit values are turned back
        /// into strings with PtrToStringAnsi and then parsed. Enum.Parse throws for a name that is
        /// not an enCodec or enFormat member, and bool.Parse accepts the True/False text that
        /// bool.ToString wrote.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(buffer));

            Codec = (enCodec)Enum.Parse(typeof(enCodec), Marshal.PtrToStringAnsi(new IntPtr(br.ReadInt64())));
            Format = (enFormat)Enum.Parse(typeof(enFormat), Marshal.PtrToStringAnsi(new IntPtr(br.ReadInt64())));
            int width = br.ReadInt32();
            int height = br.ReadInt32();
            FrameSize = new System.Drawing.Size(width, height);
            InputFrameRate = br.ReadInt32();
            OutputFrameRate = br.ReadInt32();
            PlaybackSpeedFactor = br.ReadInt32();
            ShowTimestamp = bool.Parse(Marshal.PtrToStringAnsi(new IntPtr(br.ReadInt64())));
        }

        /// <summary>
        /// Names each field of the ToArray record with its storage type, in the same order. Adding
        /// a field means changing this list, ToArray and ToObject together.
        /// </summary>
        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("Codec", enRawDataType.Char),
                new Tuple<string, enRawDataType>("Format", enRawDataType.Char),
                new Tuple<string, enRawDataType>("FrameWidth", enRawDataType.Int),
                new Tuple<string, enRawDataType>("FrameHeight", enRawDataType.Int),
                new Tuple<string, enRawDataType>("InputFrameRate", enRawDataType.Int),
                new Tuple<string, enRawDataType>("OutputFrameRate", enRawDataType.Int),
                new Tuple<string, enRawDataType>("PlaybackSpeedFactor", enRawDataType.Int),
                new Tuple<string, enRawDataType>("ShowTimestamp", enRawDataType.Char)
            };
        }

        #endregion

        #region - (variables) ------------------------------------------------

        private Size frameSize;
        private int inputFrameRate;
        private int outputFrameRate;
        private enCodec codec;
        private enFormat format;
        private int playbackSpeedFactor;
        private bool showTimestamp;
        #endregion
    }
}
