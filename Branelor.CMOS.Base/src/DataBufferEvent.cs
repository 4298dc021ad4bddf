/*
 * Holds event data grouped by stream GUID; each stream carries a label, sub type and time span,
 * and keeps its entities keyed by int, each with a list of DataEvent<T>. Clearing the whole buffer
 * tells subscribers Cleared, while removing one stream tells them Modified.
 */
using System.Collections.Generic;

using Branelor.Hdf5.FileIO;
using Branelor.DataStream;

namespace Branelor.CMOS.Base
{
  /// <summary>
  /// Buffer to hold event data.
  /// </summary>
  public class DataBufferEvent<T> : DataBufferBase where T : struct
  {
    /// <summary>
    /// Datatype name.
    /// </summary>
    public static string Type = "EventData";
    /// <summary>
    /// Datatype ID.
    /// </summary>
    public static System.Guid TypeID = new System.Guid("DBDEBA40-8AFB-4611-A08E-D4871C93D723");
    /// <summary>
    /// Callers fill this dictionary directly, and no event is raised when they do.
    /// </summary>
    public Dictionary<System.Guid, Stream> Streams { get; set; }

    public class Stream
    {
      public string Label { get; set; }
      public enEventSubType DataSubType { get; set; }
      public long From { get; set; }
      public long To { get; set; }
      public Dictionary<int, Entity> Entities { get; set; }
    }

    public class Entity
    {
      public string Label { get; set; }
      public string Source { get; set; }
      public List<DataEvent<T>> Data { get; set; }
    }

    /// <summary>
    /// Initiate a new buffer.
    /// </summary>
    public DataBufferEvent(Identifier ownerID,string instance) :
      base(ownerID, new Identifier(Type, TypeID, instance, System.Guid.NewGuid()))
    {
      Streams = new Dictionary<System.Guid, Stream>();
    }
    /// <summary>
    /// Clear buffer.
    /// </summary>
    public void Clear()
    {
      Streams.Clear();
      Notify(enState.Cleared);
    }
    /// <summary>
    /// An unknown stream GUID leaves the buffer unchanged and raises no event.
    /// </summary>
    public void Clear(System.Guid stream)
    {
      if (Streams.ContainsKey(stream))
      {
        Streams.Remove(stream);
        Notify(enState.Modified);
      }
    }
  }
}
