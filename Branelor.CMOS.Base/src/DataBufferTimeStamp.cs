using System.Collections.Generic;
using System.Linq;

using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
  /// <summary>
  /// Buffer to hold timestamps.
  /// </summary>
  public class DataBufferTimestamp : DataBufferBase
  {
    /// <summary>
    /// Datatype name.
    /// </summary>
    public static string Type = "TimeStampData";
    /// <summary>
    /// Datatype ID.
    /// </summary>
    public static System.Guid TypeID = new System.Guid("EEF94B16-27D5-4D69-970B-7210D524CE53");

    /// <summary>
    /// Thread synchronization.
    /// </summary>
    private volatile object update = new object();
    /// <summary>
    /// Timestamp buffer.
    /// </summary>
    private Dictionary<int, List<long>> timeStamps = new Dictionary<int, List<long>>();
    /// <summary>
    /// Get sensorIDs.
    /// </summary>
    public Dictionary<int, List<long>>.KeyCollection Keys
    {
      get
      {
        return timeStamps.Keys;
      }
    }
    /// <summary>
    /// Get number of all timestamps.
    /// </summary>
    public int Count
    {
      get
      {
        int count = 0;
        lock (update)
        {
          foreach (List<long> list in timeStamps.Values)
          {
            count += list.Count;
          }
        }
        return count;
      }
    }
    /// <summary>
    /// Create a new buffer.
    /// </summary>
    public DataBufferTimestamp(Identifier ownerID, string instance) :
      base(ownerID, new Identifier(Type, TypeID, instance, System.Guid.NewGuid()))
    {
    }

    /// <summary>
    /// Check if data for a specific sensor exists.
    /// </summary>
    public bool Contains(int sensorID)
    {
      // Reads without the lock.
      return timeStamps.ContainsKey(sensorID);
    }
    /// <summary>
    /// Add timestamps of all sensors.
    /// </summary>
    public void Add(Dictionary<int, List<long>> timeStamps)
    {
      lock (update)
      {
        foreach (int sensorID in timeStamps.Keys)
        {
          if (!this.timeStamps.ContainsKey(sensorID))
          {
            this.timeStamps.Add(sensorID, new List<long>());
          }
          // New timestamps are appended without sorting or removing duplicates.
          this.timeStamps[sensorID].AddRange(timeStamps[sensorID]);
        }
      }
      Notify(enState.Modified);
    }
    /// <summary>
    /// Add timestamps of one sensor.
    /// </summary>
    public void Add(int sensorID, List<long> timeStamps)
    {
      lock (update)
      {
        if (!this.timeStamps.ContainsKey(sensorID))
        {
          this.timeStamps.Add(sensorID, new List<long>());
        }
        this.timeStamps[sensorID].AddRange(timeStamps);
      }
      Notify(enState.Modified);
    }
    /// <summary>
    /// Add timestamp.
    /// </summary>
    public void Add(int sensorID, long timeStamp)
    {
      lock (update)
      {
        if (!timeStamps.ContainsKey(sensorID))
        {
          timeStamps.Add(sensorID, new List<long>());
        }
        // Per sensor, insertion order is kept.
        timeStamps[sensorID].Add(timeStamp);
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
        // A missing sensor is ignored, yet Modified is still raised.
        if (timeStamps.ContainsKey(sensorID))
        {
          timeStamps.Remove(sensorID);
        }
      }
      Notify(enState.Modified);
    }
    /// <summary>
    /// Clear all timestamps of all sensors.
    /// </summary>
    public void Clear()
    {
      lock (update)
      {
        timeStamps.Clear();
      }
      Notify(enState.Cleared);
    }
    /// <summary>
    /// Get timestamps of a specific sensor.
    /// </summary>
    public List<long> Get(int sensorID)
    {
      lock (update)
      {
        if (timeStamps.ContainsKey(sensorID))
        {
          // The stored list is returned by reference; changes to it alter the buffer without
          // raising an event.
          return timeStamps[sensorID];
        }
        else
        {
          // A new empty list is returned for an unknown sensor; adding to it has no effect on the
          // buffer.
          return new List<long>();
        }
      }
    }
    /// <summary>
    /// Get timestamps of all sensors.
    /// </summary>
    public Dictionary<int, List<long>> Get()
    {
      lock (update)
      {
        // Callers get a copy, dictionary and lists, so later Add calls don't disturb enumerating it.
        return timeStamps.ToDictionary(pair => pair.Key, pair => new List<long>(pair.Value));
      }
    }
  }
}
