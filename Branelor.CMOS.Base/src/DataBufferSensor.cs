using System;
using System.Collections.Generic;

using Branelor.Hdf5.FileIO;
using Branelor.DataStream;
using Branelor.CMOS.DeviceSettings;


namespace Branelor.CMOS.Base
{
  /// <summary>
  /// Buffer to hold frame like sampled data maybe of a specific sub type.
  /// </summary>
  public class DataBufferSensor<T> : DataBufferBase where T : struct
  {
    /// <summary>
    /// Datatype name.
    /// </summary>
    public static string Type = "SensorData";
    /// <summary>
    /// Datatype ID.
    /// </summary>
    public static System.Guid TypeID = new System.Guid("049C094E-43E2-4604-989A-923C394DDF00");
    
    /// <summary>
    /// Data of a specific sub type.
    /// </summary>
    public enFrameSubType DataSubType { get; set; }
    /// <summary>
    /// Start of first entity.
    /// </summary>
    public long From { get; set; }
    /// <summary>
    /// End of last entity.
    /// </summary>
    public long To { get; set; }
    /// <summary>
    /// Start of first entity.
    /// </summary>
    public long BufferedFrom { get; set; }
    /// <summary>
    /// End of last entity.
    /// </summary>
    public long BufferedTo { get; set; }
    /// <summary>
    /// Length of a tick.
    /// </summary>
    public long Tick { get; set; }
    /// <summary>
    /// Layout and configuration meta data of the sensor die.
    /// </summary>
    public SettingsCMOSMea CMosMeaMeta { get; set; }
    private Dictionary<int, DataBlock<T>> entities = new Dictionary<int, DataBlock<T>>();

    /// <summary>
    /// Check buffer has data.
    /// </summary>
    public bool HasData()
    {
      // Throws if Entities has been set to null.
      if (Entities.Count == 0)
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Clear buffer.
    /// </summary>
    public void Clear()
    {
      // Clears the dictionary in place, so the setter's Modified is not raised; only Cleared is.
      Entities.Clear();
      Notify(enState.Cleared);
    }
    public Dictionary<int, DataBlock<T>> Entities
    {
      get
      {
        return entities;
      }
      set
      {
        // Assigning a new dictionary raises Modified; changing the current one in place raises
        // nothing.
        entities = value;
        Notify(enState.Modified);
      }
    }
    /// <summary>
    /// Initiate a new buffer.
    /// </summary>
    public DataBufferSensor(Identifier ownerID, string instance) :
      base(ownerID, new Identifier(Type, TypeID, instance, System.Guid.NewGuid()))
    {
      CMosMeaMeta = new SettingsCMOSMea();
      // Runs through the setter, so Modified is raised before any subscriber can be attached.
      Entities = new Dictionary<int, DataBlock<T>>();
    }
  }
}
