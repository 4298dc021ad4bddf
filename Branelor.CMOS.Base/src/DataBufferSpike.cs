using System.Collections.Generic;
using System.Linq;

using Branelor.Hdf5.FileIO;
using Branelor.DataTypes;
using Branelor.DataStream;


namespace Branelor.CMOS.Base
{
  /// <summary>
  /// Buffer to hold spikes.
  /// </summary>
  public class DataBufferSpike : DataBufferBase
  {
    /// <summary>
    /// Datatype name.
    /// </summary>
    public static string Type = "SpikeData";
    /// <summary>
    /// Datatype ID.
    /// </summary>
    public static System.Guid TypeID = new System.Guid("1B4E0B8B-6AF1-4B55-A685-A6D28A922EB3");

    /// <summary>
    /// Meta data.
    /// </summary>
    public InfoSpike Meta { get; set; }
    /// <summary>
    /// Thread synchronization.
    /// </summary>
    private volatile object update = new object();
    /// <summary>
    /// Spike buffer.
    /// </summary>
    private Dictionary<int, List<Spike>> spikes = new Dictionary<int, List<Spike>>();
    /// <summary>
    /// Get sensorIDs.
    /// </summary>
    public Dictionary<int, List<Spike>>.KeyCollection Keys
    {
      get
      {
        // Read without the lock, so enumerating the keys while another thread adds a sensor can
        // throw.
        return spikes.Keys;
      }
    }
    /// <summary>
    /// Get number of all spikes.
    /// </summary>
    public int Count
    {
      get
      {
        // Sums spikes over all sensors under the lock; ToArray uses this to size its output.
        int count = 0;
        lock (update)
        {
          foreach (List<Spike> list in spikes.Values)
          {
            count += list.Count;
          }
        }
        return count;
      }
    }

    /// <summary>
    /// Get number of slow waveform values.
    /// </summary>
    public int WaveformLength
    {
      get
      {
        // Only the first spike of the first sensor is inspected, so a length of 0 means no spikes
        // or no waveform, not that the lengths differ.
        int count = 0;
        if (spikes.Count > 0)
        {
          List<int> keys = new List<int>(spikes.Keys);
          if (spikes[keys[0]].Count > 0 && spikes[keys[0]][0].Waveform != null)
          {
            count = spikes[keys[0]][0].Waveform.Length;
          }
        }
        return count;
      }
    }
    /// <summary>
    /// Create a new buffer.
    /// </summary>
    public DataBufferSpike(Identifier ownerID, string instance) :
      base(ownerID, new Identifier(Type, TypeID, instance, System.Guid.NewGuid()))
    {
      Meta = new InfoSpike();
      // New buffers describe their spike values as Double unless the caller changes Meta.
      Meta.DataType = enRawDataType.Double;
    }

    /// <summary>
    /// Check if data for a specific sensor exists.
    /// </summary>
    public bool Containes(int sensorID)
    {
      return spikes.ContainsKey(sensorID);
    }
    /// <summary>
    /// Add spikes of all sensors.
    /// </summary>
    public void Add(Dictionary<int, List<Spike>> spikes)
    {
      lock (update)
      {
        foreach (int sensorID in spikes.Keys)
        {
          // A sensor's list is created on first use, so repeated adds for one sensor append in
          // arrival order.
          if (!this.spikes.ContainsKey(sensorID))
          {
            this.spikes.Add(sensorID, new List<Spike>());
          }
          this.spikes[sensorID].AddRange(spikes[sensorID]);
        }
      }
      Notify(enState.Modified);
    }
    /// <summary>
    /// Add spikes of one sensor.
    /// </summary>
    public void Add(int sensorID, List<Spike> spikes)
    {
      lock (update)
      {
        if (!this.spikes.ContainsKey(sensorID))
        {
          this.spikes.Add(sensorID, new List<Spike>());
        }
        this.spikes[sensorID].AddRange(spikes);
      }
      Notify(enState.Modified);
    }
    /// <summary>
    /// Add spikes. Recognize sensorID from spike itself.
    /// </summary>
    public void Add(List<Spike> spikes)
    {
      lock (update)
      {
        foreach (Spike spike in spikes)
        {
          if (!this.spikes.ContainsKey(spike.SensorID))
          {
            this.spikes.Add(spike.SensorID, new List<Spike>());
          }
          this.spikes[spike.SensorID].Add(spike);
        }
      }
      Notify(enState.Modified);
    }
    /// <summary>
    /// Add spike. Recognize sensorID from spike itslef.
    /// </summary>
    public void Add(Spike spike)
    {
      lock (update)
      {
        if (!spikes.ContainsKey(spike.SensorID))
        {
          spikes.Add(spike.SensorID, new List<Spike>());
        }
        spikes[spike.SensorID].Add(spike);
      }
      Notify(enState.Modified);
    }
    /// <summary>
    /// Clear buffer of a specific sensor.
    /// </summary>
    public void Remove(int sensorID)
    {
      lock (update)
      {
        // Removing an unknown sensor still raises Modified.
        if (spikes.ContainsKey(sensorID))
        {
          spikes.Remove(sensorID);
        }
      }
      Notify(enState.Modified);
    }
    /// <summary>
    /// Clear all spikes of all sensors.
    /// </summary>
    public void Clear()
    {
      lock (update)
      {
        spikes.Clear();
      }
      Notify(enState.Cleared);
    }
    /// <summary>
    /// Get spikes of a specific sensor.
    /// </summary>
    public List<Spike> Get(int sensorID)
    {
      lock (update)
      {
        if (spikes.ContainsKey(sensorID))
        {
          return spikes[sensorID];
        }
        else
        {
          // An unknown sensor yields a fresh empty list, so adding to it does not reach the
          // buffer.
          return new List<Spike>();
        }
      }
    }
    /// <summary>
    /// Get spikes of all sensors.
    /// </summary>
    public Dictionary<int, List<Spike>> Get()
    {
      lock (update)
      {
        return spikes;
      }
    }
    /// <summary>
    /// Write spike data to byte array for HDF5.
    /// </summary>
    public byte[] ToArray()
    {
      // Every spike is assumed to serialise to the size of the first spike found; a buffer without
      // spikes gives an empty array.
      int dataTypeSize = spikes.Values.SelectMany(list => list).Select(spike => spike.ToArray().Length).FirstOrDefault();
      // Example: 3 spikes of 40 bytes each make 120 bytes, written sensor by sensor in dictionary
      // order.
      byte[] bytes = new byte[dataTypeSize * Count];
      var offset = 0;
      foreach (var sensorID in spikes.Keys)
      {
        var spikes = this.spikes[sensorID];
        for (int i = 0; i < spikes.Count; i++)
        {
          System.Buffer.BlockCopy(spikes[i].ToArray(), 0, bytes, offset, dataTypeSize);
          offset += dataTypeSize;

        }
      }
      return bytes;
    }
    /// <summary>
    /// Write byte array from HDF5 to spike data.
    /// </summary>
    public void ToData(byte[] data, int dataTypeSize)
    {
      // Reading replaces all content, runs without the lock, and raises no event.
      spikes.Clear();
      byte[] dataArray = new byte[dataTypeSize];
      // data.Length should be a multiple of dataTypeSize, otherwise the last BlockCopy reads past
      // the end and throws.
      for (int n = 0; n < data.Length; n += dataTypeSize)
      {
        System.Buffer.BlockCopy(data, n, dataArray, 0, dataTypeSize);
        // One scratch array is reused for every record, so each Spike must take its own values
        // from it during construction.
        Spike spike = new Spike(dataArray);
        if (!spikes.ContainsKey(spike.SensorID))
        {
          spikes.Add(spike.SensorID, new List<Spike>());
        }
        spikes[spike.SensorID].Add(spike);
      }
    }
  }
}
