using System.Collections.Generic;

using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
  /// <summary>
  /// Buffer to hold channel data.
  /// </summary>
  public class DataBufferChannel<T> : DataBufferBase where T : struct
  {
    /// <summary>
    /// Datatype name.
    /// </summary>
    public static string Type = "ChannelData";
    /// <summary>
    /// Datatype ID.
    /// </summary>
    public static System.Guid TypeID = new System.Guid("80CD9F69-C150-44A7-B870-6D86E33B3366");
    /// <summary>
    /// Data of a specific sub type.
    /// </summary>
    public DataStream.enAnalogSubType DataSubType { get; set; }
    /// <summary>
    /// Start of first entity.
    /// </summary>
    public long From { get; set; }
    /// <summary>
    /// End of last entity.
    /// </summary>
    public long To { get; set; }
    /// <summary>
    /// Length of a tick.
    /// </summary>
    public long Tick { get; set; }
    /// <summary>
    /// Entities stored in channel.
    /// </summary>
    public Dictionary<int, Entity> Entities { get; set; }

    /// <summary>
    /// How a channel looks like.
    /// </summary>
    public class Entity
    {
      /// <summary>
      /// Start of entity.
      /// </summary>
      public long From { get; set; }
      /// <summary>
      /// End of entity.
      /// </summary>
      public long To { get; set; }
      /// <summary>
      /// Meta data.
      /// </summary>
      public DataStream.InfoChannel Meta { get; set; }
      /// <summary>
      /// Sample data.
      /// </summary>
      public T[] Data { get; set; }
    }

    /// <summary>
    /// Initiate a new buffer.
    /// </summary>
    public DataBufferChannel(Identifier ownerID, string instance) :
      base(ownerID, new Identifier(Type, TypeID, instance, System.Guid.NewGuid()))
    {
      // Entities starts empty rather than null, so Clear and callers can use the dictionary
      // without a null check.
      Entities = new Dictionary<int, Entity>();
    }
    /// <summary>
    /// Clear buffer.
    /// </summary>
    public void Clear()
    {
      // Clear drops the entities but leaves From, To, Tick and DataSubType as they were;
      // subscribers get Cleared after the dictionary is already empty.
      Entities.Clear();
      Notify(enState.Cleared);
    }
  }
}
