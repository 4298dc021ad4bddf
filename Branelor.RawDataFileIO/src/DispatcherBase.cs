using Branelor.DataStream;
using System;
using System.Collections.Generic;

namespace Branelor.RawDataFileIO {
   /// <summary>
   /// Base class for file dispatchers within the Raw Data File IO.
   /// </summary>
   public abstract class DispatcherBase {
      // Events

      /// <summary>
      /// Special event for dispatching 32 bit data from the file.
      /// </summary>
      public event Action<Guid, RawDataPacket<int>> EvtRawDataInt32;

      /// <summary>
      /// Special event for dispatching 16 bit data from the file.
      /// </summary>
      public event Action<Guid, RawDataPacket<short>> EvtRawDataInt16;

      /// <summary>
      /// Special event for dispatching timestamp data from the file.
      /// </summary>
      public event Action<Guid, long, long, Dictionary<int, DataTimeStamp>> EvtTimestamp;

      /// <summary>
      /// Special event for dispatching segment data from the file.
      /// </summary>
      public event Action<Guid, long, long, Dictionary<int, List<DataSegment<int>>>> EvtSegments;

      /// <summary>
      /// Special event for dispatching when the current stream is stopped.
      /// </summary>
      public event Action<Guid> EvtStreamFinished;

      /// <summary>
      /// Event for dispatching the dispatchers states.
      /// </summary>
      public event StateEventHandler EvtState;

      // Properties

      /// <summary>
      /// Get/set if a file is currently open.
      /// </summary>
      public bool IsFileOpen { get; protected set; }

      /// <summary>
      /// Get the file header if a file is open.
      /// </summary>
      public FileHeader FileHeader { get; protected set; }

      /// <summary>
      /// Get the recording headers if a file is open.
      /// </summary>
      public Dictionary<int, RecordingHeader> RecordingHeader { get; protected set; }

      /// <summary>
      /// Get the number of recordings within the file.
      /// </summary>
      public int Recordings { get; protected set; }

      /// <summary>
      /// Get the currently active recording (initially -1).
      /// </summary>
      public int Recording { get; protected set; }

      /// <summary>
      /// Base constructor.
      /// </summary>
      protected DispatcherBase() {
         // A fresh dispatcher reports no open file, so GetRecordingIDs returns an empty list
         // instead of reading RecordingHeader, which stays null until a derived class assigns it.
         IsFileOpen = false;
         // Recording starts at -1 so that no real recording index is reported as active before a
         // Start call; derived classes are expected to set it once dispatching begins.
         Recording = -1;
      }

      /// <summary>
      /// Gets the recording indices within the opened file.
      /// </summary>
      /// <returns></returns>
      public List<int> GetRecordingIDs() {
         // The list is created up front so callers always get a non-null result, even when no file
         // is open.
         var ids = new List<int>();
         // RecordingHeader is only read while IsFileOpen is true, because it may still be null
         // before FileOpen or after FileClose.
         if (IsFileOpen) {
            // The keys are copied into a new list, so callers can change the result without
            // touching the header dictionary. The IDs are the dictionary keys, in the dictionary's
            // enumeration order, not necessarily 0..Recordings-1.
            ids = new List<int>(RecordingHeader.Keys);
         }
         return ids;
      }

      /// <summary>
      /// Retrieves information about the given file.
      /// </summary>
      /// <param name="fileName">Name and path of the file.</param>
      /// <returns>File information</returns>
      public abstract InfoFile GetFileInfo(string fileName);

      /// <summary>
      /// Opens a .msrd file.
      /// </summary>
      /// <param name="fileName">Name of the file.</param>
      public abstract void FileOpen(string fileName);

      /// <summary>
      /// Closes the opened .msrd file.
      /// </summary>
      public abstract void FileClose();

      /// <summary>
      /// Starts the dispatching of a specific recording of the opened file. If the stream is set to Guid.Empty, every stream will be loaded.
      /// </summary>
      /// <param name="recording">Recording index</param>
      /// <param name="stream">Stream guid or Guid.Empty</param>
      public abstract void Start(int recording, Guid stream);

      /// <summary>
      /// Starts the dispatching of a specific recording with the given data stream and with the given set of channels and 
      /// time limits of the opened file.
      /// </summary>
      /// <param name="recording">Recording index</param>
      /// <param name="stream">Stream guid or Guid.Empty</param>
      /// <param name="rois">Regions of interest</param>
      public abstract void Start(int recording, Guid stream, List<RegionOfInterest> rois);

      /// <summary>
      /// Starts the dispatching of a specific recording with the given data streams of the opened file.
      /// </summary>
      /// <param name="recording">Recording index</param>
      /// <param name="streams">Stream guids or Guid.Empty</param>
      public abstract void Start(int recording, List<Guid> streams);

      /// <summary>
      /// Plays a specific recording with the given data stream and with the given set of channels and 
      /// time limits of the opened file.
      /// </summary>
      /// <param name="recording">Recording index</param>
      /// <param name="streams">Stream guids</param>
      /// <param name="rois">Regions of interest</param>
      public abstract void Start(int recording, List<Guid> streams, List<RegionOfInterest> rois);

      /// <summary>
      /// Sets the dispatcher in the playing state and dispaches the currently stored data to the connected modules.
      /// </summary>
      /// <param name="recording">Recording index</param>
      /// <param name="streams">Stream guids or Guid.Empty</param>
      public abstract void Replay(int recording, List<Guid> streams);
      
      /// <summary>
      /// Sets the dispatcher in the playing state and dispaches the currently stored data to the connected modules.
      /// </summary>
      /// <param name="recording">Recording index</param>
      /// <param name="streams">Stream guids</param>
      /// <param name="rois">Regions of interest</param>
      public abstract void Replay(int recording, List<Guid> streams, List<RegionOfInterest> rois);

      /// <summary>
      /// Stops the currently dispatched recording.
      /// </summary>
      public abstract void Stop();

      /// <summary>
      /// Loads the requested events for the requested stream and event id.
      /// </summary>
      /// <typeparam name="T">Type of the data</typeparam>
      /// <param name="recording">Recording index</param>
      /// <param name="stream">Stream guid</param>
      /// <param name="id">Event id</param>
      /// <returns></returns>
      public abstract List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int id) where T: struct;
      
      /// <summary>
      /// Returns all device, event and analog stream data of the given channel id of the file given. If the channel id is -1, data for all
      /// channels within the stream is returned. 
      /// The returned dictionary contains the starting indices of the requested data, mapped with the 
      /// corresponding data, organized in the channel id/ data format.
      /// </summary>
      /// <typeparam name="T">Type of the data</typeparam>
      /// <param name="recording">Recording index</param>
      /// <param name="stream">Stream guid</param>
      /// <param name="id">Channel id</param>
      /// <returns></returns>
      public abstract Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id) where T: struct;

      /// <summary>
      /// Returns all device, event and analog stream data of the given channel id between the given start and stop indices. 
      /// If the channel id is -1, data for all channels within the stream are returned. 
      /// The returned dictionary contains the starting indices of the requested data, mapped with the corresponding data 
      /// organized in the channel id/ data format.
      /// </summary>
      /// <typeparam name="T">Type of the data created</typeparam>
      /// <param name="recording">Recording index</param>
      /// <param name="stream">Stream guid</param>
      /// <param name="id">Channel id</param>
      /// <param name="from">First sample</param>
      /// <param name="to">Last sample</param>
      /// <returns></returns>
      public abstract Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id, long from, long to) where T: struct;

      /// <summary>
      /// Dispatches raw data of an analog stream.
      /// </summary>
      /// <param name="stream">Stream guid</param>
      /// <param name="packet">Raw data</param>
      protected void DispatchEvtDataInt32(Guid stream, RawDataPacket<int> packet) {
         // Invoke callback
         EvtRawDataInt32?.Invoke(stream, packet);
      }

      /// <summary>
      /// Dispatches raw data of an analog stream.
      /// </summary>
      /// <param name="stream">Stream guid</param>
      /// <param name="packet">Raw data</param>
      protected void DispatchEvtDataInt16(Guid stream, RawDataPacket<short> packet) {
         // Invoke callback
         EvtRawDataInt16?.Invoke(stream, packet);
      }

      /// <summary>
      /// Dispatches timestamp data of a stream.
      /// </summary>
      /// <param name="stream">Stream guid</param>
      /// <param name="from">Start index</param>
      /// <param name="to">Last index</param>
      /// <param name="timeStamps">Timestamps for each channel</param>
      protected void DispatchEvtTimestamps(Guid stream, long from, long to, Dictionary<int, DataTimeStamp> timeStamps) {
         // Invoke event
         EvtTimestamp?.Invoke(stream, from, to, timeStamps);
      }

      /// <summary>
      /// Dispatches the data segments of a stream.
      /// </summary>
      /// <param name="stream">Stream guid</param>
      /// <param name="from">Start index</param>
      /// <param name="to">Last index</param>
      /// <param name="segments">Data segments of all channels</param>
      protected void DispatchEvtSegments(Guid stream, long from, long to, Dictionary<int, List<DataSegment<int>>> segments) {
         // Invoke event
         EvtSegments?.Invoke(stream, from, to, segments);
      }

      /// <summary>
      /// Dispatches the evt that the stream is finished dispatching.
      /// </summary>
      protected void DispatchEvtStreamFinished(Guid stream) {
         // Invoke callback
         EvtStreamFinished?.Invoke(stream);
      }

      /// <summary>
      /// Dispatches the currently working state.
      /// </summary>
      /// <param name="recording">Current recording</param>
      /// <param name="state">enState value</param>
      protected void DispatchEvtState(int recording, enState state) {
         // Invoke evt
         EvtState?.Invoke(this, new StateEventArgs(recording, state));
      }

      // Classes

      /// <summary>
      /// Class for describing the regions of interest for the given data.
      /// </summary>
      public class RegionOfInterest {
         /// <summary>
         /// Constructor.
         /// </summary>
         public RegionOfInterest() {
            // Initialize
            From = 0;
            // From and To both start at zero, giving an empty region at index 0 until the caller
            // sets them. Channels is left null here, so consumers must handle a region without a
            // channel list.
            To = 0;
         }

         /// <summary>
         /// Gets/sets the starting index of the region.
         /// </summary>
         public long From { get; set; }

         /// <summary>
         /// Gets/sets the end index of the region.
         /// </summary>
         public long To { get; set; }

         /// <summary>
         /// Gets/sets the channel ids of interest.
         /// </summary>
         public List<int> Channels { get; set; }
      }

      /// <summary>
      /// Enumeration for describing dispatching states.
      /// </summary>
      public enum enState {
         /// <summary>
         /// Start dispatching
         /// </summary>
         Start,

         /// <summary>
         /// Loading the next recording
         /// </summary>
         NextRecording,

         /// <summary>
         /// Load the next ROI
         /// </summary>
         NextROI,

         /// <summary>
         /// End the current ROI
         /// </summary>
         FinishROI,

         /// <summary>
         /// End the current recording
         /// </summary>
         FinishRecording,

         /// <summary>
         /// Finished dispatching all streams
         /// </summary>
         Finished
      };

      /// <summary>
      /// Class for sending the current state.
      /// </summary>
      public class StateEventArgs : EventArgs {
         /// <summary>
         /// Constructor.
         /// </summary>
         /// <param name="recording">Recording index</param>
         /// <param name="state">State</param>
         public StateEventArgs(int recording, enState state) {
            // The recording index is copied as given, so -1 or any other value from
            // DispatchEvtState reaches the handler unchanged.
            Recording = recording;
            // The state is fixed at construction; with the private setters, a handler cannot
            // change what other handlers on the same event receive.
            State = state;
         }

         /// <summary>
         /// Gets/sets the recording index.
         /// </summary>
         public int Recording {
            // The value is read-only to handlers and is set only through the constructor.
            get;
            private set;
         }

         /// <summary>
         /// Gets/sets the state.
         /// </summary>
         public enState State {
            // The state is read-only to handlers; each transition raises a new StateEventArgs
            // instead of reusing one.
            get;
            private set;
         }
      }

      /// <summary>
      /// Event handler for the state event.
      /// </summary>
      /// <param name="sender">sender</param>
      /// <param name="e">Parameters</param>
      public delegate void StateEventHandler(object sender, StateEventArgs e);
   }
}
