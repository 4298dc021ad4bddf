namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// File-wide meta data. No caller sets or reads a field of it, so there is nothing to store
    /// yet; Write and Read are where the Writer and the Reader hand it the file.
    /// </summary>
    public class FileMeta
    {
        public void Write(Hdf5File file)
        {
        }

        public void Read(Hdf5File file)
        {
        }
    }

    /// <summary>
    /// The lab book of a recording, kept in attributes of the file root named "LB.*".
    /// Writer.UpdateAcquisitionDuration updates LB.RecordingDuration.
    /// </summary>
    public class LabBook
    {
        public long RecordingDuration { get; private set; }

        public void Write(Hdf5File file)
        {
            file.Attributes.Add("LB.RecordingDuration", RecordingDuration);
        }

        public void Read(Hdf5File file)
        {
            if (file.Attributes.Contains("LB.RecordingDuration"))
            {
                RecordingDuration = (long)file.Attributes["LB.RecordingDuration"].Value;
            }
        }
    }

    /// <summary>
    /// Meta data of the source of an acquisition. As with FileMeta, no caller gives it a field.
    /// </summary>
    public class DataSourceMeta
    {
        public void Write(Hdf5Group group)
        {
        }

        public void Read(Hdf5Group group)
        {
        }
    }
}
