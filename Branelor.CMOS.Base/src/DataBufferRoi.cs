using System.Collections.Generic;

using Branelor.Hdf5.FileIO;
using Branelor.DataTypes.Sorter;


namespace Branelor.CMOS.Base
{
  /// <summary>
  /// Buffer to hold region of interest.
  /// </summary>
  public class DataBufferRoi : DataBufferBase
  {
    /// <summary>
    /// Datatype name.
    /// </summary>
    public static string Type = "RoiData";
    /// <summary>
    /// Datatype ID.
    /// </summary>
    public static System.Guid TypeID = new System.Guid("1FAF620B-13F9-4CB0-9609-847802AD6204");

    /// <summary>
    /// Data buffer.
    /// </summary>
    private List<SpatialRoi> rois;
    /// <summary>
    /// Thread synchronization.
    /// </summary>
    private volatile object update = new object();

    /// <summary>
    /// Initiate a new buffer.
    /// </summary>
    public DataBufferRoi(Identifier ownerID, string instance) :
      base(ownerID, new Identifier(Type, TypeID, instance, System.Guid.NewGuid()))
    {
      // The list reference is replaced by Set, so Get may return a different instance after a Set.
      rois = new List<SpatialRoi>();
    }
    /// <summary>
    /// Add a new roi.
    /// </summary>
    public void Add(SpatialRoi roi)
    {
      lock (update)
      {
        rois.Add(roi);
      }
      // Notify runs outside the lock so subscribers that call back into the buffer do not run
      // while the lock is held.
      Notify(enState.Modified);
    }

    /// <summary>
    /// Clear buffer.
    /// </summary>
    public void Clear()
    {
      lock (update)
      {
        rois.Clear();
      }
      Notify(enState.Cleared);
    }
    /// <summary>
    /// Get rois.
    /// </summary>
    public List<SpatialRoi> Get()
    {
      lock (update)
      {
        // The live list is returned, not a copy; the lock only guards reading the reference, so
        // callers that enumerate it can race with Add or Clear.
        return rois;
      }
    }
    /// <summary>
    /// Set rois.
    /// </summary>
    public void Set(List<SpatialRoi> newRois)
    {
      lock (update)
      {
        // The caller's list becomes the buffer itself and later Add calls modify it in place.
        rois = newRois;
      }
      Notify(enState.Modified);
    }
  }
}
