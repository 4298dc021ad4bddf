/*
 * Reads a recording file made of fixed-width text fields of the form "key=value" and raw byte
 * payloads, and turns it into typed data chunks, averages, segments, events and timestamp arrays.
 * FileOpen parses the file header, then follows the linked list of recording headers, each of
 * which carries per-stream entity maps, on-disk indexes and first-chunk positions. A caller first
 * positions the reader for an entity with one of the SetReaderPosition overloads, then repeatedly
 * calls a ReadNext method. Each call seeks to that entity's stored next-chunk position and then
 * advances it, so reads for several entities can be interleaved freely. The Get methods wrap this
 * position-then-read loop, and several of them merge contiguous chunks into runs keyed by their
 * start tick.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
	/// <summary>
	/// Implements IRawDataReader on top of DataIO, whose eol string and field-size constant are
	/// used when parsing fields. One instance holds a single open BinaryReader, so reads through
	/// one instance must not overlap, because every read seeks the shared stream.
	/// </summary>
	public class Reader : DataIO, IRawDataReader
	{
		// members
		private Dictionary<int, long> fPosPrevID;
		/// <summary>
		/// fPosPrevID and fPosNextID are keyed by entity, not by stream id. They hold the file
		/// position of the previous and next chunk of that same entity, and -1 means there is no
		/// such chunk. fPosPrev and fPosNext hold the file-wide previous/next links from the last
		/// chunk read. currentRecordingID tells the ReadNext methods which recording's EntityMap to
		/// use, and only the SetReaderPosition family sets it.
		/// </summary>
		private Dictionary<int, long> fPosNextID;
		private int currentRecordingID;
		private long fPosNextRecordingHdr;
		private long fPosPrev;
		private long fPosNext;
		private CultureInfo culture;
		private BinaryReader file;

		// properties
		public FileHeader FileHdr { get; private set; }
		public Dictionary<int, RecordingHeader> RecordingHdr { get; private set; }
		/// <summary>
		/// Returns a fresh list of the recording ids on each access, so callers can change it
		/// without touching RecordingHdr.
		/// </summary>
		public List<int> Recordings { get { return new List<int>(RecordingHdr.Keys); } }
		public bool IsFileOpen { get; private set; }

		// ctor/dtor
		public Reader()
		{
			// Nothing is open until FileOpen succeeds. The -1 values mark an unset file position,
			// the same sentinel the file format uses for a missing link.
			this.FileHdr = null;
			this.RecordingHdr = new Dictionary<int, RecordingHeader>();

			this.fPosPrevID = new Dictionary<int, long>();
			this.fPosNextID = new Dictionary<int, long>();
			this.currentRecordingID = -1;
			this.fPosNextRecordingHdr = -1;
			this.fPosPrev = -1;
			this.fPosNext = -1;
			// The fixed culture is used only by the decimal readers, so decimal separators parse
			// the same way whatever the machine's regional settings are.
			this.culture = new CultureInfo("en-US");
		}

		// public functions
		public void FileOpen(string fileName)
		{
			//if the current file is opened - close it
			if (IsFileOpen) FileClose();
			//open the file from the beginning
			if (File.Exists(fileName))
			{
				// Reset must run before any header is read, because RecordingHdr.Add throws on a
				// duplicate key and would otherwise meet ids left over from a previous file.
				Reset();

				file = new BinaryReader(File.OpenRead(fileName));

				// read FileHdr
				FileHdr = ReadFileHdr();
				//RecordingHeader
				fPosNextRecordingHdr = FileHdr.FPosFirstRecordingHdr;
				// Recording headers form a singly linked list through FPosNextRecordingHdr, which
				// ends at -1. A repeated RecordingID makes Dictionary.Add throw, and the file is
				// then left open with IsFileOpen still false.
				while (fPosNextRecordingHdr != -1)
				{
					RecordingHeader hdr = ReadRecordingHdr(fPosNextRecordingHdr);
					RecordingHdr.Add(hdr.RecordingID, hdr);
					fPosNextRecordingHdr = hdr.FPosNextRecordingHdr;
				}

				IsFileOpen = true;
			}
			else
			{
				// throw Exception
				throw new ExcFileIO("File: " + fileName + " does not exist.");
			}
		}

		public void FileClose()
		{
			// The flag is cleared first, so every IsAccessible check fails from here on even if
			// Close throws.
			IsFileOpen = false;
			file.Close();
		}

		/// <summary>
		/// Reads only the first two fields of the given file, for example "FileID" and
		/// "FileVersion". It returns ("", -1) when the file does not exist, and it works whether or
		/// not another file is currently open through this instance.
		/// </summary>
		public InfoFile GetFileInfo(string fileName)
		{
			InfoFile info = new InfoFile("", -1);
			if (File.Exists(fileName))
			{
				// This assigns the shared reader field and disposes it at the end of the using
				// block; the reader of an open file is put back afterwards.
				BinaryReader openFile = file;
				using (file = new BinaryReader(File.OpenRead(fileName)))
				{
					//read fileInfo
					string id = ReadStringField("FileID", 50);
					int ver = ReadIntField("FileVersion", 50);
					// The id is stripped of eol and trailing spaces and line breaks, because
					// fixed-width fields are padded to 50 characters.
					info = new InfoFile(id.Replace(eol, "").TrimEnd(' ', '\r', '\n'), ver);
				}
				file = openFile;
			}
			return info;
		}

		// interface IRawDataReader
		public bool SetReaderPosition(int recording, Guid stream, int id)
		{
			// Positions one entity at its very first data chunk through the private
			// SetReaderPosition(recording, entity). It returns false when the file is closed, the
			// recording, stream or id is unknown, or the entity has no chunks.
			bool isSuccess = false;

			if (IsAccessible(recording, stream, id))
			{
				currentRecordingID = recording;
				int entity = RecordingHdr[currentRecordingID].EntityMap[stream][id];
				isSuccess = SetReaderPosition(recording, entity);
			}
			return isSuccess;
		}

		/// <summary>
		/// Positions every entity of the stream at its first chunk. The result is false if any of
		/// them has no chunks. A stream that fails the IsAccessible check leaves the result at its
		/// initial true.
		/// </summary>
		public bool SetReaderPosition(int recording, Guid stream)
		{
			bool isSuccess = true;

			if (IsAccessible(recording, stream))
			{
				currentRecordingID = recording;
				foreach (var entity in new List<int>(RecordingHdr[recording].EntityMap[stream].Values))
				{
					if (!SetReaderPosition(recording, entity))
						isSuccess = false;
				}
			}
			return isSuccess;
		}

		/// <summary>
		/// Positions one entity at the chunk that holds timeStamp, or at the next chunk after it,
		/// choosing the search by stream type. FRAME and TIMESTAMP chunks carry their own time
		/// bounds. SEGMENT positions forward and does not fall back to the last segment. All other
		/// types, such as ANALOG and EVENT, compute each chunk's end from its byte length, the
		/// bytes per sample and the tick.
		/// </summary>
		public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp)
		{
			bool isSuccess = false;
			if (IsAccessible(recording, stream, id))
			{
				int entity = RecordingHdr[recording].EntityMap[stream][id];
				long tick = RecordingHdr[recording].GetTick(stream, id);
				int rawDataBytes = RecordingHdr[recording].GetRawDataBytes(stream, id);
				if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.FRAME)
				{
					isSuccess = SetFrameReaderPosition(recording, entity, timeStamp, rawDataBytes);
				}
				else if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.TIMESTAMP)
				{
					isSuccess = SetTimestampReaderPosition(recording, entity, timeStamp);
				}
				else if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.SEGMENT)
				{
					isSuccess = SetSegmentReaderPosition(recording, entity, timeStamp, tick, rawDataBytes, true, false);
				}
				else
				{
					isSuccess = SetReaderPosition(recording, entity, timeStamp, tick, rawDataBytes);
				}
			}
			return isSuccess;
		}

		public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward)
		{
			bool isSuccess = false;
			// This overload works only for SEGMENT streams. For any other stream type it returns
			// false without moving the reader. setToLastSegment is true here, so a search past the
			// end still leaves the reader on the last segment.
			if ((RecordingHdr[recording].GetStreamType(stream) == enStreamType.SEGMENT) &&
				IsAccessible(recording, stream, id))
			{
				int entity = RecordingHdr[recording].EntityMap[stream][id];
				long tick = RecordingHdr[recording].GetTick(stream, id);
				int rawDataBytes = RecordingHdr[recording].GetRawDataBytes(stream, id);
				isSuccess = SetSegmentReaderPosition(recording, entity, timeStamp, tick, rawDataBytes, forward, true);
			}
			return isSuccess;
		}

		public bool SetReaderPosition(int recording, Guid stream, long timeStamp)
		{
			// Positions every id of the stream at timeStamp. A failure on one id does not stop the
			// rest, and it only makes the combined result false.
			List<int> ids = RecordingHdr[recording].GetIDs(stream);
			bool isSuccess = true;
			foreach (int id in ids)
			{
				if (!SetReaderPosition(recording, stream, id, timeStamp))
					isSuccess = false;
			}
			return isSuccess;
		}

		// stream = StreamGuid - who defines the entity ids
		public bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp)
		{
			// A channel id that the stream does not contain counts as a failure but is skipped, so
			// the remaining channels are still positioned.
			bool IsSetReaderPosSuccess = true;
			foreach (int channelID in channelIDs)
			{
				if (!RecordingHdr[recording].ContainsEntity(stream, channelID))
				{
					IsSetReaderPosSuccess = false;
				}
				else if (!SetReaderPosition(recording, stream, channelID, timeStamp))
				{
					IsSetReaderPosSuccess = false;
				}
			}
			return IsSetReaderPosSuccess;
		}

		/// <summary>
		/// The caller must have positioned this entity first, because the lookup uses
		/// currentRecordingID and fPosNextID[entity]. A KeyNotFoundException follows otherwise. A
		/// null result means the entity's chunks are exhausted. Element count is length / typeSize,
		/// so 400 payload bytes with typeSize 4 give 100 values. Last is true when the chunk just
		/// read has no successor, and the successor position is stored for the next call.
		/// </summary>
		public DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct
		{
			int entity = RecordingHdr[currentRecordingID].EntityMap[stream][id];
			DataChunk<T> chunk = null;
			if (fPosNextID[entity] != -1)
			{
				// in case that the last ReadNextX call failed - e.g. cluster was to small
				file.BaseStream.Seek(fPosNextID[entity], SeekOrigin.Begin);

				// The field order here is the on-disk chunk layout: entity, previous chunk,
				// previous chunk of the same entity, next chunk, next chunk of the same entity,
				// timestamp, byte length, then the payload.
				int chunkEntity = ReadIntField(50);
				// sanity check
				if (entity != chunkEntity)
					throw new ExcFileIO("Error while reading data from entity " + entity.ToString());

				// previous chunks
				fPosPrev = ReadLongField(50);
				fPosPrevID[entity] = ReadLongField(50);

				// next chunks
				fPosNext = ReadLongField(50);
				fPosNextID[entity] = ReadLongField(50);

				long timeStamp = ReadLongField(50);

				int length = ReadIntField(50);
				byte[] byteData = ReadDataBytes(length);
				T[] data = new T[length / typeSize];
				Buffer.BlockCopy(byteData, 0, data, 0, length);

				chunk = new DataChunk<T>(id, timeStamp, fPosNextID[entity] == -1, data);
			}
			return chunk;
		}

		/// <summary>
		/// Both wrappers read the same chunk layout as ReadNextAnalog, so frame chunks and analog
		/// chunks share one format.
		/// </summary>
		public DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct
		{
			return ReadNextAnalog<T>(stream, id, typeSize);
		}

		public DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct
		{
			return ReadNextAnalog<T>(stream, id, typeSize);
		}

		/// <summary>
		/// Reads the same link header as ReadNextAnalog. After it come one long that is skipped,
		/// the timestamp, the average tick, the stimulation count, and then two length-prefixed
		/// blocks. The first block is the averaged values and the second is the standard deviation,
		/// and each is preceded by a string field that is read and dropped.
		/// </summary>
		public DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct
		{
			int entity = RecordingHdr[currentRecordingID].EntityMap[stream][averageID];
			DataAverage<T> average = null;

			if (fPosNextID[entity] != -1)
			{
				// in case that the last ReadNextX call failed - e.g. cluster was to small
				file.BaseStream.Seek(fPosNextID[entity], SeekOrigin.Begin);

				int chunkEntity = ReadIntField(50);
				// sanity check
				if (entity != chunkEntity)
					throw new ExcFileIO("Error while reading data from entity " + entity.ToString());

				// previous chunks
				fPosPrev = ReadLongField(50);
				fPosPrevID[entity] = ReadLongField(50);

				// next chunks
				fPosNext = ReadLongField(50);
				fPosNextID[entity] = ReadLongField(50);

				ReadLongField(50);
				long timeStamp = ReadLongField(50);
				long tickAverage = ReadLongField(50);
				int numberOfStimulations = ReadIntField(50);

				ReadStringField(50);
				int length = ReadIntField(50);
				byte[] byteData = ReadDataBytes(length);
				T[] data = new T[length / typeSize];
				Buffer.BlockCopy(byteData, 0, data, 0, length);

				ReadStringField(50);
				length = ReadIntField(50);
				byteData = ReadDataBytes(length);

				T[] std = new T[length / typeSize];
				Buffer.BlockCopy(byteData, 0, std, 0, length);

				average = new DataAverage<T>(averageID, timeStamp, tickAverage, fPosNextID[entity] == -1,
					data, std, numberOfStimulations);
			}

			return average;
		}

		/// <summary>
		/// A segment chunk has one shared byte length followed by numberOfSegments entries, each a
		/// source id and then length bytes. Two entries with the same source id make Dictionary.Add
		/// throw.
		/// </summary>
		public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct
		{
			int entity = RecordingHdr[currentRecordingID].EntityMap[stream][segmentID];
			DataSegment<T> segment = null;
			if (fPosNextID[entity] != -1)
			{
				// in case that the last ReadNextX call failed - e.g. cluster was to small
				file.BaseStream.Seek(fPosNextID[entity], SeekOrigin.Begin);

				int chunkEntity = ReadIntField(50);
				// sanity check
				if (entity != chunkEntity)
					throw new ExcFileIO("Error while reading data from entity " + entity.ToString());

				// previous chunks
				fPosPrev = ReadLongField(50);
				fPosPrevID[entity] = ReadLongField(50);

				// next chunks
				fPosNext = ReadLongField(50);
				fPosNextID[entity] = ReadLongField(50);

				long timeStamp = ReadLongField(50);

				int length = ReadIntField(50);
				int numberOfSegments = ReadIntField(50);
				Dictionary<int, T[]> segmentData = new Dictionary<int, T[]>();
				for (int i = 0; i < numberOfSegments; i++)
				{
					// sourceID
					int id = ReadIntField(50);
					byte[] byteData = ReadDataBytes(length);
					T[] currentSegment = new T[length / typeSize];
					Buffer.BlockCopy(byteData, 0, currentSegment, 0, length);
					segmentData.Add(id, currentSegment);
				}
				segment = new DataSegment<T>(segmentID, timeStamp, fPosNextID[entity] == -1, segmentData);
			}
			return segment;
		}

		/// <summary>
		/// Reads up to numberOfSegments segments in one direction from the current position.
		/// Forward follows fPosNextID. Backward follows fPosPrevID: each chunk it reads replaces
		/// fPosPrevID with that chunk's own previous link, so the walk steps back one chunk per
		/// iteration. The backward list is reversed at the end, so the result is in file order
		/// either way. With the reader at chunk C and three requested backward, the chunks C-1, C-2
		/// and C-3 are read and returned as C-3, C-2, C-1.
		/// </summary>
		public List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID, int typeSize,
			int numberOfSegments, bool forward) where T : struct
		{
			int entity = RecordingHdr[currentRecordingID].EntityMap[stream][segmentID];
			List<DataSegment<T>> segments = new List<DataSegment<T>>();
			if (forward)
			{
				int i = 0;
				while (fPosNextID[entity] != -1 && i < numberOfSegments)
				{
					// in case that the last ReadNextX call failed - e.g. cluster was to small
					file.BaseStream.Seek(fPosNextID[entity], SeekOrigin.Begin);

					int chunkEntity = ReadIntField(50);
					// sanity check
					if (entity != chunkEntity)
						throw new ExcFileIO("Error while reading data from entity " + entity.ToString());

					// previous chunks
					fPosPrev = ReadLongField(50);
					fPosPrevID[entity] = ReadLongField(50);

					// next chunks
					fPosNext = ReadLongField(50);
					fPosNextID[entity] = ReadLongField(50);

					long timeStamp = ReadLongField(50);

					int length = ReadIntField(50);
					int numberOfChannels = ReadIntField(50);
					Dictionary<int, T[]> segmentData = new Dictionary<int, T[]>();
					for (int j = 0; j < numberOfChannels; j++)
					{
						// sourceID
						int id = ReadIntField(50);
						byte[] byteData = ReadDataBytes(length);
						T[] currentSegment = new T[length / typeSize];
						Buffer.BlockCopy(byteData, 0, currentSegment, 0, length);
						segmentData.Add(id, currentSegment);
					}
					segments.Add(new DataSegment<T>(segmentID, timeStamp, fPosNextID[entity] == -1, segmentData));
					i++;
				}
			}
			else
			{
				int i = 0;
				while (fPosPrevID[entity] != -1 && i < numberOfSegments)
				{
					// in case that the last ReadNextX call failed - e.g. cluster was to small
					file.BaseStream.Seek(fPosPrevID[entity], SeekOrigin.Begin);

					int chunkEntity = ReadIntField(50);
					// sanity check
					if (entity != chunkEntity)
						throw new ExcFileIO("Error while reading data from entity " + entity.ToString());

					// previous chunks
					fPosPrev = ReadLongField(50);
					fPosPrevID[entity] = ReadLongField(50);

					// next chunks
					fPosNext = ReadLongField(50);
					fPosNextID[entity] = ReadLongField(50);

					long timeStamp = ReadLongField(50);

					int length = ReadIntField(50);
					int numberOfChannels = ReadIntField(50);
					Dictionary<int, T[]> segmentData = new Dictionary<int, T[]>();
					for (int j = 0; j < numberOfChannels; j++)
					{
						// sourceID
						int id = ReadIntField(50);
						byte[] byteData = ReadDataBytes(length);
						T[] currentSegment = new T[length / typeSize];
						Buffer.BlockCopy(byteData, 0, currentSegment, 0, length);
						segmentData.Add(id, currentSegment);
					}
					segments.Add(new DataSegment<T>(segmentID, timeStamp, fPosNextID[entity] == -1, segmentData));
					i++;
				}
				segments.Reverse();
			}
			return segments;
		}

		/// <summary>
		/// Event chunks add a duration field after the timestamp. The remaining fields match
		/// ReadNextAnalog.
		/// </summary>
		public DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct
		{
			int entity = RecordingHdr[currentRecordingID].EntityMap[stream][eventID];
			DataEvent<T> dataEvent = null;

			if (fPosNextID[entity] != -1)
			{
				// in case that the last.ReadNextX call failed - e.g.cluster was to small
				file.BaseStream.Seek(fPosNextID[entity], SeekOrigin.Begin);

				int chunkEntity = ReadIntField(50);
				// sanity check
				if (entity != chunkEntity)
					throw new ExcFileIO("Error while reading data from entity " + entity.ToString());

				// previous chunks
				fPosPrev = ReadLongField(50);
				fPosPrevID[entity] = ReadLongField(50);

				// next chunks
				fPosNext = ReadLongField(50);
				fPosNextID[entity] = ReadLongField(50);

				long timeStamp = ReadLongField(50);
				long durationOfEvent = ReadLongField(50);
				int length = ReadIntField(50);
				byte[] byteData = ReadDataBytes(length);
				T[] data = new T[length / typeSize];
				Buffer.BlockCopy(byteData, 0, data, 0, length);
				dataEvent = new DataEvent<T>(eventID, timeStamp, durationOfEvent, fPosNextID[entity] == -1, data);
			}
			return dataEvent;
		}

		/// <summary>
		/// Timestamp payloads are always longs, so the element count is length / 8 whatever element
		/// size the caller works with.
		/// </summary>
		public DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID)
		{
			int entity = RecordingHdr[currentRecordingID].EntityMap[stream][timeStampID];
			DataTimeStamp timestampData = null;
			if (fPosNextID[entity] != -1)
			{
				// in case that the last ReadNextX call failed - e.g. cluster was to small
				file.BaseStream.Seek(fPosNextID[entity], SeekOrigin.Begin);

				int chunkEntity = ReadIntField(50);
				// sanity check
				if (entity != chunkEntity)
					throw new ExcFileIO("Error while reading data from entity " + entity.ToString());

				// previous chunks
				fPosPrev = ReadLongField(50);
				fPosPrevID[entity] = ReadLongField(50);

				// next chunks
				fPosNext = ReadLongField(50);
				fPosNextID[entity] = ReadLongField(50);

				long timeStamp = ReadLongField(50);
				long durationOfSource = ReadLongField(50);
				int length = ReadIntField(50);
				byte[] byteData = ReadDataBytes(length);
				long[] data = new long[length / 8];
				Buffer.BlockCopy(byteData, 0, data, 0, length);
				timestampData = new DataTimeStamp(timeStampID, timeStamp, durationOfSource, fPosNextID[entity] == -1, data);
			}
			return timestampData;
		}

		// request event data
		public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct
		{
			// Reads every event chunk of one event entity from its first chunk to the end. The
			// range check against 0 and the recording duration only confirms that the recording,
			// stream and id exist. The entity's RawDataBytes is passed as the element size for T.
			List<DataEvent<T>> data = new List<DataEvent<T>>();
			// check if data is available
			if (!IsAccessible(recording, stream, eventID, 0, RecordingHdr[recording].Duration))
				return data;
			// find data chunks
			if (!RecordingHdr[recording].EventStreams.ContainsKey(stream))
				return data;
			// set a marker (file pos indicator) at the beginning of the chunks
			int rawDataBytes = RecordingHdr[recording].EventStreams[stream].Entities.GetItem(eventID).RawDataBytes;
			SetReaderPosition(recording, stream, eventID);

			// read all data
			DataEvent<T> ev = null;
			// The loop ends at the chunk marked Last or when ReadNextEvent returns null. The null
			// check also covers an entity whose first chunk position is -1.
			do
			{
				ev = ReadNextEvent<T>(stream, eventID, rawDataBytes);
				if (ev == null)
					break;
				data.Add(ev);
			}
			while (!ev.Last);
			return data;
		}


		// request timestamp data
		public long[] GetTimeStamps(int recording, Guid stream, int timeStampID)
		{
			// Concatenates all timestamps of one entity from its first chunk onward. It returns an
			// empty array when the file is closed or the stream is not a timestamp stream.
			List<long> data = new List<long>();
			// check if data is available
			if (!IsAccessible(recording, stream, timeStampID))
				return data.ToArray();
			// find data chunks
			if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
				return data.ToArray();
			///// set marker to the beginning of the chunks
			SetReaderPosition(recording, stream, timeStampID);

			// read all data
			DataTimeStamp ev = null;
			do
			{
				ev = ReadNextTimeStamp(stream, timeStampID);
				if (ev == null)
					break;
				data.AddRange(ev.TimeStamps);
			} while (!ev.Last);
			return data.ToArray();
		}

		// request timestamp data
		public long[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to)
		{
			// Collects the timestamps in [from, to). The start check only requires from to lie
			// before the recording's end, so a to past the duration is allowed. Positioning lands
			// on the chunk containing from. The first chunk whose To reaches to is filtered on
			// both bounds and ends the read. For example, with from 100 and to 300, a chunk [0,
			// 200) contributes its values of 100 or more, and a chunk [200, 400) contributes
			// values below 300 and stops the loop.
			List<long> data = new List<long>();
			// check if data is available
			if (!IsAccessibleToTheEndOfRecording(recording, stream, timeStampID, from, to))
				return data.ToArray();
			// find data chunks
			if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
				return data.ToArray();
			// set a marker (file pos indicator) at the beginning of the chunks
			if (SetReaderPosition(recording, stream, timeStampID, from))
			{
				DataTimeStamp ev = null;
				do
				{
					ev = ReadNextTimeStamp(stream, timeStampID);
					if (ev == null)
						break;
					if (ev.To >= to)
					{
						data.AddRange(ev.TimeStamps.Where(e => e >= from && e < to));
						break;
					}
					data.AddRange(ev.TimeStamps.Where(e => e >= from));
				}
				while (!ev.Last);
			}
			return data.ToArray();
		}

		/// <summary>
		/// Same range walk as GetTimeStamps but wrapped in one DataTimeStamp that starts at from.
		/// It ends at the recording duration when the data ran out or the last chunk was hit, and
		/// at to otherwise. Unlike the other Get methods it skips the accessibility check, so an
		/// unknown recording id throws from the dictionary lookup.
		/// </summary>
		public DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to)
		{
			// find data chunks
			if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
				return null;

			DataTimeStamp timeStampChunk = null;
			List<long> data = new List<long>();
			// set a marker (file pos indicator) at the beginning of the chunks
			if (SetReaderPosition(recording, stream, timeStampID, from))
			{
				// read from marker (file pos indicator) all data chunks
				do
				{
					timeStampChunk = ReadNextTimeStamp(stream, timeStampID);
					if (timeStampChunk == null)
						break;
					if (timeStampChunk.To >= to)
					{
						data.AddRange(timeStampChunk.TimeStamps.Where(e => e >= from && e < to));
						break;
					}
					data.AddRange(timeStampChunk.TimeStamps.Where(e => e >= from));
				}
				while (!timeStampChunk.Last);
			}

			// timeStampChunk is null here when the loop ran out of chunks, not only when nothing was
			// read, so collected data still counts.
			if (timeStampChunk == null)
			{

				if (data.Count > 0)
					timeStampChunk = new DataTimeStamp(timeStampID, from, RecordingHdr[recording].Duration, true, data.ToArray());
				else
					return null;
			}
			else
			{
				timeStampChunk = new DataTimeStamp(timeStampID, from, timeStampChunk.Last ? RecordingHdr[recording].Duration : to, timeStampChunk.Last, data.ToArray());
			}

			return timeStampChunk;
		}
		/// <summary>
		/// Returns the int segments whose timestamps lie in [from, to), reading forward from the
		/// first segment at or after from. The out flag is set only when a segment at or beyond to
		/// was actually read. The result is null instead of empty when nothing falls in range.
		/// </summary>
		public List<DataSegment<int>> GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, out bool segmentWithTimestampLargerThanToExits)
		{
			segmentWithTimestampLargerThanToExits = false;
			// find data chunks
			if (!RecordingHdr[recording].SegmentStreams.ContainsKey(stream))
				return null;

			List<DataSegment<int>> data = new List<DataSegment<int>>();
			// set a marker (file pos indicator) at the beginning of the chunks
			if (SetReaderPosition(recording, stream, segmentID, from))
			{
				// read from marker (file pos indicator) all data chunks
				DataSegment<int> ds = null;
				do
				{
					// 4 is the byte size of int, which matches the DataSegment<int> element type.
					const int typeSize = 4;
					ds = ReadNextSegment<int>(stream, segmentID, typeSize);
					if (ds == null)
						break;
					if (ds.TimeStamp >= to)
					{
						segmentWithTimestampLargerThanToExits = true;
						break;
					}
					data.Add(ds);
				} while (!ds.Last);
			}

			if (data.Count == 0)
				return null;

			return data;
		}

		/// <summary>
		/// Gathers several analog channels over [from, to). For each channel the result is a set of
		/// contiguous runs keyed by the tick of their first sample. If any channel fails the range
		/// check, the method returns the still-empty result at once. The channels are read
		/// round-robin. This works because every ReadNextAnalog call seeks to its own entity's
		/// stored position, so reads for different channels don't disturb each other.
		/// </summary>
		public Dictionary<int, Dictionary<long, T[]>> GetChannelData<T>(int recording, Guid stream, IEnumerable<int> channelIDs, long from, long to) where T : struct
		{
			Dictionary<int, Dictionary<long, T[]>> channelBlocks = new Dictionary<int, Dictionary<long, T[]>>();
			// check if data is available
			foreach (var ch in channelIDs)
			{
				if (!IsAccessibleToTheEndOfRecording(recording, stream, ch, from, to))
					return channelBlocks;
			}
			// find data chunks
			if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream))
				return channelBlocks;

			// tArray holds the individual data chunks for a channel
			Dictionary<int, List<T>> tArray = new Dictionary<int, List<T>>();
			Dictionary<int, InfoChannel> info = new Dictionary<int, InfoChannel>();
			Dictionary<int, int> startIndex = new Dictionary<int, int>();
			Dictionary<int, int> endIndex = new Dictionary<int, int>();
			Dictionary<int, long> tickFrom = new Dictionary<int, long>();
			Dictionary<int, long> tickTo = new Dictionary<int, long>();
			Dictionary<int, long> previousTickTo = new Dictionary<int, long>();
			Dictionary<int, long> channelBlockTick = new Dictionary<int, long>();
			Dictionary<int, DataChunk<T>> data = new Dictionary<int, DataChunk<T>>();
			HashSet<int> channelIdsForRemoval = new HashSet<int>();
			HashSet<int> channelIdsWithChunkNull = new HashSet<int>();
			HashSet<int> restOfChannelIds = new HashSet<int>();

			foreach (var ch in channelIDs)
			{
				channelBlocks[ch] = new Dictionary<long, T[]>();
				tArray[ch] = new List<T>();
				info[ch] = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(ch);
				startIndex[ch] = 0;
				endIndex[ch] = 0;
				tickFrom[ch] = 0;
				tickTo[ch] = 0;
				previousTickTo[ch] = 0;
				channelBlockTick[ch] = 0;
				data[ch] = null;
			}

			// find min  and max timeStamps
			foreach (int ch in channelIDs)
			{
				// restOfChannelIds holds the channels still in play. Removals are collected in
				// channelIdsForRemoval and applied after each pass, because a HashSet cannot be
				// changed while foreach is enumerating it.
				restOfChannelIds.Add(ch);
			}
			// This positions every id of the stream, including ids not in channelIDs, and the
			// combined success value is ignored. Channels that end up with no chunk show up below
			// as a null read.
			SetReaderPosition(recording, stream, from);
			do
			{
				foreach (int ch in restOfChannelIds)
				{
					InfoChannel inf = info[ch];
					data[ch] = ReadNextAnalog<T>(stream, ch, inf.RawDataBytes);
					if (data[ch] == null)
					{
						channelIdsWithChunkNull.Add(ch);
						channelIdsForRemoval.Add(ch);
						continue;
					}
					tickFrom[ch] = data[ch].TimeStamp;
					// The chunk's end tick is its start plus sample count times the channel tick.
					// For example, start 1000, 100 samples and tick 50 give tickTo 6100. A channel
					// leaves this first phase once its chunk ends after from, or once it has no
					// more chunks, and a channel with no chunk is excluded from the extraction
					// phase.
					tickTo[ch] = data[ch].TimeStamp + data[ch].Data.Length * inf.Tick;
					channelBlockTick[ch] = tickFrom[ch];
					if (from < tickTo[ch])  // dont do this if from > tickTo[i]
						channelIdsForRemoval.Add(ch);
				}
				if (channelIdsForRemoval.Count > 0)
				{
					restOfChannelIds.ExceptWith(channelIdsForRemoval);
					channelIdsForRemoval.Clear();
				}
			} while (restOfChannelIds.Count > 0);

			foreach (int ch in channelIDs)
			{
				restOfChannelIds.Add(ch);
			}
			restOfChannelIds.ExceptWith(channelIdsWithChunkNull);
			///  get arrays
			do
			{
				foreach (int ch in restOfChannelIds)
				{
					InfoChannel inf = info[ch];
					// When from falls inside the chunk, the start index is rounded down to a whole
					// sample and the block key moves to that sample's tick. For example, tickFrom
					// 1000, tick 50 and from 1230 give startIndex 4 and key 1200. When to falls
					// inside the chunk, the end index is computed the same way and is exclusive.
					if (from > tickFrom[ch] && from < tickTo[ch])
					{
						startIndex[ch] = (int)((from - tickFrom[ch]) / inf.Tick);
						channelBlockTick[ch] = tickFrom[ch] + startIndex[ch] * inf.Tick;
					}
					else
					{
						startIndex[ch] = 0;
					}
					if (to < tickFrom[ch])
					{
						channelIdsForRemoval.Add(ch);
					}
					else
					{
						if (to > tickFrom[ch] && to < tickTo[ch])
						{
							endIndex[ch] = (int)((to - data[ch].TimeStamp) / inf.Tick);
						}
						else
						{
							endIndex[ch] = data[ch].Data.Length;
						}
						for (int k = startIndex[ch]; k < endIndex[ch]; k++)
						{
							tArray[ch].Add(data[ch].Data[k]);
						}
						// A run is written out when the channel's last chunk is reached, when no
						// chunk follows, or when the next chunk starts at or after to. A gap,
						// where the next chunk does not start exactly where the previous one
						// ended, writes the run and starts a new one keyed at the new chunk's
						// start. Each channel reads at most one chunk per pass.
						if (data[ch].Last)
						{
							channelBlocks[ch].Add(channelBlockTick[ch], tArray[ch].ToArray());
							tArray[ch].Clear();
							channelIdsForRemoval.Add(ch);
							continue;
						}
						previousTickTo[ch] = tickTo[ch];
						data[ch] = ReadNextAnalog<T>(stream, ch, inf.RawDataBytes);
						if (data[ch] == null)
						{
							channelBlocks[ch].Add(channelBlockTick[ch], tArray[ch].ToArray());
							tArray[ch].Clear();
							channelIdsForRemoval.Add(ch);
							continue;
						}
						tickFrom[ch] = data[ch].TimeStamp;
						tickTo[ch] = data[ch].TimeStamp + data[ch].Data.Length * inf.Tick;
						if (to <= tickFrom[ch])
						{
							channelBlocks[ch].Add(channelBlockTick[ch], tArray[ch].ToArray());
							tArray[ch].Clear();
							channelIdsForRemoval.Add(ch);
							continue;
						}
						if (previousTickTo[ch] != tickFrom[ch])
						{
							channelBlocks[ch].Add(channelBlockTick[ch], tArray[ch].ToArray());
							tArray[ch].Clear();
							channelBlockTick[ch] = tickFrom[ch];
							continue;
						}
					}
				}
				if (channelIdsForRemoval.Count > 0)
				{
					restOfChannelIds.ExceptWith(channelIdsForRemoval);
					channelIdsForRemoval.Clear();
				}
			} while (restOfChannelIds.Count > 0);

			return channelBlocks;
		}

		/// <summary>
		/// Single-channel form of the range read: runs of contiguous samples in [from, to), keyed
		/// by the tick of their first sample. It returns an empty dictionary when positioning
		/// fails. It can also return an empty one when every chunk ends before from.
		/// </summary>
		public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct
		{
			Dictionary<long, T[]> channelBlocks = new Dictionary<long, T[]>();
			// check if data is available
			if (!IsAccessibleToTheEndOfRecording(recording, stream, channelID, from, to))
				return channelBlocks;
			// find data chunks
			if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream))
				return channelBlocks;

			// tArray holds the individual data chunks for a channel
			List<T> tArray = new List<T>();
			InfoChannel info = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(channelID);
			int startIndex = 0;
			int endIndex = 0;
			long tickFrom = 0;
			long tickTo = 0;
			long previousTickTo = 0;
			long channelBlockTick = 0;

			if (!SetReaderPosition(recording, stream, channelID, from))
				return channelBlocks;
			DataChunk<T> data = null;
			// Skips chunks that end before from. For example, with from 7000, a chunk covering
			// [1000, 6100) is passed over.
			do
			{
				data = ReadNextAnalog<T>(stream, channelID, info.RawDataBytes);
				if (data == null)
					return channelBlocks;
				tickFrom = data.TimeStamp;
				tickTo = data.TimeStamp + data.Data.Length * info.Tick;
				channelBlockTick = tickFrom;
			} while (from > tickTo);
			for (; ; )
			{
				///  get arrays
				if (from > tickFrom && from < tickTo)
				{
					startIndex = (int)((from - tickFrom) / info.Tick);
					channelBlockTick = tickFrom + startIndex * info.Tick;
				}
				else
				{
					startIndex = 0;
				}
				if (to < tickFrom)
				{
					break;
				}
				else
				{
					if (to > tickFrom && to < tickTo)
					{
						// The end index is measured from the chunk start and is exclusive. For
						// example, with start 1000, tick 50 and to 1420, it is 8, so samples 4 to
						// 7 are kept when startIndex is 4.
						endIndex = (int)((to - data.TimeStamp) / info.Tick);
					}
					else
					{
						endIndex = data.Data.Length;
					}
					for (int k = startIndex; k < endIndex; k++)
					{
						tArray.Add(data.Data[k]);
					}
					if (data.Last)
					{
						channelBlocks.Add(channelBlockTick, tArray.ToArray());
						break;
					}
					previousTickTo = tickTo;

					data = ReadNextAnalog<T>(stream, channelID, info.RawDataBytes);
					if (data == null)
					{
						channelBlocks.Add(channelBlockTick, tArray.ToArray());
						break;
					}
					tickFrom = data.TimeStamp;
					tickTo = data.TimeStamp + data.Data.Length * info.Tick;
					if (to <= tickFrom)
					{
						channelBlocks.Add(channelBlockTick, tArray.ToArray());
						break;
					}
					// A gap opens a new run. The list is replaced, not cleared, although ToArray
					// has already copied the finished run either way.
					if (previousTickTo != tickFrom)
					{
						channelBlocks.Add(channelBlockTick, tArray.ToArray());
						tArray = new List<T>();
						channelBlockTick = tickFrom;
					}
				}
			}

			return channelBlocks;
		}
		/// <summary>
		/// Reads one channel's whole recording with no range trimming. Every chunk's samples are
		/// appended, and runs are split only where a chunk does not start at the previous chunk's
		/// end tick.
		/// </summary>
		public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct
		{
			Dictionary<long, T[]> channelBlocks = new Dictionary<long, T[]>();
			// check if data is available
			if (!IsAccessible(recording, stream, channelID))
				return channelBlocks;
			// find data chunks
			if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream))
				return channelBlocks;

			// tArray holds the individual data chunks for a channel
			List<T> tArray = new List<T>();
			InfoChannel info = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(channelID);
			long tickFrom = 0;
			long tickTo = 0;
			long previousTickTo = 0;
			long channelBlockTick = 0;
			DataChunk<T> data = null;

			if (!SetReaderPosition(recording, stream, channelID))
				return channelBlocks;

			data = ReadNextAnalog<T>(stream, channelID, info.RawDataBytes);
			if (data == null)
				return channelBlocks;
			tickFrom = data.TimeStamp;
			tickTo = data.TimeStamp + data.Data.Length * info.Tick;
			channelBlockTick = tickFrom;

			for (; ; )
			{
				tArray.AddRange(data.Data);
				if (data.Last)
				{
					channelBlocks.Add(channelBlockTick, tArray.ToArray());
					break;
				}
				previousTickTo = tickTo;

				data = ReadNextAnalog<T>(stream, channelID, info.RawDataBytes);
				if (data == null)
				{
					channelBlocks.Add(channelBlockTick, tArray.ToArray());
					break;
				}
				tickFrom = data.TimeStamp;
				tickTo = data.TimeStamp + data.Data.Length * info.Tick;
				if (previousTickTo != tickFrom)
				{
					channelBlocks.Add(channelBlockTick, tArray.ToArray());
					tArray.Clear();
					channelBlockTick = tickFrom;
				}
			}

			return channelBlocks;
		}



		/// <summary>
		/// The whole recording is the range from 0 to the recording duration, which passes the
		/// check that to does not exceed Duration.
		/// </summary>
		public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct
		{
			return GetFrameData<T>(recording, stream, frameID, 0, RecordingHdr[recording].Duration);
		}

		public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct
		{
			Dictionary<int, DataChunk<T>> data = new Dictionary<int, DataChunk<T>>();
			RawDataPacket<T> rawDataPacket = new RawDataPacket<T>(0, 0, data);
			// check if data is available
			if (!IsAccessible(recording, stream, frameID, from, to))
				return rawDataPacket;
			// find data chunks
			if (!RecordingHdr[recording].FrameStreams.ContainsKey(stream))
				return rawDataPacket;
			InfoFrame info = RecordingHdr[recording].FrameStreams[stream].Entities.GetItem(frameID);
			// The frame count is capped by the span divided by the frame tick. For example, from
			// 0, to 1000 and tick 100 allow at most 10 frames, read one chunk per frame. The
			// frames are keyed 0, 1, 2 and so on in read order. When no frame is read, the
			// packet's end timestamp comes from an empty DataChunk.
			long maxFrames = (to - from) / info.Tick;
			DataChunk<T> dataChunk = new DataChunk<T>();
			if (SetReaderPosition(recording, stream, frameID, from))
			{
				for (int j = 0; j < maxFrames; j++)
				{
					DataChunk<T> next = ReadNextAnalog<T>(stream, frameID, info.RawDataBytes);
					if (next == null)
						break;
					dataChunk = next;
					data.Add(j, dataChunk);
				}
				rawDataPacket = new RawDataPacket<T>(from, dataChunk.TimeStamp, data);
			}
			return rawDataPacket;
		}

		/// <summary>
		/// Reads one sensor of a frame entity over the whole recording, delegating to the ranged
		/// overload with 0 and the recording duration.
		/// </summary>
		public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct
		{
			return GetFrameChannelData<T>(recording, stream, frameID, frameChannelIndex, 0, RecordingHdr[recording].Duration);
		}

		/// <summary>
		/// Extracts one sensor value per frame. A new run starts wherever a frame does not follow the
		/// previous one by one tick. Reading stops once a frame is at or after to, or the data ends.
		/// </summary>
		public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct
		{
			Dictionary<long, T[]> channelBlocks = new Dictionary<long, T[]>();
			// check if data is available
			if (!IsAccessible(recording, stream, frameID, from, to))
				return channelBlocks;
			// find data chunks
			if (!RecordingHdr[recording].FrameStreams.ContainsKey(stream))
				return channelBlocks;

			// tArray holds the individual data chunks for a channel
			List<T> tArray = new List<T>();
			InfoFrame info = RecordingHdr[recording].FrameStreams[stream].Entities.GetItem(frameID);
			if (!SetReaderPosition(recording, stream, frameID, from))
				return channelBlocks;
			DataChunk<T> data = ReadNextAnalog<T>(stream, frameID, info.RawDataBytes);
			if (data == null)
				return channelBlocks;

			long tickTo = data.TimeStamp;
			long channelBlockTick = data.TimeStamp;

			do
			{
				// frameChannelIndex indexes into each frame's flat data array, and it must be
				// below the frame's element count.
				tArray.Add(data.Data[frameChannelIndex]);

				tickTo = data.TimeStamp + info.Tick;

				data = ReadNextAnalog<T>(stream, frameID, info.RawDataBytes);
				if (data == null)
				{
					channelBlocks.Add(channelBlockTick, tArray.ToArray());
					break;
				}
				if (tickTo != data.TimeStamp)
				{
					channelBlocks.Add(channelBlockTick, tArray.ToArray());
					tArray = new List<T>();
					channelBlockTick = data.TimeStamp;
				}
			} while (data.TimeStamp < to);
			// The loop can end because a frame at or after to was read. That frame is not taken,
			// but the values gathered before it are still pending and are written here. If the
			// data ran out instead, data is null and the run was already written inside the loop.
			if (data != null && tArray.Count > 0)
				channelBlocks.Add(channelBlockTick, tArray.ToArray());

			return channelBlocks;
		}

		// private functions
		private bool IsAccessible(int recording, Guid stream)
		{
			// The four accessibility checks grow in strictness. This first one needs only an open
			// file, a known recording and a known stream.
			if (!IsFileOpen)
				return false;
			if (!(this.RecordingHdr.ContainsKey(recording)))
				return false;
			if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
				return false;
			return true;
		}
		private bool IsAccessible(int recording, Guid stream, int id)
		{
			if (!IsFileOpen)
				return false;
			if (!(this.RecordingHdr.ContainsKey(recording)))
				return false;
			if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
				return false;
			if (!RecordingHdr[recording].EntityMap[stream].ContainsKey(id))
				return false;
			return true;
		}

		/// <summary>
		/// Requires 0 &lt;= from &lt;= to &lt;= Duration. With Duration 1000, the span 900 to 1200
		/// is rejected here but accepted by IsAccessibleToTheEndOfRecording, which only requires
		/// from &lt; Duration.
		/// </summary>
		private bool IsAccessible(int recording, Guid stream, int id, long from, long to)
		{
			if (!IsFileOpen)
				return false;
			if (!(this.RecordingHdr.ContainsKey(recording)))
				return false;
			if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
				return false;
			if (!RecordingHdr[recording].EntityMap[stream].ContainsKey(id))
				return false;
			if (from < 0)
				return false;
			if (from > to)
				return false;
			if (RecordingHdr[recording].Duration < to)
				return false;
			return true;
		}

		private bool IsAccessibleToTheEndOfRecording(int recording, Guid stream, int id, long from, long to)
		{
			if (!IsFileOpen)
				return false;
			if (!(this.RecordingHdr.ContainsKey(recording)))
				return false;
			if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
				return false;
			if (!RecordingHdr[recording].EntityMap[stream].ContainsKey(id))
				return false;
			if (from < 0)
				return false;
			if (from > to)
				return false;
			if (RecordingHdr[recording].Duration <= from)
				return false;
			return true;
		}

		/// <summary>
		/// Clears all per-file state before a new open. currentRecordingID is kept, and the next
		/// SetReaderPosition overwrites it.
		/// </summary>
		private void Reset()
		{
			this.fPosPrevID.Clear();
			this.fPosNextID.Clear();
			this.fPosNextRecordingHdr = -1;
			this.fPosPrev = -1;
			this.fPosNext = -1;
			this.FileHdr = null;
			this.RecordingHdr.Clear();
		}

		/// <summary>
		/// Points the entity at its first chunk without reading the file. fPosPrevID is left
		/// unchanged, so a backward read right after this uses whatever value it held before.
		/// </summary>
		private bool SetReaderPosition(int recording, int entity)
		{
			bool isSuccess = false;
			// initial start
			currentRecordingID = recording;
			fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
			fPosNext = fPosNextID[entity];
			if (fPosNext != -1)
				isSuccess = true;

			return isSuccess;
		}

		/// <summary>
		/// The index is a table of rows, with a timestamp in column 0 and a file position in column
		/// 1. The scan keeps the last row whose timestamp is at or below the target. For example,
		/// rows (0, 1000), (500, 2000) and (900, 3000) with target 600 start the walk at 2000. A
		/// target before the first row, or no index at all, starts at the first chunk.
		/// </summary>
		private bool SetTimestampReaderPosition(int recording, int entity, long timeStamp)
		{
			bool isSuccess = false;

			if (!RecordingHdr[recording].Index.ContainsKey(entity))
			{
				fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
			}
			else
			{
				// checky, if index lies in interval
				if (RecordingHdr[recording].Index[entity][0, 0] > timeStamp)
				{
					fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
				}
				else
				{
					int ln = RecordingHdr[recording].Index[entity].GetLength(0);
					for (int i = 0; i < ln; i++)
					{
						if (RecordingHdr[recording].Index[entity][i, 0] > timeStamp)
						{
							break;
						}
						else
						{
							fPosNextID[entity] = RecordingHdr[recording].Index[entity][i, 1];
						}
					}
				}
			}
			if (fPosNextID[entity] == -1)
				return false;

			long markerFPos = fPosNextID[entity];
			long fPos = -1;
			long fPosPrevIDChunk = -1;
			long fPosNextChunk = -1;
			long fPosPrevTemp = -1;
			long fPosPrevIDTemp = -1;
			long fPosNextTemp = -1;
			long fPosMarkerTemp = -1;
			// circumventing: do not use .Last
			do
			{
				fPosPrevTemp = fPos;
				fPosPrevIDTemp = fPosPrevIDChunk;
				fPosNextTemp = fPosNextChunk;
				fPosMarkerTemp = markerFPos;
				file.BaseStream.Seek(markerFPos, SeekOrigin.Begin);
				int chunkEntity = ReadIntField(50);
				fPos = ReadLongField(50);
				fPosPrevIDChunk = ReadLongField(50);
				fPosNextChunk = ReadLongField(50);
				markerFPos = ReadLongField(50);
				long from = ReadLongField(50);
				long to = ReadLongField(50);
				// Timestamp chunks store their own end. A target inside [from, to) matches, and so
				// does a target that falls in a gap before a chunk's start. The walk stops when
				// either the file-wide or the per-entity next link is -1.
				if ((from <= timeStamp) && (timeStamp < to))
				{
					isSuccess = true;
					break;
				}
				else if (timeStamp < from)
				{
					isSuccess = true;
					break;
				}
			} while ((fPosNextChunk != -1) && (markerFPos != -1) && !isSuccess);

			if (isSuccess)
			{
				// set pointers to correct chunks
				fPosPrev = fPosPrevTemp;
				fPosPrevID[entity] = fPosPrevIDTemp;
				fPosNext = fPosNextTemp;
				fPosNextID[entity] = fPosMarkerTemp;
				currentRecordingID = recording;
			}

			return isSuccess;

		}

		/// <summary>
		/// Frame chunks are matched on their start only. The walk takes the first chunk whose start
		/// is at or after timeStamp. When no chunk matches, false is returned and the pointers keep
		/// the values set by the index lookup.
		/// </summary>
		private bool SetFrameReaderPosition(int recording, int entity, long timeStamp, int rawDataBytes)
		{
			bool isSuccess = false;

			if (!RecordingHdr[recording].Index.ContainsKey(entity))
			{
				fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
			}
			else
			{
				// checky, if index lies in interval
				if (RecordingHdr[recording].Index[entity][0, 0] > timeStamp)
				{
					fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
				}
				else
				{
					int ln = RecordingHdr[recording].Index[entity].GetLength(0);
					for (int i = 0; i < ln; i++)
					{
						if (RecordingHdr[recording].Index[entity][i, 0] > timeStamp)
						{
							break;
						}
						else
						{
							fPosNextID[entity] = RecordingHdr[recording].Index[entity][i, 1];
						}
					}
				}
			}
			long markerFPos = fPosNextID[entity];
			long fPos = -1;
			long fPosPrevIDChunk = -1;
			long fPosNextChunk = -1;
			long fPosPrevTemp = -1;
			long fPosPrevIDTemp = -1;
			long fPosNextTemp = -1;
			long fPosMarkerTemp = -1;
			// circumventing: do not use .Last
			do
			{
				fPosPrevTemp = fPos;
				fPosPrevIDTemp = fPosPrevIDChunk;
				fPosNextTemp = fPosNextChunk;
				fPosMarkerTemp = markerFPos;
				file.BaseStream.Seek(markerFPos, SeekOrigin.Begin);
				int chunkEntity = ReadIntField(50);
				fPos = ReadLongField(50);
				fPosPrevIDChunk = ReadLongField(50);
				fPosNextChunk = ReadLongField(50);
				markerFPos = ReadLongField(50);
				long from = ReadLongField(50);
				if (timeStamp <= from)
				{
					isSuccess = true;
					break;
				}
			} while ((fPosNextChunk != -1) && (markerFPos != -1) && !isSuccess);

			if (isSuccess)
			{
				// set pointers to correct chunks
				fPosPrev = fPosPrevTemp;
				fPosPrevID[entity] = fPosPrevIDTemp;
				fPosNext = fPosNextTemp;
				fPosNextID[entity] = fPosMarkerTemp;
				currentRecordingID = recording;
			}

			return isSuccess;
		}
		/// <summary>
		/// The chunk end is derived from its byte length. For example, 400 bytes with 4 bytes per
		/// sample and tick 50 gives an end of from + 100 * 50 = from + 5000. When the target lies
		/// past the last chunk, fPosNextID becomes -1 so the next read returns null, and fPosPrevID
		/// points at the last chunk read.
		/// </summary>
		private bool SetReaderPosition(int recording, int entity, long timeStamp, long tick, int rawDataBytes)
		{
			bool isSuccess = false;

			if (!RecordingHdr[recording].Index.ContainsKey(entity))
			{
				fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
			}
			else
			{
				// checky, if index lies in interval
				if (RecordingHdr[recording].Index[entity][0, 0] > timeStamp)
				{
					fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
				}
				else
				{
					int ln = RecordingHdr[recording].Index[entity].GetLength(0);
					for (int i = 0; i < ln; i++)
					{
						if (RecordingHdr[recording].Index[entity][i, 0] > timeStamp)
						{
							break;
						}
						else
						{
							fPosNextID[entity] = RecordingHdr[recording].Index[entity][i, 1];
						}
					}
				}
			}
			if (fPosNextID[entity] == -1)
				return false;

			long markerFPos = fPosNextID[entity];
			long fPos = -1;
			long fPosPrevIDChunk = -1;
			long fPosNextChunk = -1;
			long fPosPrevTemp = -1;
			long fPosPrevIDTemp = -1;
			long fPosNextTemp = -1;
			long fPosMarkerTemp = -1;
			// circumventing: do not use .Last
			do
			{
				fPosPrevTemp = fPos;
				fPosPrevIDTemp = fPosPrevIDChunk;
				fPosNextTemp = fPosNextChunk;
				fPosMarkerTemp = markerFPos;
				file.BaseStream.Seek(markerFPos, SeekOrigin.Begin);
				int chunkEntity = ReadIntField(50);
				fPos = ReadLongField(50);
				fPosPrevIDChunk = ReadLongField(50);
				fPosNextChunk = ReadLongField(50);
				markerFPos = ReadLongField(50);
				long from = ReadLongField(50);
				int length = ReadIntField(50);
				long to = from + (length / rawDataBytes) * tick;
				if ((from <= timeStamp) && (timeStamp < to))
				{
					isSuccess = true;
					break;
				}
				else if (timeStamp < from)
				{
					isSuccess = true;
					break;
				}
			} while ((fPosNextChunk != -1) && (markerFPos != -1) && !isSuccess);

			if (isSuccess)
			{
				// set pointers to correct chunks
				fPosPrev = fPosPrevTemp;
				fPosPrevID[entity] = fPosPrevIDTemp;
				fPosNext = fPosNextTemp;
				fPosNextID[entity] = fPosMarkerTemp;
				currentRecordingID = recording;
			}
			else
			{
				fPosPrev = fPosNextTemp;
				fPosPrevID[entity] = fPosMarkerTemp;
				fPosNext = -1;
				fPosNextID[entity] = -1;
				currentRecordingID = recording;
			}

			return isSuccess;
		}

		/// <summary>
		/// Segment chunks match the first one starting at or after timeStamp. Forward leaves the
		/// reader on that chunk. Backward uses the fields just read from that chunk: its next link
		/// becomes fPosNextID and its previous link becomes fPosPrevID, so a backward ReadSegments
		/// starts one chunk before it.
		/// </summary>
		private bool SetSegmentReaderPosition(int recording, int entity, long timeStamp, long tick, int rawDataBytes,
			bool forward, bool setToLastSegment)
		{
			bool isSuccess = false;

			if (!RecordingHdr[recording].Index.ContainsKey(entity))
			{
				fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
			}
			else
			{
				// checky, if index lies in interval
				if (RecordingHdr[recording].Index[entity][0, 0] > timeStamp)
				{
					fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
				}
				else
				{
					int ln = RecordingHdr[recording].Index[entity].GetLength(0);
					for (int i = 0; i < ln; i++)
					{
						if (RecordingHdr[recording].Index[entity][i, 0] > timeStamp)
						{
							break;
						}
						else
						{
							fPosNextID[entity] = RecordingHdr[recording].Index[entity][i, 1];
						}
					}
				}
			}
			if (fPosNextID[entity] == -1)
				return false;

			long markerFPos = fPosNextID[entity];
			long fPos = -1;
			long fPosPrevIDChunk = -1;
			long fPosNextChunk = -1;
			long fPosPrevTemp = -1;
			long fPosPrevIDTemp = -1;
			long fPosNextTemp = -1;
			long fPosMarkerTemp = -1;
			// circumventing: do not use .Last
			do
			{
				fPosPrevTemp = fPos;
				fPosPrevIDTemp = fPosPrevIDChunk;
				fPosNextTemp = fPosNextChunk;
				fPosMarkerTemp = markerFPos;
				file.BaseStream.Seek(markerFPos, SeekOrigin.Begin);
				int chunkEntity = ReadIntField(50);
				fPos = ReadLongField(50);
				fPosPrevIDChunk = ReadLongField(50);
				fPosNextChunk = ReadLongField(50);
				markerFPos = ReadLongField(50);
				long from = ReadLongField(50);
				int length = ReadIntField(50);
				long currentTick = (length / rawDataBytes);

				if (timeStamp <= from)
				{
					isSuccess = true;
					break;
				}
			} while ((fPosNextChunk != -1) && (markerFPos != -1) && !isSuccess);

			if (isSuccess)
			{
				// set pointers to correct chunks
				if (forward)
				{
					// search was successful and is forward
					// set to chunk containing timestamp
					fPosPrev = fPosPrevTemp;
					fPosPrevID[entity] = fPosPrevIDTemp;
					fPosNext = fPosNextTemp;
					fPosNextID[entity] = fPosMarkerTemp;
					currentRecordingID = recording;
				}
				else
				{
					// search successful and was backwards
					// set to chunk previous to chunk containing timestamp
					fPosPrev = fPos;
					fPosPrevID[entity] = fPosPrevIDChunk;
					fPosNext = fPosNextChunk;
					fPosNextID[entity] = markerFPos;
					currentRecordingID = recording;
				}
			}
			else
			{
				// search was not successful
				if (setToLastSegment)
				{
					fPosPrev = fPosNextTemp;
					fPosPrevID[entity] = fPosMarkerTemp;
					fPosNext = fPosNextTemp;
					fPosNextID[entity] = fPosMarkerTemp;
					currentRecordingID = recording;
				}
				else
				{
					fPosPrev = fPosNextTemp;
					fPosPrevID[entity] = fPosMarkerTemp;
					fPosNext = -1;
					fPosNextID[entity] = -1;
					currentRecordingID = recording;
				}
			}

			return isSuccess;
		}

		// read header infos
		private FileHeader ReadFileHdr()
		{
			// Field widths depend on the file version. Versions above 13 use 100 characters for
			// the MEA name and layout. Versions below 10 have a single int field in place of the
			// serial and layout. Only version 13 and later carry a tick unit. The first GUID field
			// is read and discarded, and the later one becomes Guid.
			FileHeader infoFileHdr = new FileHeader();
			// ReadHdr
			infoFileHdr.Magic = ReadStringField("FileID", 50);
			infoFileHdr.FileVersion = ReadIntField(50);
			infoFileHdr.FPosFirstRecordingHdr = ReadLongField(50);
			if (infoFileHdr.FileVersion > 13)
			{
				infoFileHdr.MeaName = ReadStringField(100);
			}
			else
			{
				infoFileHdr.MeaName = ReadStringField(50);
			}
			if (infoFileHdr.FileVersion >= 10)
			{
				infoFileHdr.MeaSN = ReadStringField(50);
				if (infoFileHdr.FileVersion > 13)
				{
					infoFileHdr.MeaLayout = ReadStringField(100);
				}
				else
				{
					infoFileHdr.MeaLayout = ReadStringField(50);
				}
			}
			else
			{
				ReadIntField(50);
			}
			ReadStringField(50);      // GUID
			infoFileHdr.DateTicks = ReadLongField(50);
			infoFileHdr.ProgramName = ReadStringField(50);
			infoFileHdr.ProgramVersion = ReadStringField(50);
			infoFileHdr.Guid = new Guid(ReadStringField(50));
			if (infoFileHdr.FileVersion >= 13)
			{
				enUnit unit = (enUnit)Enum.Parse(typeof(enUnit), ReadStringField(50));
				int exponent = ReadIntField(50);
				infoFileHdr.TickUnit = new Unit(unit, exponent);
			}
			infoFileHdr.Comment = ReadStringField(fieldCommentSize);
			infoFileHdr.CheckSum = ReadLongField(50);
			return infoFileHdr;
		}

		/// <summary>
		/// Seeks to the header's absolute position, so the order in which headers are read does not
		/// matter. From version 10 on, ReadEntitySizes jumps to its own block and restores the
		/// position before the remaining fields are read.
		/// </summary>
		private RecordingHeader ReadRecordingHdr(long fPos)
		{
			file.BaseStream.Seek(fPos, SeekOrigin.Begin);

			RecordingHeader hdr = new RecordingHeader();

			// start reading the content
			hdr.RecordingID = ReadIntField("RecordingID", 50);
			hdr.FPosFirstChunk = ReadLongField(50);
			hdr.FPosNextRecordingHdr = ReadLongField(50);
			if (FileHdr.FileVersion >= 10)
			{
				hdr.FPosEntitiySizes = ReadLongField(50);
				ReadEntitySizes(hdr, hdr.FPosEntitiySizes);
			}
			hdr.RecordingType = ReadStringField(50);
			hdr.TimeStamp = ReadLongField(50);
			hdr.Duration = ReadLongField(50);
			if (FileHdr.FileVersion > 13)
			{
				hdr.Label = ReadStringField(200);
			}
			else
			{
				hdr.Label = ReadStringField(50);
			}
			if (FileHdr.FileVersion < 7)
			{
				ReadInfosFileVersionPre7(hdr);
			}
			else if (FileHdr.FileVersion == 7)
			{
				ReadInfosFileVersion7(hdr);
			}
			else
			{
				// From version 8 on, each stream is written as its GUID and type name followed by
				// a type-specific block. A type name that is none of the five listed types is
				// parsed but its block is not read.
				int ns = ReadIntField("Streams", 50);
				for (int i = 0; i < ns; i++)
				{
					Guid stream = new Guid(ReadStringField("Stream", 50));
					enStreamType streamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadStringField(50));
					if (streamType == enStreamType.FRAME)
						ReadRecordingHeaderFrameStream(hdr, stream);
					else if (streamType == enStreamType.ANALOG)
						ReadRecordingHeaderAnalogStream(hdr, stream);
					else if (streamType == enStreamType.EVENT)
						ReadRecordingHeaderEventStream(hdr, stream);
					else if (streamType == enStreamType.SEGMENT)
						ReadRecordingHeaderSegmentStream(hdr, stream);
					else if (streamType == enStreamType.TIMESTAMP)
						ReadRecordingHeaderTimeStampStream(hdr, stream);
				}
			}

			hdr.Comment = ReadStringField(fieldCommentSize);

			return hdr;
		}

		/// <summary>
		/// Files before version 7 hold one frame list, one channel list and one segment list, with
		/// no stream GUIDs. A new random GUID is made for each, so these stream keys differ on
		/// every open. Entity sizes are derived as duration over tick, for example 10000 / 100 =
		/// 100, and segment entities get a size of 1.
		/// </summary>
		private void ReadInfosFileVersionPre7(RecordingHeader hdr)
		{
			int ns;
			int i;
			ns = ReadIntField("Frames", 50);
			if (ns > 0)
			{
				InfoStreamFrame stream = new InfoStreamFrame();
				stream.Stream = Guid.NewGuid();
				stream.StreamType = enStreamType.FRAME;
				stream.DataSubType = enFrameSubType.RAW_DATA_FRAME;
				stream.SourceStream = Guid.Empty;
				if (!hdr.FrameStreams.ContainsKey(stream.Stream))
				{
					hdr.FrameStreams.Add(stream.Stream, stream);
					hdr.EntityMap.Add(stream.Stream, new Dictionary<int, int>());
					for (i = 0; i < ns; i++)
					{
						int entity = ReadInfoHeader(hdr);
						InfoFrame frame = ReadInfoFrame(hdr);
						hdr.FrameStreams[stream.Stream].Entities.Add(frame);
						hdr.EntityMap[stream.Stream].Add(frame.ID, entity);
						hdr.EntitySizes.Add(entity, hdr.Duration / frame.Tick);
					}
				}
			}

			ns = ReadIntField("Channels", 50);
			if (ns > 0)
			{
				InfoStreamAnalog stream = new InfoStreamAnalog();
				stream.Stream = Guid.NewGuid();
				stream.StreamType = enStreamType.ANALOG;
				stream.DataSubType = enAnalogSubType.RAW_DATA_CHANNEL;
				stream.SourceStream = Guid.Empty;
				if (!hdr.AnalogStreams.ContainsKey(stream.Stream))
				{
					hdr.AnalogStreams.Add(stream.Stream, stream);
					hdr.EntityMap.Add(stream.Stream, new Dictionary<int, int>());
					for (i = 0; i < ns; i++)
					{
						int entity = ReadInfoHeader(hdr);
						InfoChannel channel = ReadInfoChannel(hdr);
						hdr.AnalogStreams[stream.Stream].Entities.Add(channel);
						hdr.EntityMap[stream.Stream].Add(channel.ID, entity);
						hdr.EntitySizes.Add(entity, hdr.Duration / channel.Tick);
					}
				}
			}

			ns = ReadIntField("Events", 50);

			ns = ReadIntField("Segments", 50);
			if (ns > 0)
			{
				InfoStreamSegment stream = new InfoStreamSegment();
				stream.Stream = Guid.NewGuid();
				stream.StreamType = enStreamType.SEGMENT;
				stream.DataSubType = enSegmentSubType.SPIKE;
				stream.SourceStream = Guid.Empty;
				if (!hdr.SegmentStreams.ContainsKey(stream.Stream))
				{
					hdr.SegmentStreams.Add(stream.Stream, stream);
					hdr.EntityMap.Add(stream.Stream, new Dictionary<int, int>());
					for (i = 0; i < ns; i++)
					{
						int entity = ReadInfoHeader(hdr);
						InfoSegment segment = ReadInfoSegment(hdr);
						hdr.SegmentStreams[stream.Stream].Entities.Add(segment);
						hdr.EntityMap[stream.Stream].Add(segment.ID, entity);
						hdr.EntitySizes.Add(entity, 1);
					}
				}
			}
		}

		/// <summary>
		/// Version 7 files store explicit stream GUIDs, types and subtypes, but otherwise follow
		/// the pre-7 layout. Entity sizes are still derived from duration and tick, because the
		/// separate size block only exists from version 10.
		/// </summary>
		private void ReadInfosFileVersion7(RecordingHeader hdr)
		{
			int ns = ReadIntField("FrameStreams", 50);
			for (int j = 0; j < ns; j++)
			{
				InfoStreamFrame stream = new InfoStreamFrame();
				stream.Stream = new Guid(ReadStringField("Stream", 50));
				stream.StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadStringField(50));
				stream.DataSubType = (enFrameSubType)Enum.Parse(typeof(enFrameSubType), ReadStringField(50));
				stream.SourceStream = Guid.Empty;
				if (!hdr.FrameStreams.ContainsKey(stream.Stream))
				{
					hdr.FrameStreams.Add(stream.Stream, stream);
					hdr.EntityMap.Add(stream.Stream, new Dictionary<int, int>());
					int ne = ReadIntField("Entities", 50);
					for (int i = 0; i < ne; i++)
					{
						int entity = ReadInfoHeader(hdr);
						InfoFrame frame = ReadInfoFrame(hdr);
						hdr.FrameStreams[stream.Stream].Entities.Add(frame);
						hdr.EntityMap[stream.Stream].Add(frame.ID, entity);
						hdr.EntitySizes.Add(entity, hdr.Duration / frame.Tick);
					}
				}
			}

			ns = ReadIntField("AnalogStreams", 50);
			for (int j = 0; j < ns; j++)
			{
				InfoStreamAnalog stream = new InfoStreamAnalog();
				stream.Stream = new Guid(ReadStringField("Stream", 50));
				stream.StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadStringField(50));
				stream.DataSubType = (enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), ReadStringField(50));
				stream.SourceStream = Guid.Empty;
				if (!hdr.AnalogStreams.ContainsKey(stream.Stream))
				{
					hdr.AnalogStreams.Add(stream.Stream, stream);
					hdr.EntityMap.Add(stream.Stream, new Dictionary<int, int>());
					int ne = ReadIntField("Entities", 50);
					for (int i = 0; i < ne; i++)
					{
						int entity = ReadInfoHeader(hdr);
						InfoChannel channel = ReadInfoChannel(hdr);
						hdr.AnalogStreams[stream.Stream].Entities.Add(channel);
						hdr.EntityMap[stream.Stream].Add(channel.ID, entity);
						hdr.EntitySizes.Add(entity, hdr.Duration / channel.Tick);
					}
				}
			}

			ns = ReadIntField("EventStreams", 50);

			ns = ReadIntField("SegmentStreams", 50);
			for (int j = 0; j < ns; j++)
			{
				InfoStreamSegment stream = new InfoStreamSegment();
				stream.Stream = new Guid(ReadStringField("Stream", 50));
				stream.StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadStringField(50));
				stream.DataSubType = (enSegmentSubType)Enum.Parse(typeof(enSegmentSubType), ReadStringField(50));
				stream.SourceStream = Guid.Empty;
				if (!hdr.SegmentStreams.ContainsKey(stream.Stream))
				{
					hdr.SegmentStreams.Add(stream.Stream, stream);
					hdr.EntityMap.Add(stream.Stream, new Dictionary<int, int>());
					int ne = ReadIntField("Entities", 50);
					for (int i = 0; i < ne; i++)
					{
						int entity = ReadInfoHeader(hdr);
						InfoSegment segment = ReadInfoSegment(hdr);
						hdr.SegmentStreams[stream.Stream].Entities.Add(segment);
						hdr.EntityMap[stream.Stream].Add(segment.ID, entity);
						hdr.EntitySizes.Add(entity, 1);
					}
				}
			}
		}

		/// <summary>
		/// The stream GUID and type have already been read by the caller. The frame entity sizes
		/// are not computed here, because versions above 7 read them from the entity-size block.
		/// </summary>
		private void ReadRecordingHeaderFrameStream(RecordingHeader hdr, Guid stream)
		{
			InfoStreamFrame infoStream = new InfoStreamFrame();
			infoStream.Stream = stream;
			infoStream.StreamType = enStreamType.FRAME;
			infoStream.DataSubType = (enFrameSubType)Enum.Parse(typeof(enFrameSubType), ReadStringField(50));
			if (FileHdr.FileVersion > 13)
			{
				infoStream.Label = ReadStringField(200);
			}
			else
			{
				infoStream.Label = ReadStringField(50);
			}
			infoStream.SourceStream = new Guid(ReadStringField(100));
			if (!hdr.FrameStreams.ContainsKey(infoStream.Stream))
			{
				hdr.FrameStreams.Add(infoStream.Stream, infoStream);
				hdr.EntityMap.Add(infoStream.Stream, new Dictionary<int, int>());
				int ne = ReadIntField("Entities", 50);
				for (int i = 0; i < ne; i++)
				{
					int entity = ReadInfoHeader(hdr);
					InfoFrame infoEntity = ReadInfoFrame(hdr);
					hdr.FrameStreams[infoStream.Stream].Entities.Add(infoEntity);
					hdr.EntityMap[infoStream.Stream].Add(infoEntity.ID, entity);
				}
			}
		}

		/// <summary>
		/// Analog stream labels exist only from version 10 on. Earlier files go straight from the
		/// subtype to the 100-character source stream field.
		/// </summary>
		private void ReadRecordingHeaderAnalogStream(RecordingHeader hdr, Guid stream)
		{
			InfoStreamAnalog infoStream = new InfoStreamAnalog();
			infoStream.Stream = stream;
			infoStream.StreamType = enStreamType.ANALOG;
			infoStream.DataSubType = (enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), ReadStringField(50));
			if (FileHdr.FileVersion >= 10)
			{
				if (FileHdr.FileVersion > 13)
				{
					infoStream.Label = ReadStringField(200);
				}
				else
				{
					infoStream.Label = ReadStringField(50);
				}
			}
			infoStream.SourceStream = new Guid(ReadStringField(100));
			if (!hdr.AnalogStreams.ContainsKey(infoStream.Stream))
			{
				hdr.AnalogStreams.Add(infoStream.Stream, infoStream);
				hdr.EntityMap.Add(infoStream.Stream, new Dictionary<int, int>());
				int ne = ReadIntField("Entities", 50);
				for (int i = 0; i < ne; i++)
				{
					int entity = ReadInfoHeader(hdr);
					InfoChannel infoEntity = ReadInfoChannel(hdr);
					hdr.AnalogStreams[infoStream.Stream].Entities.Add(infoEntity);
					hdr.EntityMap[infoStream.Stream].Add(infoEntity.ID, entity);
				}
			}
		}

		private void ReadRecordingHeaderEventStream(RecordingHeader hdr, Guid stream)
		{
			InfoStreamEvent infoStream = new InfoStreamEvent();
			infoStream.Stream = stream;
			infoStream.StreamType = enStreamType.EVENT;
			infoStream.DataSubType = (enEventSubType)Enum.Parse(typeof(enEventSubType), ReadStringField(50));
			if (FileHdr.FileVersion > 13)
			{
				infoStream.Label = ReadStringField(200);
			}
			else
			{
				infoStream.Label = ReadStringField(50);
			}
			infoStream.SourceStream = new Guid(ReadStringField(100));
			if (!hdr.EventStreams.ContainsKey(infoStream.Stream))
			{
				hdr.EventStreams.Add(infoStream.Stream, infoStream);
				hdr.EntityMap.Add(infoStream.Stream, new Dictionary<int, int>());
				int ne = ReadIntField("Entities", 50);
				for (int i = 0; i < ne; i++)
				{
					int entity = ReadInfoHeader(hdr);
					InfoEvent infoEntity = ReadInfoEvent(hdr);
					hdr.EventStreams[infoStream.Stream].Entities.Add(infoEntity);
					hdr.EntityMap[infoStream.Stream].Add(infoEntity.ID, entity);
				}
			}
		}

		private void ReadRecordingHeaderTimeStampStream(RecordingHeader hdr, Guid stream)
		{
			InfoStreamTimeStamp infoStream = new InfoStreamTimeStamp();
			infoStream.Stream = stream;
			infoStream.StreamType = enStreamType.TIMESTAMP;
			infoStream.DataSubType = (enTimeStampSubType)Enum.Parse(typeof(enTimeStampSubType), ReadStringField(50));
			if (FileHdr.FileVersion > 13)
			{
				infoStream.Label = ReadStringField(200);
			}
			else
			{
				infoStream.Label = ReadStringField(50);
			}
			infoStream.SourceStream = new Guid(ReadStringField(100));
			if (!hdr.TimeStampStreams.ContainsKey(infoStream.Stream))
			{
				hdr.TimeStampStreams.Add(infoStream.Stream, infoStream);
				hdr.EntityMap.Add(infoStream.Stream, new Dictionary<int, int>());
				int ne = ReadIntField("Entities", 50);
				for (int i = 0; i < ne; i++)
				{
					int entity = ReadInfoHeader(hdr);
					InfoTimeStamp infoEntity = ReadInfoTimeStamp(hdr);
					hdr.TimeStampStreams[infoStream.Stream].Entities.Add(infoEntity);
					hdr.EntityMap[infoStream.Stream].Add(infoEntity.ID, entity);
				}
			}
		}

		/// <summary>
		/// As in the analog reader, the label field is present only from version 10, which is what
		/// FileVersion &gt; 9 tests for.
		/// </summary>
		private void ReadRecordingHeaderSegmentStream(RecordingHeader hdr, Guid stream)
		{
			InfoStreamSegment infoStream = new InfoStreamSegment();
			infoStream.Stream = stream;
			infoStream.StreamType = enStreamType.SEGMENT;
			infoStream.DataSubType = (enSegmentSubType)Enum.Parse(typeof(enSegmentSubType), ReadStringField(50));
			if (FileHdr.FileVersion > 9)
			{
				if (FileHdr.FileVersion > 13)
				{
					infoStream.Label = ReadStringField(200);
				}
				else
				{
					infoStream.Label = ReadStringField(50);
				}
			}
			infoStream.SourceStream = new Guid(ReadStringField(100));
			if (!hdr.SegmentStreams.ContainsKey(infoStream.Stream))
			{
				hdr.SegmentStreams.Add(infoStream.Stream, infoStream);
				hdr.EntityMap.Add(infoStream.Stream, new Dictionary<int, int>());
				int ne = ReadIntField("Entities", 50);
				for (int i = 0; i < ne; i++)
				{
					int entity = ReadInfoHeader(hdr);
					InfoSegment infoEntity = ReadInfoSegment(hdr);
					hdr.SegmentStreams[infoStream.Stream].Entities.Add(infoEntity);
					hdr.EntityMap[infoStream.Stream].Add(infoEntity.ID, entity);
				}
			}
		}

		/// <summary>
		/// The first-chunk position is stored per entity, and the index is loaded right away.
		/// ReadIndex seeks away and returns, so the caller keeps reading the entity's remaining
		/// fields in place.
		/// </summary>
		private int ReadInfoHeader(RecordingHeader hdr)
		{
			int entity = -1;
			if (FileHdr.FileVersion > 6)
			{
				entity = ReadIntField("Entity", 50);
			}
			else
			{
				entity = ReadIntField("StreamID", 50);
			}
			long fPosFirstEntityChunk = ReadLongField(50);
			hdr.FPosFirstEntityChunk.Add(entity, fPosFirstEntityChunk);
			long index = ReadLongField(50);
			ReadIndex(hdr, index);
			return entity;
		}

		/// <summary>
		/// The frame info holds a reference frame, the entity's own sensor rectangle, the data type
		/// and AD settings, per-sensor conversion factors, the tick and the filter settings, in
		/// that order. Which optional fields are present depends on the file version.
		/// </summary>
		private InfoFrame ReadInfoFrame(RecordingHeader hdr)
		{
			InfoFrame iFrame = new InfoFrame();
			int referenceLeft = ReadIntField(50);
			int referenceTop = ReadIntField(50);
			int referenceRight = ReadIntField(50);
			int referenceBottom = ReadIntField(50);
			iFrame.ReferenceFrame = new Frame(referenceLeft, referenceTop, referenceRight, referenceBottom);
			iFrame.ID = ReadIntField(50);
			if (FileHdr.FileVersion >= 8)
			{
				iFrame.GroupID = ReadIntField(50);
			}
			if (FileHdr.FileVersion > 13)
			{
				iFrame.Label = ReadStringField(200);
			}
			else
			{
				iFrame.Label = ReadStringField(50);
			}
			int left = ReadIntField(50);
			int top = ReadIntField(50);
			int right = ReadIntField(50);
			int bottom = ReadIntField(50);
			iFrame.Frame = new Frame(left, top, right, bottom);
			iFrame.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadStringField(50));
			iFrame.ADZero = ReadIntField(50);
			if (FileHdr.FileVersion >= 12)
			{
				iFrame.ADCBits = ReadIntField(50);
			}
			if (FileHdr.FileVersion >= 7)
			{
				enUnit unit = (enUnit)Enum.Parse(typeof(enUnit), ReadStringField(50));
				int exponent = ReadIntField(50);
				iFrame.Unit = new Unit(unit, exponent);
			}
			int conversionFactorCount = ReadIntField("ConversionFactors", 50);     // number of conversion factors following
			if (FileHdr.FileVersion > 10)
			{
				// From version 11, the factors come as one length-prefixed, space-separated field,
				// walked column by column. For a frame with left 1, right 2, top 1 and bottom 2,
				// the order is (1,1), (1,2), (2,1), (2,2).
				string conversionFactors = ReadField();
				string[] convFactors = conversionFactors.Split(' ');
				int factorIndex = 0;
				for (int i = iFrame.Frame.Left; i <= iFrame.Frame.Right; i++)
				{
					for (int j = iFrame.Frame.Top; j <= iFrame.Frame.Bottom; j++)
					{
						iFrame.SetSensorConversionFactor(i, j, long.Parse(convFactors[factorIndex]));
						factorIndex++;
					}
				}
			}
			else
			{
				for (int sensor = 0; sensor < conversionFactorCount; sensor++)
				{
					if (FileHdr.FileVersion < 7)
					{
						ReadIntField(20);
						ReadIntField(20);
					}
					long convFactor = ReadIntField(20);
					// Older files list the factors one by one, and each sensor number is turned
					// into 1-based coordinates using the reference frame height. With height 3,
					// sensor 4 maps to x = 2, y = 2. Pre-7 files put two extra int fields before
					// each factor.
					int x = sensor / iFrame.ReferenceFrame.Height + 1;
					int y = sensor % iFrame.ReferenceFrame.Height + 1;
					iFrame.SetSensorConversionFactor(x, y, convFactor);
				}
			}
			iFrame.Tick = ReadLongField(50);
			iFrame.HighPassFilterType = ReadStringField(50);
			iFrame.HighPassFilterOrder = ReadIntField(50);
			iFrame.HighPassFilterCutOffFrequency = ReadDecimalField(50);
			iFrame.LowPassFilterType = ReadStringField(50);
			iFrame.LowPassFilterOrder = ReadIntField(50);
			iFrame.LowPassFilterCutOffFrequency = ReadDecimalField(50);
			return iFrame;
		}

		/// <summary>
		/// This layout is also read for the source channels embedded in event, timestamp and
		/// segment entities, so any change here affects all of those readers.
		/// </summary>
		private InfoChannel ReadInfoChannel(RecordingHeader hdr)
		{
			InfoChannel iChannel = new InfoChannel();
			iChannel.ID = ReadIntField(50);
			if (FileHdr.FileVersion >= 8)
			{
				iChannel.GroupID = ReadIntField(50);
			}
			if (FileHdr.FileVersion > 13)
			{
				iChannel.Label = ReadStringField(200);
			}
			else
			{
				iChannel.Label = ReadStringField(50);
			}
			iChannel.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadStringField(50));
			iChannel.ADZero = ReadIntField(50);
			if (FileHdr.FileVersion >= 12)
			{
				iChannel.ADCBits = ReadIntField(50);
			}
			if (FileHdr.FileVersion >= 7)
			{
				enUnit unit = (enUnit)Enum.Parse(typeof(enUnit), ReadStringField(50));
				int exponent = ReadIntField(50);
				iChannel.Unit = new Unit(unit, exponent);
			}
			iChannel.ConversionFactor = ReadLongField(50);
			iChannel.Tick = ReadLongField(50);
			iChannel.HighPassFilterType = ReadStringField(50);
			iChannel.HighPassFilterOrder = ReadIntField(50);
			iChannel.HighPassFilterCutOffFrequency = ReadDecimalField(50);
			iChannel.LowPassFilterType = ReadStringField(50);
			iChannel.LowPassFilterOrder = ReadIntField(50);
			iChannel.LowPassFilterCutOffFrequency = ReadDecimalField(50);

			return iChannel;
		}

		private InfoEvent ReadInfoEvent(RecordingHeader hdr)
		{
			InfoEvent iEvent = new InfoEvent();
			iEvent.ID = ReadIntField(50);
			iEvent.GroupID = ReadIntField(50);
			if (FileHdr.FileVersion > 13)
			{
				iEvent.Label = ReadStringField(200);
			}
			else
			{
				iEvent.Label = ReadStringField(50);
			}
			iEvent.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadStringField(50));
			// Each source channel is a full channel record in the same layout that ReadInfoChannel
			// parses, keyed by its ID. A repeated ID throws from Dictionary.Add.
			int nc = ReadIntField("SourceChannels", 50);
			for (int i = 0; i < nc; i++)
			{
				InfoChannel channel = ReadInfoChannel(hdr);
				iEvent.SourceChannels.Add(channel.ID, channel);
			}
			return iEvent;
		}

		private InfoTimeStamp ReadInfoTimeStamp(RecordingHeader hdr)
		{
			InfoTimeStamp iTimeStamp = new InfoTimeStamp();
			iTimeStamp.ID = ReadIntField(50);
			iTimeStamp.GroupID = ReadIntField(50);
			if (FileHdr.FileVersion > 13)
			{
				iTimeStamp.Label = ReadStringField(200);
			}
			else
			{
				iTimeStamp.Label = ReadStringField(50);
			}
			iTimeStamp.Unit.Type = (enUnit)Enum.Parse(typeof(enUnit), ReadStringField(50));
			iTimeStamp.Unit.Exponent = ReadIntField(50);
			int nc = ReadIntField("SourceChannels", 50);
			for (int i = 0; i < nc; i++)
			{
				InfoChannel channel = ReadInfoChannel(hdr);
				iTimeStamp.SourceChannels.Add(channel.ID, channel);
			}
			return iTimeStamp;
		}

		private InfoSegment ReadInfoSegment(RecordingHeader hdr)
		{
			InfoSegment iSegment = new InfoSegment();
			if (FileHdr.FileVersion >= 7)
			{
				iSegment.ID = ReadIntField(50);
			}
			if (FileHdr.FileVersion >= 8)
			{
				iSegment.GroupID = ReadIntField(50);
			}
			iSegment.SegmentType = (enSegmentType)Enum.Parse(typeof(enSegmentType), ReadStringField(50));
			if (FileHdr.FileVersion > 13)
			{
				iSegment.Label = ReadStringField(200);
			}
			else
			{
				iSegment.Label = ReadStringField(50);
			}
			iSegment.PreInterval = ReadIntField(50);
			iSegment.PostInterval = ReadIntField(50);
			int nc = ReadIntField("SourceChannels", 50);
			for (int i = 0; i < nc; i++)
			{
				InfoChannel channel = ReadInfoChannel(hdr);
				iSegment.SourceChannels.Add(channel.ID, channel);
			}
			// Segment entities before version 7 carry no ID of their own. They take the ID of
			// their first source channel, so at least one source channel is expected.
			if (FileHdr.FileVersion < 7)
			{
				List<int> keysEntities = new List<int>(iSegment.SourceChannels.Keys);
				iSegment.ID = iSegment.SourceChannels[keysEntities[0]].ID;
			}
			return iSegment;
		}

		/// <summary>
		/// The entity-size block is at a separate absolute position. The current position is saved
		/// and restored so that the recording header can continue where it left off. A position of
		/// -1 means there is no block.
		/// </summary>
		private void ReadEntitySizes(RecordingHeader hdr, long fPos)
		{
			if (fPos == -1)
				return;
			long fPosCurrent = file.BaseStream.Position;
			file.BaseStream.Seek(fPos, SeekOrigin.Begin);

			int numEntities = ReadIntField("EntitySizes", 50);
			for (int i = 0; i < numEntities; i++)
			{
				int id = ReadIntField("Entity", 50);
				long size = ReadLongField("Size", 50);
				hdr.EntitySizes.Add(id, size);
			}

			file.BaseStream.Seek(fPosCurrent, SeekOrigin.Begin);
			return;
		}

		private void ReadIndex(RecordingHeader hdr, long fPos)
		{
			if (fPos == -1)
				return;
			// backup current location
			long fPosCurrent = file.BaseStream.Position;
			file.BaseStream.Seek(fPos, SeekOrigin.Begin);

			int streamIDIndex = -1;
			if (FileHdr.FileVersion > 6)
			{
				streamIDIndex = ReadIntField("EntityIndex", 50);
			}
			else
			{
				streamIDIndex = ReadIntField("StreamIDIndex", 50);
			}
			int indexValueCount = ReadIntField(50);
			if (indexValueCount > 0)
			{
				// The declared count is checked against the bytes left in the stream before
				// allocating, so a bad header raises ExcFileIO instead of requesting a huge
				// buffer.
				if (indexValueCount > (file.BaseStream.Length - file.BaseStream.Position) / 8)
					throw new ExcFileIO("Wrong File Format. Invalid index size " + indexValueCount.ToString());
				int length = indexValueCount * 8;
				byte[] rawIndex = ReadDataBytes(length);
				long[] index = new long[indexValueCount];
				Buffer.BlockCopy(rawIndex, 0, index, 0, length);
				hdr.Index.Add(streamIDIndex, new long[indexValueCount / 2, 2]);
				int idx = 0;
				int idy = 0;
				hdr.Index[streamIDIndex][idx, idy] = index[0];
				// The flat array alternates timestamp and position and is folded into rows.
				// Element 0 goes to [0,0], 1 to [0,1], 2 to [1,0], 3 to [1,1], and so on. An odd
				// final element would index a row that was not allocated.
				for (int i = 1; i < index.Length; i++)
				{
					if ((i % 2) == 0)
					{
						idx++;
						idy = 0;
					}
					else
					{
						idy = 1;
					}
					hdr.Index[streamIDIndex][idx, idy] = index[i];
				}
			}
			// restore file pointer
			file.BaseStream.Seek(fPosCurrent, SeekOrigin.Begin);
			return;
		}


		// read data infos
		private string ReadStringField(int fieldSize)
		{
			// Every field occupies a fixed number of characters. A field with no '=' gives a
			// single part, so the untagged readers return an empty string or zero instead of
			// failing.
			string[] keyAndValue = ReadField(fieldSize);
			if (keyAndValue.Length > 1)
				return keyAndValue[1];
			else
				return "";
		}

		private int ReadIntField(int fieldSize)
		{
			string[] keyAndValue = ReadField(fieldSize);
			if (keyAndValue.Length > 1)
				return int.Parse(keyAndValue[1]);
			else
				return 0;
		}

		private long ReadLongField(int fieldSize)
		{
			string[] keyAndValue = ReadField(fieldSize);
			if (keyAndValue.Length > 1)
				return long.Parse(keyAndValue[1]);
			else
				return 0;
		}

		private double ReadDoubleField(int fieldSize)
		{
			string[] keyAndValue = ReadField(fieldSize);
			if (keyAndValue.Length > 1)
				return double.Parse(keyAndValue[1]);
			else
				return 0;
		}

		private decimal ReadDecimalField(int fieldSize)
		{
			string[] keyAndValue = ReadField(fieldSize);
			// Only the decimal readers pass the fixed en-US culture. The int, long and double
			// parsers use the current culture.
			if (keyAndValue.Length > 1)
				return decimal.Parse(keyAndValue[1], this.culture);
			else
				return 0;
		}

		private string ReadStringField(string identifier, int fieldSize)
		{
			string[] keyAndValue = ReadField(fieldSize);
			if (keyAndValue.Length > 1)
			{
				// The identifier overloads also check the key, so a misaligned read shows up at
				// once as ExcFileIO instead of silently parsing the wrong field.
				if (keyAndValue[0].Replace(eol, "") == identifier)
					return keyAndValue[1];
			}
			throw new ExcFileIO("Wrong File Format. Can not find " + identifier);
		}

		private int ReadIntField(string identifier, int fieldSize)
		{
			string[] keyAndValue = ReadField(fieldSize);
			if (keyAndValue.Length > 1)
			{
				if (keyAndValue[0].Replace(eol, "") == identifier)
					return int.Parse(keyAndValue[1]);
			}
			throw new ExcFileIO("Wrong File Format. Can not find " + identifier);
		}

		private long ReadLongField(string identifier, int fieldSize)
		{
			string[] keyAndValue = ReadField(fieldSize);
			if (keyAndValue.Length > 1)
			{
				if (keyAndValue[0].Replace(eol, "") == identifier)
					return long.Parse(keyAndValue[1]);
			}
			throw new ExcFileIO("Wrong File Format. Can not find " + identifier);
		}

		private double ReadDoubleField(string identifier, int fieldSize)
		{
			string[] keyAndValue = ReadField(fieldSize);
			if (keyAndValue.Length > 1)
			{
				if (keyAndValue[0].Replace(eol, "") == identifier)
					return double.Parse(keyAndValue[1]);
			}
			throw new ExcFileIO("Wrong File Format. Can not find " + identifier);
		}

		private decimal ReadDecimalField(string identifier, int fieldSize)
		{
			string[] keyAndValue = ReadField(fieldSize);
			if (keyAndValue.Length > 1)
			{
				if (keyAndValue[0].Replace(eol, "") == identifier)
					return decimal.Parse(keyAndValue[1], this.culture);
			}
			throw new ExcFileIO("Wrong File Format. Can not find " + identifier);
		}

		private string[] ReadField(int fieldSize)
		{
			// ReadChars counts characters, not bytes. The key and value are trimmed of the
			// padding, and when there is more than one '=', the callers use only the text between
			// the first and the second.
			string field = new string(file.ReadChars(fieldSize));
			return field.Split('=').Select(str => str.Trim()).ToArray();
		}

		private string ReadField()
		{
			// Variable-length text is stored as a "FieldSize" field followed by that many
			// characters. The size is checked against the remaining stream length before it is
			// read.
			int fieldSize = ReadIntField("FieldSize", 50);
			if (fieldSize < 0 || fieldSize > file.BaseStream.Length - file.BaseStream.Position)
				throw new ExcFileIO("Wrong File Format. Invalid field size " + fieldSize.ToString());
			return new string(file.ReadChars(fieldSize));
		}

		private byte[] ReadDataBytes(int length)
		{
			// Guards every payload read, so a negative length or one that runs past the end of the
			// stream raises ExcFileIO instead of a short or failing ReadBytes.
			if (length < 0 || length > file.BaseStream.Length - file.BaseStream.Position)
				throw new ExcFileIO("Wrong File Format. Invalid data length " + length.ToString());
			return file.ReadBytes(length);
		}
	}
}
