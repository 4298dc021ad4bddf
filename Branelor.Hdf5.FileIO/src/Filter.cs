namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// A filter of the dataset pipeline, keyed by its TypeId. Shuffling needs no setting.
    /// </summary>
    public class Filter
    {
        public enum TypeId
        {
            SHUFFLING,
            GZIP
        }
    }

    /// <summary>
    /// Deflate compression; the level runs from 0 (none) to 9 (smallest).
    /// </summary>
    public class GzipFilter : Filter
    {
        public int CompressionLevel { get; set; }
    }
}
