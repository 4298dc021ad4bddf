/*
 * Client side of the named pipe link. Start creates the pipe object, ConnectAsync connects to the
 * pipe on the given machine and exchanges signatures, and ListenAsync then reads packets until it
 * is cancelled or fails. Incoming spike and event packets are decoded by ByteStream and passed to
 * EvtDataSpikes and EvtDataEvent. Failures are reported through EvtEvent and connection changes
 * through EvtState. Calls must come in that order, and if creating the pipe throws, the fields
 * stay null.
 */
using Branelor.DataTypes;

using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Branelor.CMOS.StreamIO
{

    public class PipeClient
    {
        public class StateEventArgs : EventArgs
        {
            public enState State { get; private set; }
            public string Message { get; private set; }
            public StateEventArgs(enState state, string message = "")
            {
                this.State = state;
                this.Message = message;
            }
        }

        public class EventEventArgs : EventArgs
        {
            public enEvent Event { get; private set; }
            public string Message { get; private set; }
            public EventEventArgs(enEvent evt, string message = "")
            {
                this.Event = evt;
                this.Message = message;
            }
        }

        public class DataSpikesEventArgs : EventArgs
        {
            public Dictionary<int, List<Spike>> Spikes { get; private set; }

            public DataSpikesEventArgs(Dictionary<int, List<Spike>> spikes)
            {
                Spikes = spikes;
            }
        }

        public class DataEventEventArgs : EventArgs
        {
            public Event Event { get; private set; }

            public DataEventEventArgs(Event evt)
            {
                this.Event = evt;
            }
        }

        public class DataTimeStampEventArgs : EventArgs
        {
            public long TimeStamp { get; private set; }

            public DataTimeStampEventArgs(long timeStamp)
            {
                TimeStamp = timeStamp;
            }
        }


        public enum enState
        {
            Connected,
            Disconnected
        }

        public enum enEvent
        {
            ReceivedData,
            ConnectionTimeOut,
            TaskCanceled,
            BrockenPipe,
            TransferFailed,
            UnhandledException
        }

        public event Action<StateEventArgs> EvtState;
        public event Action<EventEventArgs> EvtEvent;
        /// <summary>
        /// Data handlers run synchronously inside the ListenAsync loop, so a slow handler delays
        /// reading of the next packet.
        /// </summary>
        public event Action<DataSpikesEventArgs> EvtDataSpikes;
        public event Action<DataEventEventArgs> EvtDataEvent;
        public event Action<DataTimeStampEventArgs> EvtDataTimeStamp;

        public enState State { get; private set; }
        private NamedPipeClientStream namedPipeClient;
        private ByteStream ioStream;

        public PipeClient()
        {
            State = enState.Disconnected;
        }

        /// <summary>
        /// Only creates the pipe stream and its ByteStream; nothing connects until ConnectAsync.
        /// MaxPacketSize stays 0, so handshake size is not limited on this side.
        /// </summary>
        public void Start(string machineName)
        {
            try
            {
                namedPipeClient = new NamedPipeClientStream(machineName, Security.PipeName,
                     PipeDirection.InOut, PipeOptions.Asynchronous);
                ioStream = new ByteStream(namedPipeClient);
            }
            catch (Exception ex)
            {
                this.SendEvent(enEvent.UnhandledException, ex.Message);
            }

        }

        public async Task<bool> ConnectAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Blocks the calling thread for up to 1000 ms; if no server answers in that time,
                // the TimeoutException is reported as ConnectionTimeOut.
                namedPipeClient.Connect(1000);

                // The client writes its signature first and then waits for the server's, which
                // mirrors the server's read-then-write order. If both sides read first, both would
                // wait.
                if (namedPipeClient.IsConnected)
                {
                    // Wait async for write access
                    await ioStream.WriteHandshakeAsync(Security.ClientSignature, cancellationToken);

                    // Wait async till a signature message has been received
                    var signature = await ioStream.ReadHandshakeAsync(cancellationToken);

                    // Check receive message
                    if (signature == Security.ServerSignature)
                    {
                        // Only a matching server signature sets Connected. On a mismatch, State is
                        // left unchanged, so a first connection attempt returns false.
                        SetState(enState.Connected, "Server/Client handshake successful. Connected to " + signature);
                    }
                }
            }
            catch (TimeoutException ex)
            {
                this.SendEvent(enEvent.ConnectionTimeOut, ex.Message);
            }
            catch (TaskCanceledException ex)
            {
                this.SendEvent(enEvent.TaskCanceled, ex.Message);
            }
            catch (System.IO.IOException ex)
            {
                this.SendEvent(enEvent.BrockenPipe, ex.Message);
            }
            catch (Exception ex)
            {
                // Other exceptions raise no event, and the result then depends only on State.
                var msg = ex.Message;
            }

            return State == enState.Connected;
        }

        public void Close()
        {
            try
            {
                // If Start was never called or failed, namedPipeClient is null, and the resulting
                // exception is reported as UnhandledException.
                namedPipeClient.Close();
                this.SetState(enState.Disconnected, "Client closed");
            }
            catch (InvalidOperationException ex)
            {
                this.SendEvent(enEvent.UnhandledException, ex.Message);
            }
            catch (Exception ex)
            {
                this.SendEvent(enEvent.UnhandledException, ex.Message);
            }
        }


        /// <summary>
        /// As an async void method, the caller cannot await it or catch its errors, so every
        /// exception is handled here, reported through EvtEvent and followed by Close.
        /// </summary>
        public async void ListenAsync(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var hdr = await this.ioStream.ReadPacketHeaderAsync(cancellationToken);
                    // The block is read even for types that are not handled below, so the next
                    // read starts at the next header.
                    var dataBlock = await this.ioStream.ReadPacketDataBlockAsync(hdr.DataBlockSize, cancellationToken);

                    if (hdr.DataBlockType == PacketHeader.enDataBlockType.SpikeData)
                    {
                        var spikeDict = ioStream.ExtractSpikes(dataBlock, hdr.ItemSize);
                        if (EvtDataSpikes != null)
                        {
                            EvtDataSpikes(new DataSpikesEventArgs(spikeDict));
                        }
                    }
                    else if (hdr.DataBlockType == PacketHeader.enDataBlockType.Event)
                    {
                        var evt = ioStream.ExtractEvent(dataBlock, hdr.ItemSize);
                        if (EvtDataEvent != null)
                        {
                            EvtDataEvent(new DataEventEventArgs(evt));
                        }
                    }
                }
                // Reached when cancellation is seen between packets; the pipe is closed in that
                // case as well.
                Close();
            }
            catch (System.IO.IOException ex)
            {
                SendEvent(enEvent.BrockenPipe, ex.Message);
                Close();
            }
            catch (TaskCanceledException ex)
            {
                SendEvent(enEvent.TaskCanceled, ex.Message);
                Close();
            }
            catch (Exception ex)
            {
                SendEvent(enEvent.UnhandledException, ex.Message);
                Close();
            }
        }

        private void SendEvent(PipeClient.enEvent evt, string message = "")
        {
            if (EvtEvent != null)
            {
                EvtEvent(new EventEventArgs(evt, message));
            }
        }

        private void SetState(enState state, string message = "")
        {
            this.State = state;

            if (EvtState != null)
            {
                EvtState(new StateEventArgs(state, message));
            }
        }

    }
}
