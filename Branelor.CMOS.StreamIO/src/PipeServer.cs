/*
 * Server side of the named pipe link, along with the pipe name and signature strings both sides
 * use. Start creates a single-instance pipe and starts waiting for a client in the background.
 * Once a client connects, the server reads the client's signature, answers with its own and
 * becomes Connected. Write sends spikes or an event through ByteStream and reports the byte count
 * through EvtTransfer. When a write fails with an IOException, the server closes and calls Start
 * again so that a new client can connect; State and EvtState follow each step.
 */
using Branelor.DataTypes;

using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Threading;

namespace Branelor.CMOS.StreamIO
{
    /// <summary>
    /// PipeClient and PipeServer both read the pipe name and signatures from here, so builds that
    /// share this class agree on them.
    /// </summary>
    public static class Security
    {
        public static string PipeName { get { return "BranelorCMOSNamedPipe"; } }
        public static string ServerSignature { get { return "BranelorCMOSServer"; } }
        public static string ClientSignature { get { return "BranelorCMOSClient"; } }
    }

    public class PipeServer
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

        public class TransferEventArgs : EventArgs
        {
            public int ByteCount { get; private set; }

            public TransferEventArgs(int byteCount)
            {
                this.ByteCount = byteCount;
            }
        }

        public enum enState
        {
            WaitForConnection,
            Connected,
            PrepareClose,
            Closed
        }

        public enum enEvent
        {
            WaitForConnectionCanceled,
            TranferCanceled,
            BrockenPipe,
            TransferIncomplete,
            UnhandledException
        }

        public event Action<StateEventArgs> EvtState;
        public event Action<EventEventArgs> EvtEvent;
        public event Action<TransferEventArgs> EvtTransfer;
        public enState State { get; private set; }

        private NamedPipeServerStream server;
        private ByteStream ioStream;

        /// <summary>
        /// A new source is created on each Start, so a token cancelled by an earlier Close does not
        /// stop the new wait.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public PipeServer()
        {
            State = enState.Closed;
        }

        public void Start()
        {
            try
            {
                cancellationTokenSource = new CancellationTokenSource();

                // All users have control access to the pipe (where the platform supports pipe security)
                PipeSecurity pipeSecurity = Environment.OSVersion.Platform == PlatformID.Win32NT ? new PipeSecurity() : null;
                // Access rules are set only on Windows; on other platforms null is passed for the
                // pipe security.
                pipeSecurity?.AddAccessRule(new PipeAccessRule("Everyone", PipeAccessRights.FullControl, AccessControlType.Allow));

                // Create server
                server = new NamedPipeServerStream(
                    Security.PipeName,
                    PipeDirection.InOut,
                    1,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous,
                    int.MaxValue,
                    int.MaxValue,
                    pipeSecurity);

                ioStream = new ByteStream(server);
                // With this limit, spike packets stay below 65536 bytes and a client handshake
                // larger than 65536 bytes is rejected.
                ioStream.MaxPacketSize = 65536;

                // Not awaited: Start returns at once while the wait continues, and its outcome
                // arrives only through EvtState.
                WaitForConnectionAsync(cancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                SendEvent(enEvent.UnhandledException, ex.Message);
            }

        }

        public void Close()
        {
            // While waiting, cancelling is enough. WaitForConnectionAsync catches the
            // cancellation, sets Closed and calls Close again, which then takes the second branch
            // and disposes the pipe.
            if (State == enState.WaitForConnection)
            {
                cancellationTokenSource.Cancel();
            }
            else if (server != null)
            {
                // Client has to be connected, close it
                SetState(enState.PrepareClose, "Server pepare close");
                server.Close();
                // With server set to null and State set to Closed, a repeated Close does nothing.
                server = null;
                SetState(enState.Closed, "Server closed");
            }
        }

        public void Write(Dictionary<int, List<Spike>> spikes)
        {
            try
            {
                // The packets are written synchronously on the caller's thread, and the count
                // includes every header.
                int byteCount = ioStream.WriteSpikes(spikes);
                if (EvtTransfer != null)
                {
                    EvtTransfer(new TransferEventArgs(byteCount));
                }
            }
            catch (System.IO.IOException ex)
            {
                SendEvent(enEvent.BrockenPipe, ex.Message);
                Close();
                // After a broken pipe, the server restarts and waits for a new client; other
                // errors close it until Start is called again.
                Start();
            }
            catch (Exception ex)
            {
                SendEvent(enEvent.UnhandledException, ex.Message);
                Close();
            }
        }

        public void Write(Event evt)
        {
            try
            {
                int byteCount = ioStream.WriteEvent(evt);
                if (EvtTransfer != null)
                {
                    EvtTransfer(new TransferEventArgs(byteCount));
                }
            }
            catch (System.IO.IOException ex)
            {
                SendEvent(enEvent.BrockenPipe, ex.Message);
                Close();
                Start();
            }
            catch (Exception ex)
            {
                SendEvent(enEvent.UnhandledException, ex.Message);
                Close();
            }
        }

        private async void WaitForConnectionAsync(CancellationToken cancellationToken)
        {
            SetState(enState.WaitForConnection, "Waiting for connection ...");

            try
            {
                await server.WaitForConnectionAsync(cancellationToken);

                if (server.IsConnected)
                {
                    // The handshake runs synchronously: the server reads the client's signature
                    // first and writes its own only if it matches.
                    if (Handshake())
                    {
                        SetState(enState.Connected, "Server/Client handshake successful. Connected.");
                    }
                    else
                    {
                        // A wrong signature closes the pipe without restarting, so no new client
                        // can connect until Start is called again.
                        server.Close();
                        server = null;
                        SetState(enState.Closed, "Server/Client handshake failed");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // The cancellation comes from Close. Setting Closed first makes the following
                // Close take its pipe-disposing branch.
                SetState(enState.Closed, "Wait for connection canceled.");
                Close();
            }
            catch (Exception ex)
            {
                // Any other failure, including a handshake that ByteStream rejects as too large,
                // ends in the same close path.
                SetState(enState.Closed, "Client connection failed. Message: " + ex.Message);
                Close();
            }

        }

        private bool Handshake()
        {
            bool success = false;

            // A client that sends the wrong signature gets no reply.
            if (ioStream.ReadHandshake() == Security.ClientSignature)
            {
                ioStream.WriteHandshake(Security.ServerSignature);
                success = true;
            }

            return success;
        }

        private void SetState(enState state, string message = "")
        {
            this.State = state;

            if (EvtState != null)
            {
                EvtState(new StateEventArgs(state, message));
            }
        }

        private void SendEvent(PipeServer.enEvent evt, string message = "")
        {
            if (EvtEvent != null)
            {
                EvtEvent(new EventEventArgs(evt, message));
            }
        }
    }


}
