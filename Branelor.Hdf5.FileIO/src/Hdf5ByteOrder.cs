/*
 * Lists the little-endian, big-endian and None byte-order values.
 */
namespace Branelor.Hdf5.FileIO
{
    public enum Hdf5ByteOrder
    {
        LittleEndian,
        BigEndian,
        None,
    }
}
