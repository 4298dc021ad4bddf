using System.Collections.Concurrent;
using System.Collections.Generic;

using Branelor.Hdf5.FileIO;
using Branelor.DataStream;
using ZenviLia;

namespace Branelor.CMOS.Base
{
  /// <summary>
  /// Spike-triggered array data buffer.
  /// In this implementation the STA is assumed to be a
  /// 3 dimensional block of eg x = 50, y = 50, t = 2000
  /// </summary>
  public class DataBufferSta : DataBufferBase
  {
    /// <summary>
    /// Datatype name.
    /// </summary>
    public static string Type = "TriggerAveragedData";
    /// <summary>
    /// Datatype ID.
    /// </summary>
    public static System.Guid TypeID = new System.Guid("53DFCFBB-6698-4173-A7FE-3759469FC3DE");

    /// <summary>
    /// The keys come from the concurrent dictionary, so they can be read while blocks are added.
    /// </summary>
    public System.Collections.Generic.ICollection<int> Keys
    {
      get
      {
        return staBlocks.Keys;
      }
    }

    /// <summary>
    /// Thread synchronization.
    /// </summary>
    private volatile object update = new object();
    /// <summary>
    /// STA data buffer.
    /// </summary>
    private readonly ConcurrentDictionary<int, DataBlock<double>> staBlocks = new ConcurrentDictionary<int, DataBlock<double>>();
    /// <summary>
    /// Number of averaged blocks indexed on SensorID.
    /// </summary>
    private readonly ConcurrentDictionary<int, int> staNs = new ConcurrentDictionary<int, int>();

    /// <summary>
    /// Create a new buffer.
    /// </summary>
    public DataBufferSta(Identifier ownerID, string instance) :
      base(ownerID, new Identifier(Type, TypeID, instance, System.Guid.NewGuid()))
    {
    }

    /// <summary>
    /// Create a buffer with empty identifiers.
    /// </summary>
    public DataBufferSta()
      : base(new Identifier(), new Identifier())
    {
    }

    /// <summary>
    /// Clear buffer.
    /// </summary>
    public void Clear()
    {
      // The blocks and the counts are cleared one after the other, so a reader in between can see
      // one without the other.
      staBlocks.Clear();
      staNs.Clear();
      Notify(enState.Cleared);
    }

    /// <summary>
    /// Get number blocks that were averaged per sensorID
    /// </summary>
    public int GetN(int sensorID)
    {
      if (staNs.ContainsKey(sensorID))
      {
        return staNs[sensorID];
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Add an sta block for a sensor that has none yet.
    /// </summary>
    public void Add(int sensorID, DataBlock<double> dataBlock, int sweeps = 1)
    {
      // An existing block is kept and its count left unchanged; use Sum to accumulate instead.
      if (staBlocks.ContainsKey(sensorID))
      {
        return;
      }
      staBlocks[sensorID] = dataBlock;
      staNs[sensorID] = sweeps;
    }

    /// <summary>
    /// Check if STA exists for sensorID
    /// </summary>
    public bool Exist(int sensorID)
    {
      return staBlocks.ContainsKey(sensorID);
    }

    /// <summary>
    /// Create metadata for sensorID.
    /// </summary>
    public void Create(int sensorID, DataBlockMeta meta, int[] dims)
    {
      if (!staBlocks.ContainsKey(sensorID))
      {
        staBlocks[sensorID] = new DataBlock<double>(dims, meta);
        // A new block starts with a count of 0; Get gives its zeros until a sweep has been summed.
        staNs[sensorID] = 0;
      }
    }

    /// <summary>
    /// Adds the frame window around timeStamp to the running sum and counts one more sweep.
    /// </summary>
    public void Sum(int sensorID, DataBlock<double> dataBlock, long timeStamp, long preDuration, long postDuration)
    {
      if (staBlocks.ContainsKey(sensorID))
      {
        // Both bounds are strict; a spike whose window touches the block edge is skipped but
        // Modified is still raised.
        if ((timeStamp > dataBlock.Meta.From + preDuration) && (timeStamp < dataBlock.Meta.To - postDuration))
        {
          // Example: From 0, preDuration 100, timeStamp 500, Tick 50 gives startFrame
          // (500-0-100)/50 = 8.
          int startFrame = (int)((timeStamp - dataBlock.Meta.From - preDuration) / dataBlock.Meta.Tick);
          // Example: preDuration 100 plus postDuration 300 with Tick 50 gives 8 frames; integer
          // division drops any remainder.
          int framesPerRecording = (int)((preDuration + postDuration) / dataBlock.Meta.Tick);
          staBlocks[sensorID].SumFrames(0, dataBlock, startFrame, framesPerRecording);
          staNs[sensorID]++;
        }
        Notify(enState.Modified);
      }
    }

    /// <summary>
    /// Get item from dictionary.
    /// </summary>
    public DataBlock<double> Get(int sensorID)
    {
      if (staBlocks == null)
      {
        return null;
      }
      DataBlock<double> dataBlock = null;
      if (staBlocks.ContainsKey(sensorID) && staNs.ContainsKey(sensorID))
      {
        // The stored block holds the sum; Get divides a copy by the sweep count (at least 1) so the
        // stored sum stays untouched.
        double n = (double)System.Math.Max(1, staNs[sensorID]);
        dataBlock = new DataBlock<double>(staBlocks[sensorID]);
        dataBlock.ApplyToAll((double x) => x / n);
      }
      return dataBlock;
    }

    /// <summary>
    /// Check if STA data for a specific sensor exists.
    /// </summary>
    public bool Containes(int sensorID)
    {
      return (staBlocks.ContainsKey(sensorID) && staNs.ContainsKey(sensorID));
    }

    /// <summary>
    /// Get spike-triggered average block as a byte array.
    /// </summary>
    public byte[] ToArray(int sensorID)
    {
      if (!Containes(sensorID))
      {
        throw new System.Exception("Missing Sta in data buffer. SensorID = " + sensorID);
      }
      // Each double is 8 bytes; the averaged block from Get is exported, not the stored sum.
      double[] average = Get(sensorID).Data;
      byte[] data = new byte[average.Length * 8];
      System.Buffer.BlockCopy(average, 0, data, 0, data.Length);
      return data;
    }

    /// <summary>
    /// Get data description.
    /// </summary>
    public enRawDataType GetH5DataType()
    {
      return DataStream.enRawDataType.Double;
    }

    /// <summary>
    /// Get dimensions of STA.
    /// </summary>
    public ulong[] GetDimension(int sensorID)
    {
      // Throws KeyNotFoundException for a sensor without a block.
      ulong[] dims = new ulong[staBlocks[sensorID].Dims.Length];
      for (int i = 0; i < staBlocks[sensorID].Dims.Length; i++)
      {
        dims[i] = (ulong)staBlocks[sensorID].Dims[i];
      }
      return dims;
    }
  }
}
