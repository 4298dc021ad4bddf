using System;

using Branelor.Hdf5.FileIO;


namespace Branelor.CMOS.Base
{
  /// <summary>
  /// Basis buffer class to hold data for tools.
  /// Derive for specific datatypes.
  /// </summary>
  public abstract class DataBufferBase
  {
    /// <summary>
    /// Data buffer status.
    /// </summary>
    public enum enState
    {
      Modified,
      Cleared,
      Finished
    }
    /// <summary>
    /// Data buffer status change.
    /// </summary>
    public class StateEventArgs : EventArgs
    {
      /// <summary>
      /// Buffer status.
      /// </summary>
      public enState State { get; private set; }
      /// <summary>
      /// Create new message.
      /// </summary>
      public StateEventArgs(enState state)
      {
        State = state;
      }
    }
    /// <summary>
    /// Triggered when new data are available, cleared or finished.
    /// </summary>
    public event Action<StateEventArgs> EvtState;
    /// <summary>
    /// Id of owner.
    /// </summary>
    public Identifier OwnerID { get; private set; }
    /// <summary>
    /// Id of buffer.
    /// </summary>
    public Identifier ID { get; private set; }
    /// <summary>
    /// Create new buffer.
    /// </summary>
    public DataBufferBase(Identifier ownerID, Identifier id)
    {
      OwnerID = ownerID;
      ID = id;
    }
    /// <summary>
    /// Handle trigger to tools.
    /// </summary>
    protected void Notify(enState state)
    {
      // Handlers run synchronously on the thread that changed the buffer.
      EvtState?.Invoke(new StateEventArgs(state));
    }
    /// <summary>
    /// Call to notify subscribers that are waiting for an the FINISHED event
    /// E.g. the filter stages.
    /// </summary>
    public void NotifyFinished()
    {
      // Finished is raised only by this explicit call and never by the add or clear methods.
      EvtState?.Invoke(new StateEventArgs(enState.Finished));
    }
  }
}
