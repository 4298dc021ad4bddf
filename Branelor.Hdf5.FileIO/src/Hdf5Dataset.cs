using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using HDF.PInvoke;
using Branelor.DataStream;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Wraps one dataset handle. A dataset grows along a single growing dimension, which defaults
    /// to dimension 0. fileOffset marks the next free position along that dimension for writes, or
    /// the next unread position for chunk reads.
    /// </summary>
    public class Hdf5Dataset : Hdf5Object, IHasAttributes, IHasName
    {
        // Writing to dataset buffers data until the size of dimMem is reached when calling WriteToBuffer
        private int growingDimension = 0;
        private bool useBuffer = false;
        
        /// <summary>
        /// Starts with one byte so the first size check reallocates. The buffer is reused across
        /// reads, so a returned byte packet shares this array and is overwritten by the next read.
        /// </summary>
        private byte[] dataBuffer = new byte[1];

        // Reading chunks from dataset --> For memory dataspace
        private long mSpaceId = 0;
        /// <summary>
        /// Byte position in dataBuffer where the next WriteToBuffer copy starts.
        /// </summary>
        private int bufferIndex = 0;
        /// <summary>
        /// Counts items along the growing dimension, not bytes. The buffer is flushed when this
        /// equals dimMem[growingDimension].
        /// </summary>
        private ulong bufferedItems = 0;

        // Offset an count for partial dataset writing/reading simultaneously holding memory space and file space
        ulong[] fileOffset;
        /// <summary>
        /// The count arrays hold the full extent in every non-growing dimension. Only the
        /// growing-dimension entry changes per write or read.
        /// </summary>
        ulong[] fileCount;
        ulong[] memOffset;
        ulong[] memCount;
        /// <summary>
        /// Buffer shape when writing. After Open it is the chunk shape, which sets the size of each
        /// ReadNextChunk step.
        /// </summary>
        ulong[] dimMem;

        private readonly Hdf5Attributes m_Attributes = null;
        private enMode mode = enMode.Undefined;

        /// <summary>
        /// Wraps a dataset that is already open. No offsets are set up here, so reads and writes
        /// need Open or Initialize first.
        /// </summary>
        internal Hdf5Dataset(long _fileId, long _id, string _path)
        {
            FileId = _fileId;
            Id = _id;
            // Initially creating name and path from absolute path
            // FullPath of path changes when add this object to groups        
            Path = new Hdf5Path(_path);
            Name = Path.Name;

            m_Attributes = new Hdf5Attributes(this);
            AttributeHelper.LoadAttributes(m_Attributes);

            FileSpace = new Hdf5Dataspace();
        }

        /// <summary>
        /// Id -1 means not yet created or opened. Initialize or Open must run before any read or
        /// write.
        /// </summary>
        internal Hdf5Dataset(long _fileId, string _path)
        {
            FileId = _fileId;
            Id = -1;

            // Initially creating name and path from absolute path.
            // FullPath of path changes when the object is added to groups.       
            Path = new Hdf5Path(_path);
            Name = Path.Name;

            m_Attributes = new Hdf5Attributes(this);
            AttributeHelper.LoadAttributes(m_Attributes);

            FileSpace = new Hdf5Dataspace();
        }

        /// <summary>
        /// Dataset name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Data type of dataset.
        /// </summary>
        public Hdf5DataType DataType { get; set; }

        /// <summary>
        /// File space informations, like current dimensions, maximum dimensions...
        /// </summary>
        public Hdf5Dataspace FileSpace { get; set; }

        /// <summary>
        /// Attributes stored in this dataset.
        /// </summary>
        public Hdf5Attributes Attributes { get { return m_Attributes; } }

        /// <summary>
        /// Layout of the dataset.
        /// </summary>
        public H5D.layout_t Layout { get; private set; }

        /// <summary>
        /// First frame number of data stored in the dataset.
        /// </summary>
        public long From { get; set; }

        /// <summary>
        /// Last frame number of data stored in the dataset.
        /// </summary>
        public long To { get; set; }

        /// <summary>
        /// Creates a new 1-dimensional extendible dataset.
        /// </summary>
        /// <param name="filterPipeline"></param>
        /// <param name="dataType"></param>
        /// <param name="chunkItems"></param>
        /// <returns></returns>
        public bool Initialize(Dictionary<Filter.TypeId, Filter> filterPipeline, enRawDataType dataType, ulong chunkItems)
        {
            // Creates the dataset only when the path does not yet exist, otherwise returns false.
            // The dataset starts with length 0 and is unlimited along dimension 0, so it is
            // extended on every write.
            if (H5L.exists(FileId, Path.FullPath) <= 0)
            {
                const int rank = 1;
                ulong[] mSpaceOffset = new ulong[rank] { 0 };
                ulong[] dimMax = new ulong[rank] { H5S.UNLIMITED };
                ulong[] dimChunk = new ulong[rank] { chunkItems };
                // The native type is copied so the dataset owns its own type id.
                long dataTypeId = H5T.copy(TypeHelper.GetNativeType(dataType));

                CreateDataset(filterPipeline, rank, dataTypeId, mSpaceOffset, dimMax, dimChunk);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a buffered 1-dimensional dataset. For n-dimensional buffered datasets use overload that takes dimension arrays.
        /// </summary>
        /// <param name="dataTypes"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public bool Initialize(List<Tuple<string, enRawDataType>> dataTypes, ulong items)
        {
            // The file maximum equals the buffer length, so the dataset is fixed size and can hold
            // exactly one buffer. For example, items = 100 allows only 100 items in total.
            useBuffer = true;
            dimMem = new ulong[] { items };
            ulong[] dimFileMax = new ulong[] { items };
            ulong[] dimFileChunk = new ulong[] { items };

            var result = Initialize(null, dataTypes, dimFileMax, dimFileChunk);

            if (result)
            {
                // allocate buffer data array
                if (dataBuffer.Length != (long)items * DataType.Size)
                    dataBuffer = new byte[(long)items * DataType.Size];
            }

            return result;
        }

        /// <summary>
        /// Creates a new buffered n-dimensional compound dataset. The buffer can be flushed to file by calling WriteToBuffer with chunkItems.
        /// </summary>
        /// <param name="filterPipeline"></param>
        /// <param name="dataTypes"></param>
        /// <param name="dimBuffer">Dimension length of buffer</param>
        /// <param name="dimFileMax">Maximum dimension length of file</param>
        /// <param name="dimFileChunk">Dimension length of chunks</param>
        /// <returns></returns>
        public bool Initialize(Dictionary<Filter.TypeId, Filter> filterPipeline, List<Tuple<string, enRawDataType>> dataTypes, ulong[] dimBuffer, ulong[] dimFileMax, ulong[] dimFileChunk)
        {
            // useBuffer and dimMem are set before creating the dataset, because Close checks
            // useBuffer and flushing reads dimMem.
            useBuffer = true;
            dimMem = dimBuffer;
            var result = Initialize(filterPipeline, dataTypes, dimFileMax, dimFileChunk);

            if (result)
            {
                // allocate buffer data array
                var bufferItems = GetItemCount(dimBuffer);
                if (dataBuffer.Length != (long)bufferItems * DataType.Size)
                    dataBuffer = new byte[(long)bufferItems * DataType.Size];
            }

            return result;
        }

        /// <summary>
        /// Creates a new buffered n-dimensional dataset. The buffer can be flushed to file by calling WriteToBuffer with chunkItems.
        /// </summary>
        /// <param name="filterPipeline"></param>
        /// <param name="dataType"></param>
        /// <param name="dimBuffer"></param>
        /// <param name="dimFileMax"></param>
        /// <param name="dimFileChunk"></param>
        /// <returns></returns>
        public bool Initialize(Dictionary<Filter.TypeId, Filter> filterPipeline, enRawDataType dataType, ulong[] dimBuffer, ulong[] dimFileMax, ulong[] dimFileChunk)
        {
            useBuffer = true;
            dimMem = dimBuffer;
            var result = Initialize(filterPipeline, dataType, dimFileMax, dimFileChunk);

            if (result)
            {
                // allocate buffer data array
                var bufferItems = GetItemCount(dimBuffer);
                if (dataBuffer.Length != (long)bufferItems * DataType.Size)
                    dataBuffer = new byte[(long)bufferItems * DataType.Size];
            }

            return result;
        }

        /// <summary>
        /// Writes raw data to file buffer. e.g. pixel data of a single frame.
        /// </summary>
        /// <param name="data">data to write</param>
        /// <param name="chunkItems">number of items to write</param>
        public void WriteToBuffer(byte[] data, ulong chunkItems = 1)
        {
            // Data must fit in the space left in the buffer, otherwise an exception is thrown.
            // chunkItems is counted along the growing dimension and should match the number of
            // items in data. Data shorter than chunkItems elements (a record written without its
            // optional part) is filled with zeros, so the next record starts at its element.
            int length = Math.Max(data.Length, (int)chunkItems * DataType.Size);
            if (bufferIndex + length <= dataBuffer.Length)
            {
                Buffer.BlockCopy(data, 0, dataBuffer, bufferIndex, data.Length);
                Array.Clear(dataBuffer, bufferIndex + data.Length, length - data.Length);
                bufferedItems += chunkItems;
                bufferIndex += length;

                // The flush only triggers on exact equality. If bufferedItems jumps past the
                // buffer length, it never flushes here, only at Close.
                if (bufferedItems == dimMem[growingDimension])
                {
                    FlushBufferToFile();
                }
            }
            else
                throw new Exception();
        }

        /// <summary>
        /// Writes the bufferedItems items at fileOffset, extending the file first if needed. Errors
        /// are thrown, and the buffer counters reset only on success.
        /// </summary>
        private void FlushBufferToFile()
        {
            if (bufferedItems > 0)
            {
                try
                {
                    // memory space where data is to write
                    long mSpace = H5S.create_simple(FileSpace.Rank, dimMem, null);

                    // Extend file dataset with additional data
                    ulong[] fileDims = new ulong[FileSpace.Rank];
                    ulong[] fileMaxDims = new ulong[FileSpace.Rank];

                    H5S.get_simple_extent_dims(FileSpace.Id, fileDims, fileMaxDims);

                    // The file is extended only when the write would pass the current end. For
                    // example, with dims = 200, offset = 150 and 100 buffered items, the new
                    // length is 300.
                    if (fileDims[growingDimension] < fileOffset[growingDimension] + bufferedItems)
                    {
                        ExtendFileDataSet(fileDims[growingDimension] + bufferedItems);
                    }

                    // Only the filled part of the buffer is selected, so a partial buffer at Close
                    // writes just its valid items.
                    memCount[growingDimension] = bufferedItems;
                    fileCount[growingDimension] = bufferedItems;

                    H5S.select_hyperslab(mSpace, H5S.seloper_t.SET, memOffset, null, memCount, null);
                    H5S.select_hyperslab(FileSpace.Id, H5S.seloper_t.SET, fileOffset, null, fileCount, null);

                    // The buffer is pinned so the native write sees a fixed address.
                    GCHandle handleData = GCHandle.Alloc(dataBuffer, GCHandleType.Pinned);
                    var result = H5D.write(Id, DataType.Id, mSpace, FileSpace.Id, 0, handleData.AddrOfPinnedObject());
                    handleData.Free();

                    if (result < 0)
                        throw new Exception("Error writing dataset " + Path.FullPath);

                    // set pos of counter to next/free data
                    fileOffset[growingDimension] += bufferedItems;

                    bufferedItems = 0;
                    bufferIndex = 0;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates a new n-dimensional dataset. Be sure to set one dimensionsLength to 0. This dimension 
        /// can be extended.
        /// </summary>
        /// <param name="filterPipeline"></param>
        /// <param name="dataTypes"></param>
        /// <param name="dimFileMax"></param>
        /// <param name="dimFileChunk"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public bool Initialize(Dictionary<Filter.TypeId, Filter> filterPipeline, List<Tuple<string, enRawDataType>> dataTypes,  ulong[] dimFileMax, ulong[] dimFileChunk)
        {
            // Any dimension set to H5S.UNLIMITED starts at length 0 and becomes the growing
            // dimension. If several are unlimited, the last one wins. Fixed dimensions start at
            // their maximum length.
            if (H5L.exists(FileId, Path.FullPath) <= 0)
            {
                int rank = dimFileMax.Length;
                ulong[] filespaceDims = new ulong[rank];

                for (int i = 0; i < rank; i++)
                {
                    if (dimFileMax[i] == H5S.UNLIMITED)
                    {
                        filespaceDims[i] = 0;
                        growingDimension = i;
                    }
                    else
                    {
                        filespaceDims[i] = dimFileMax[i];
                    }
                }
                long dataTypeId = TypeHelper.CreateMemoryType(dataTypes);

                CreateDataset(filterPipeline, rank, dataTypeId, filespaceDims, dimFileMax, dimFileChunk);

                return true;
            }
            return false;
        }

        public bool Initialize(Dictionary<Filter.TypeId, Filter> filterPipeline, enRawDataType dataType, ulong[] dimFileMax, ulong[] dimFileChunk)
        {
            if (H5L.exists(FileId, Path.FullPath) <= 0)
            {
                int rank = dimFileMax.Length;
                ulong[] filespaceDims = new ulong[rank];

                for (int i = 0; i < rank; i++)
                {
                    if (dimFileMax[i] == H5S.UNLIMITED)
                    {
                        filespaceDims[i] = 0;
                        growingDimension = i;
                    }
                    else
                    {
                        filespaceDims[i] = dimFileMax[i];
                    }
                }

                long dataTypeId = H5T.copy(TypeHelper.GetNativeType(dataType));

                CreateDataset(filterPipeline, rank, dataTypeId, filespaceDims, dimFileMax, dimFileChunk);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes a single buffer (array) of data into the file. This method takes information about the dimension of 
        /// the buffer. The file dimension is increased according to the dimension of the dataset.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="packet"></param>
        public void Write<T>(long from, long to, DatasetPacket<T> packet)
        {
            // From keeps the first frame ever written, because CreateDataset sets it to -1. To
            // always takes the latest value.
            if (From == -1)
                From = from;
            To = to;

            // memory space where data is to write
            long mSpace = H5S.create_simple(FileSpace.Rank, packet.Dims, null);

            // Extend file dataset with additional data
            ulong extendValue = packet.Dims[growingDimension];
            ulong[] fileDims = new ulong[FileSpace.Rank];
            ulong[] fileMaxDims = new ulong[FileSpace.Rank];

            H5S.get_simple_extent_dims(FileSpace.Id, fileDims, fileMaxDims);

            if (fileDims[growingDimension] < fileOffset[growingDimension] + extendValue)
            {
                ExtendFileDataSet(fileDims[growingDimension] + extendValue);
            }

            memCount[growingDimension] = extendValue;
            fileCount[growingDimension] = extendValue;

            H5S.select_hyperslab(mSpace, H5S.seloper_t.SET, memOffset, null, memCount, null);
            H5S.select_hyperslab(FileSpace.Id, H5S.seloper_t.SET, fileOffset, null, fileCount, null);

            GCHandle handleData = GCHandle.Alloc(packet.Data, GCHandleType.Pinned);
            H5D.write(Id, DataType.Id, mSpace, FileSpace.Id, 0, handleData.AddrOfPinnedObject());
            handleData.Free();

            // set pos of counter to next/free data
            fileOffset[growingDimension] += extendValue;
        }

        /// <summary>
        /// Same as the frame-tracking overload, but From and To are left unchanged.
        /// </summary>
        public void Write<T>(DatasetPacket<T> packet)
        {
            // memory space where data is to write
            long mSpace = H5S.create_simple(FileSpace.Rank, packet.Dims, null);

            // Extend file dataset with additional data
            ulong extendValue = packet.Dims[growingDimension];
            ulong[] fileDims = new ulong[FileSpace.Rank];
            ulong[] fileMaxDims = new ulong[FileSpace.Rank];

            H5S.get_simple_extent_dims(FileSpace.Id, fileDims, fileMaxDims);

            if (fileDims[growingDimension] < fileOffset[growingDimension] + extendValue)
            {
                ExtendFileDataSet(fileDims[growingDimension] + extendValue);
            }

            memCount[growingDimension] = extendValue;
            fileCount[growingDimension] = extendValue;

            H5S.select_hyperslab(mSpace, H5S.seloper_t.SET, memOffset, null, memCount, null);
            H5S.select_hyperslab(FileSpace.Id, H5S.seloper_t.SET, fileOffset, null, fileCount, null);

            GCHandle handleData = GCHandle.Alloc(packet.Data, GCHandleType.Pinned);
            H5D.write(Id, DataType.Id, mSpace, FileSpace.Id, 0, handleData.AddrOfPinnedObject());
            handleData.Free();

            // set pos of counter to next/free data
            fileOffset[growingDimension] += extendValue;
        }

        public void WriteDirect<T>(T[] data, ulong frames)
        {
        }

        public bool Open()
        {
            if (H5L.exists(FileId, Path.FullPath) > 0)
            {
                // Open sets read mode, so Close will not write From/To attributes or flush a
                // buffer.
                mode = enMode.Read;

                try
                {
                    Id = H5D.open(FileId, Path.FullPath);

                    // Get type information
                    DataType = TypeHelper.GetDataTypeFromDataset(Id);

                    FileSpace.Update(Id);

                    // Get chunk size
                    var pl = H5D.get_create_plist(Id);
                    Layout = H5P.get_layout(pl);

                    // Contiguous datasets leave dimMem all zero, so the chunk reads below have no
                    // step size.
                    dimMem = new ulong[FileSpace.Rank];
                    if (Layout == H5D.layout_t.CHUNKED)
                        H5P.get_chunk(pl, FileSpace.Rank, dimMem);

                    H5P.close(pl);

                    // A memory space of one chunk along dimension 0 and the full extent in the
                    // others, as ReadNextChunk selects, kept open for its calls and closed in Close.
                    ulong[] mSpaceDims = (ulong[])dimMem.Clone();
                    for (int i = 1; i < FileSpace.Rank; i++)
                        mSpaceDims[i] = FileSpace.Dims[i];
                    mSpaceId = H5S.create_simple(FileSpace.Rank, mSpaceDims, null);

                    // InitOffsetAndCounter sets the counts along the growing dimension to 0.
                    // SetPosToFirstChunk must run before the first ReadNextChunk.
                    InitOffsetAndCounter();

                    if (Attributes.Contains("From"))
                        From = (long)Attributes["From"].Value;

                    if (Attributes.Contains("To"))
                        To = (long)Attributes["To"].Value;

                    return true;
                }
                catch (Exception e)
                {
                    string err = e.Message;
                }
            }
            return false;
	    }

        /// <summary>
        /// Reads the next chunk along dimension 0 and returns null at the end of data or on a read
        /// error. The last chunk is shortened to what remains; for example, 250 items with a chunk
        /// of 100 read as 100, 100 and 50.
        /// </summary>
        public DatasetPacket<T> ReadNextChunk<T>()
        {
            if (FileSpace.Dims[0] == fileOffset[0])
                return null;

            // The shortened counts are not restored, so every read after this one stays short
            // until SetPosToFirstChunk.
            if (FileSpace.Dims[0] - fileOffset[0] < dimMem[0])
            {
                memCount[0] = FileSpace.Dims[0] - fileOffset[0];
                fileCount[0] = FileSpace.Dims[0] - fileOffset[0];
            }

            if (dataBuffer.Length != (long)GetItemCount(memCount) * DataType.Size)
                dataBuffer = new byte[(long)GetItemCount(memCount) * DataType.Size];

            H5S.select_hyperslab(mSpaceId, H5S.seloper_t.SET, memOffset, null, memCount, null);
            H5S.select_hyperslab(FileSpace.Id, H5S.seloper_t.SET, fileOffset, null, fileCount, null);

            GCHandle handleData = GCHandle.Alloc(dataBuffer, GCHandleType.Pinned);
            var result = H5D.read(Id, DataType.Id, mSpaceId, FileSpace.Id, 0, handleData.AddrOfPinnedObject());
            handleData.Free();

            if (result < 0)
                return null;

            fileOffset[0] += fileCount[0];

            // The copy is typed, so T must have the same size as the stored element.
            T[] outArray = new T[dataBuffer.Length / DataType.Size];
            Buffer.BlockCopy(dataBuffer, 0, outArray, 0, dataBuffer.Length);

            return new DatasetPacket<T>(outArray, memCount);
        }

        /// <summary>
        /// Rewinds chunk reading and resets the step to a full chunk along dimension 0.
        /// </summary>
        public void SetPosToFirstChunk()
        {
            fileOffset[0] = 0;
            memCount[0] = dimMem[0];
            fileCount[0] = dimMem[0];
        }

        public DatasetPacket<byte> ReadNextChunk()
        {
            if (FileSpace.Dims[0] == fileOffset[0])
                return null;

            if (FileSpace.Dims[0] - fileOffset[0] < dimMem[0])
            {
                memCount[0] = FileSpace.Dims[0] - fileOffset[0];
                fileCount[0] = FileSpace.Dims[0] - fileOffset[0];
            }

            if (dataBuffer.Length != (long)GetItemCount(memCount) * DataType.Size)
                dataBuffer = new byte[(long)GetItemCount(memCount) * DataType.Size];

            H5S.select_hyperslab(mSpaceId, H5S.seloper_t.SET, memOffset, null, memCount, null);
            H5S.select_hyperslab(FileSpace.Id, H5S.seloper_t.SET, fileOffset, null, fileCount, null);

            GCHandle handleData = GCHandle.Alloc(dataBuffer, GCHandleType.Pinned);
            var result = H5D.read(Id, DataType.Id, mSpaceId, FileSpace.Id, 0, handleData.AddrOfPinnedObject());
            handleData.Free();

            if (result < 0)
                return null;

            fileOffset[0] += fileCount[0];

            return new DatasetPacket<byte>(dataBuffer, memCount);
        }

        /// <summary>
        /// Returns dataset as byte array wrapped in a Packet along with dimension informations
        /// </summary>
        /// <returns></returns>
        public DatasetPacket<byte> ReadByteArray()
        {
            // Reads the whole dataset at once. Passing 0 as both spaces selects all of it. Items
            // throws for a rank above 3.
            if (dataBuffer.Length != (long)FileSpace.Items * DataType.Size)
                dataBuffer = new byte[(long)FileSpace.Items * DataType.Size];

            GCHandle handleData = GCHandle.Alloc(dataBuffer, GCHandleType.Pinned);
            H5D.read(Id, DataType.Id, 0, 0, 0, handleData.AddrOfPinnedObject());
            handleData.Free();
            return new DatasetPacket<byte>(dataBuffer, FileSpace.Dims);
        }

        /// <summary>
        /// Reads a subsection of dataset, called region of interest (ROI).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public DatasetPacket<T> ReadRegion<T>(ulong[] offset, ulong[] count)
        {
            // Test if ROI and dataset have equal dimensions
            if (offset.Length != FileSpace.Rank || count.Length != FileSpace.Rank)
                throw new ArgumentException("Dimension of Roi does not match the dimension of the dataset.");

            // The file selection is the requested region. The memory space is a dense array of the
            // count shape, starting at its origin.
            ulong[] roiOffset = new ulong[FileSpace.Rank];
            ulong[] roiCount = new ulong[FileSpace.Rank];
            ulong[] dataOffset = new ulong[FileSpace.Rank];
            ulong[] dataCount = new ulong[FileSpace.Rank];
            ulong memItems = 1;
            for (int i = 0; i < FileSpace.Rank; i++)
            {
                roiOffset[i] = offset[i];
                roiCount[i] = count[i];
                dataOffset[i] = 0;
                dataCount[i] = count[i];
                memItems *= count[i];
            }


            // The buffer size is the product of the counts. A zero count gives an empty buffer.
            if (dataBuffer.Length != (long)memItems * DataType.Size)
                dataBuffer = new byte[(long)memItems * DataType.Size];

            long mSpace = H5S.create_simple(FileSpace.Rank, count, null);

            H5S.select_hyperslab(mSpace, H5S.seloper_t.SET, dataOffset, null, dataCount, null);
            H5S.select_hyperslab(FileSpace.Id, H5S.seloper_t.SET, roiOffset, null, roiCount, null);

            GCHandle handleData = GCHandle.Alloc(dataBuffer, GCHandleType.Pinned);
            var result = H5D.read(Id, DataType.Id, mSpace, FileSpace.Id, 0, handleData.AddrOfPinnedObject());
            handleData.Free();

            if (result < 0)
                return null;

            T[] outArray = new T[dataBuffer.Length / DataType.Size];
            Buffer.BlockCopy(dataBuffer, 0, outArray, 0, dataBuffer.Length);

            return new DatasetPacket<T>(outArray, dataCount);
        }

        public void Close()
        {
            // The attributes are written before the buffer flush, and only when both frame numbers
            // were set by the frame-tracking Write.
            if (mode == enMode.Write)
            {
                if (From != -1 && To != -1)
                {
                    Attributes.Add("From", From);
                    Attributes.Add("To", To);
                }

                // Flush buffer to file before closing the dataset
                if (useBuffer)
                {
                    FlushBufferToFile();
                }
            }

            // The file space is closed on every path. Reusing the object after this needs Open
            // again.
            FileSpace.Close();

            if (mSpaceId > 0)
            {
                H5S.close(mSpaceId);
                mSpaceId = 0;
            }


            if (Id > 0)
            {
                H5D.close(Id);
                Id = 0;
            }
        }

        /// <summary>
        /// Always uses a chunked layout, which an extendible dataset requires. The chunk rank must
        /// match the dataspace rank.
        /// </summary>
        private void CreateDataset(Dictionary<Filter.TypeId, Filter> filterPipeline, int rank, long dataTypeId, ulong[] dimFile, ulong[] dimFileMax, ulong[] dimFileChunk)
        {
            mode = enMode.Write;

            From = -1;
            To = -1;

            // create dataspace
            long sid = H5S.create_simple(rank, dimFile, dimFileMax);

            // Copy data type
            long tid = H5T.copy(dataTypeId);

            // Create dataset property plist with chunked layout
            long pl = H5P.create(H5P.DATASET_CREATE);
            H5P.set_chunk(pl, rank, dimFileChunk);

            // apply filters
            if (filterPipeline != null)
            {
                // set shuffeling filter if used
                if (filterPipeline.ContainsKey(Filter.TypeId.SHUFFLING))
                {
                    H5P.set_shuffle(pl);
                }

                // set compression filter if used
                if (filterPipeline.ContainsKey(Filter.TypeId.GZIP))
                {
                    GzipFilter gzip = (GzipFilter)filterPipeline[Filter.TypeId.GZIP];
                    H5P.set_deflate(pl, (uint)gzip.CompressionLevel);
                }
            }

            // dapl holds H5P.DEFAULT, so the H5P.close call below is given the default list rather
            // than a list created here.
            long dapl = H5P.DEFAULT;
            // create dataset
            long did = H5D.create(FileId, Path.FullPath, tid, sid, H5P.DEFAULT, pl, dapl);

            // close
            H5P.close(dapl);
            H5P.close(pl);
            H5S.close(sid);

            // return dataset or error on fail
            if (did > 0)
            {
                Id = did;
                // Get type information
                DataType = TypeHelper.GetDataTypeFromDataset(did);

                FileSpace.Update(Id);

                // Get chunk size
                var pl2 = H5D.get_create_plist(Id);
                Layout = H5P.get_layout(pl2);
                H5P.close(pl2);

                InitOffsetAndCounter();
            }
            else
                throw new Exception();
        }

        /// <summary>
        /// Offsets start at 0. Counts copy the current extent, with the growing dimension set to 0
        /// until a write or read sets it.
        /// </summary>
        private void InitOffsetAndCounter()
        {
            fileOffset = new ulong[FileSpace.Rank];
            fileCount = new ulong[FileSpace.Rank];
            memOffset = new ulong[FileSpace.Rank];
            memCount = new ulong[FileSpace.Rank];

            Array.Copy(FileSpace.Dims, fileCount, FileSpace.Rank);
            fileCount[growingDimension] = 0;
            Array.Copy(FileSpace.Dims, memCount, FileSpace.Rank);
            memCount[growingDimension] = 0;
            for (int i = 0; i < FileSpace.Rank; i++)
            {
                fileOffset[i] = 0;
                memOffset[i] = 0;
            }
        }

        /// <summary>
        /// The file space handle is closed before set_extent and taken again afterwards, so Dims
        /// reflects the new length.
        /// </summary>
        private void ExtendFileDataSet(ulong newLength)
        {
            ulong[] newDims = new ulong[FileSpace.Rank];
            Array.Copy(FileSpace.Dims, newDims, FileSpace.Rank);

            newDims[growingDimension] = newLength;

            FileSpace.Close();
            H5D.set_extent(Id, newDims);
            FileSpace.Update(Id);
        }

        private ulong GetItemCount(ulong[] dims)
        {
        	// Starts at 0, so any rank outside 1 to 3 gives 0 items.
        	ulong items = 0;
        
            if (dims.Length == 1)
                items = dims[0];
            else if (dims.Length == 2)
                items = dims[0] * dims[1];
            else if (dims.Length == 3)
                items = dims[0] * dims[1] * dims[2];

        	return items;
        }

        private enum enMode
        {
            Undefined,
            Write,
            Read,
            ReadWrite
        };

    }
}
