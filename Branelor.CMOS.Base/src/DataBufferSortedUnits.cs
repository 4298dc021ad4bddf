using System.Collections.Generic;

using Branelor.Hdf5.FileIO;
using Branelor.DataTypes.Sorter;


namespace Branelor.CMOS.Base
{
  /// <summary>
  /// Buffer to hold sorted units.
  /// </summary>
  public class DataBufferSortedUnits : DataBufferBase
  {
    /// <summary>
    /// Datatype name.
    /// </summary>
    public static string Type = "SortedUnitsData";
    /// <summary>
    /// Datatype ID.
    /// </summary>
    public static System.Guid TypeID = new System.Guid("A45D5566-3060-4484-B001-6DE2CBBF6113");

    /// <summary>
    /// UnitData buffer.
    /// </summary>
    private List<NeuronUnit> units;
    /// <summary>
    /// Thread synchronization.
    /// </summary>
    private volatile object update = new object();

    /// <summary>
    /// Initiate a new buffer.
    /// </summary>
    public DataBufferSortedUnits(Identifier ownerID, string instance) :
      base(ownerID, new Identifier(Type, TypeID, instance, System.Guid.NewGuid()))
    {
      // Starts empty so Get never returns null unless Set is given null.
      units = new List<NeuronUnit>();
    }
    /// <summary>
    /// Add a new unit.
    /// </summary>
    public void Add(NeuronUnit unit)
    {
      lock (update)
      {
        units.Add(unit);
      }
      // Notify is raised after the lock is released, so handlers can call Get without waiting on
      // this lock.
      Notify(enState.Modified);
    }

    /// <summary>
    /// Clear buffer.
    /// </summary>
    public void Clear()
    {
      lock (update)
      {
        units.Clear();
      }
      Notify(enState.Cleared);
    }
    /// <summary>
    /// Get units.
    /// </summary>
    public List<NeuronUnit> Get()
    {
      lock (update)
      {
        // The internal list is handed out by reference; later Add or Clear calls change what the
        // caller holds.
        return units;
      }
    }
    /// <summary>
    /// Set units.
    /// </summary>
    public void Set(List<NeuronUnit> newUnits)
    {
      lock (update)
      {
        // The passed list is adopted, not copied, so the caller and the buffer share it from here
        // on.
        units = newUnits;
      }
      Notify(enState.Modified);
    }
  }
}
