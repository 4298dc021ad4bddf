using System;
using System.Threading;
using System.Threading.Tasks;

using Branelor.Hdf5.FileIO;


namespace Branelor.CMOS.Base
{
  public abstract class CMosToolBase
  {
    public event Action<ProgressEventArgs> EvtProgress;
    public event Action<StateEventArgs> EvtState;
    public event Action<PredecessorDataRequiredEventArgs> EvtPredecessorDataRequired;
    public event Action<ExportEventArgs> EvtExport;
    /// <summary>
    /// Report progress to gui.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
      /// <summary>
      /// ID of tool.
      /// </summary>
      public Identifier ID { get; private set; }
      /// <summary>
      /// Processing progress of tool.
      /// </summary>
      public int Progress { get; private set; }
      /// <summary>
      /// Initiate a new message.
      /// </summary>
      public ProgressEventArgs(Identifier id, int progress)
      {
        ID = id;
        Progress = progress;
      }
    }
    /// <summary>
    /// Status of processing or browsing tool.
    /// </summary>
    public enum enState
    {
      Idle,
      BusyProcessing,
      BusyBrowsing,
      Disabled
    }
    /// <summary>
    /// Report state to gui.
    /// </summary>
    public class StateEventArgs : EventArgs
    {
      /// <summary>
      /// ID of processing tool.
      /// </summary>
      public Identifier ID { get; private set; }
      /// <summary>
      /// Processing state of tool.
      /// </summary>
      public enState State { get; private set; }
      /// <summary>
      /// Initiate a new message.
      /// </summary>
      public StateEventArgs(Identifier id, enState state)
      {
        ID = id;
        State = state;
      }
    }
    /// <summary>
    /// Report request for more data to gui.
    /// </summary>
    public class PredecessorDataRequiredEventArgs : EventArgs
    {
      /// <summary>
      /// ID of tool.
      /// </summary>
      public Identifier ID { get; private set; }
      /// <summary>
      /// Initiate a new message.
      /// </summary>
      public PredecessorDataRequiredEventArgs(Identifier id)
      {
        ID = id;
      }
    }
    /// <summary>
    /// Report file export to gui.
    /// </summary>
    public class ExportEventArgs : EventArgs
    {
      /// <summary>
      /// File to export to.
      /// </summary>
      public string FileName { get; private set; }
      /// <summary>
      /// Initiate a new message.
      /// </summary>
      /// <param name="fileName">File to export to.</param>
      public ExportEventArgs(string fileName)
      {
        FileName = fileName;
      }
    }
    /// <summary>
    /// Current processing or browsing state.
    /// </summary>
    public enState State { get; private set; }
    /// <summary>
    /// Current processing mode.
    /// </summary>
    public enProcessingMode ProcessingMode
    {
      get
      {
        return processingMode;
      }
      // Every assignment calls OnModeChanged, even if the mode does not change.
      set
      {
        processingMode = value;
        OnModeChanged(processingMode);
      }
    }
    /// <summary>
    /// Tool ID.
    /// </summary>
    public Identifier ID { get; private set; }
    /// <summary>
    /// Processing mode of tool.
    /// </summary>
    private enProcessingMode processingMode = enProcessingMode.Browse;

    protected abstract void Process(CancellationToken cancellationToken, IProgress<int> progressHandler);
    protected abstract void OnSetState();
    protected abstract void OnModeChanged(enProcessingMode newMode);

    public abstract void HandleOpenFile();
    
    public CMosToolBase(Identifier id)
    {
      ID = id;
    }
    public async Task ProcessAsync(CancellationToken cancellationToken, IProgress<int> progressHandler)
    {
      // Process runs on the thread pool; if the token is already cancelled the task is cancelled
      // without Process running.
      await Task.Run(() => Process(cancellationToken,progressHandler), cancellationToken);
    }
    public void Enable(bool enable)
    {
      if (enable)
      {
        // Enable calls OnSetState but raises no EvtState, unlike SetState.
        State = enState.Idle;
      }
      else
      {
        State = enState.Disabled;
      }
      OnSetState();
    }
    protected void SetState(enState state)
    {
      State = state;
      OnSetState();
      // State is set and OnSetState runs before subscribers are told.
      EvtState?.Invoke(new StateEventArgs(ID, state));
    }
    protected void NotifyProgress(int progress)
    {
      // Handlers run on the calling thread, which may be the Process worker thread.
      EvtProgress?.Invoke(new ProgressEventArgs(ID, progress));
    }
    protected void NotifyPredecessorDataRequired()
    {
      EvtPredecessorDataRequired?.Invoke(new PredecessorDataRequiredEventArgs(ID));
    }
    protected void NotifyExport(string fileName)
    {
      // The export event carries only the file name, not the tool ID.
      EvtExport?.Invoke(new ExportEventArgs(fileName));
    }

  }
}
