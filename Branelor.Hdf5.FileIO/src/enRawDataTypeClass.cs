/*
 * Broad classes of raw data types, with Undefined as the first value.
 */
using System;

namespace Branelor.Hdf5.FileIO
{
    public enum enRawDataTypeClass {
        Undefined,
        Integer,
        Float,
        String,
        Compound,
    }
}
