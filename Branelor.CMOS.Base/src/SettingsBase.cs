/*
 * Abstract base for serializable tool settings: subclasses turn themselves into a byte array and
 * back, describe their HDF5 field layout, and copy values from another instance.
 */
using System;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    [Serializable()]
    public abstract class SettingsBase
    {
        public int Version { get; protected set; }
        public bool Notify { get; set; }

        public Identifier ID { get; protected set; }

        public event Action EvtReset;

        public SettingsBase()
        {
            Version = 1;
        }

        protected void NotifyReset()
        {
            EvtReset?.Invoke();
        }

        public abstract byte[] ToArray();
        /// <summary>
        /// The version is passed in so a subclass can choose how to read the buffer; the base
        /// constructor sets Version to 1.
        /// </summary>
        public abstract void ToObject(byte[] buffer, int version);

        public abstract List<Tuple<string, enRawDataType>> GetH5DataType();


        public abstract void Copy(SettingsBase copyFrom);
    }
}
