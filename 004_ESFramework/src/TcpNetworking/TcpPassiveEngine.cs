/*
 * A TCP client that connects to one host and port, receives framed messages into a
 * MessageAssembler buffer, and hands each complete message to a ReceivedMessageDispatcher, sending
 * back any message it returns. Connect and each Reconnect attempt start an asynchronous connect,
 * then block on connectDone until OnConnectCompleted records the result and, on success, starts
 * the receive loop. A failed send or receive is taken down once through TakeDownOnce, which raises
 * ConnectionInterrupted and, with AutoReconnect on, retries. SendRequest pairs a send with a
 * ResponseWaiter that blocks until the matching response arrives.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESFramework.SL.Application.Basic;
using ESFramework.SL.Core;
using ContractSerialization;
using MessageBuffering;
using MessageDispatch;
using Messaging;
using RequestTracking;

namespace TcpNetworking
{
    class TcpPassiveEngine : ITcpPassiveEngine, IDisposable
    {
        private Socket socket;
        private MessageAssembler messageAssembler;
        private ResponseWaiter responseWaiter;
        private ReceivedMessageDispatcher messagePipeline;
        private ContractSerializer contractSerializer = new ContractSerializer();
        /// <summary>
        /// Signalled by OnConnectCompleted with each connect result and waited on by Connect and
        /// Reconnect. It is reset after each wait, so the next attempt blocks until its own result
        /// arrives.
        /// </summary>
        private ManualResetEvent connectDone = new ManualResetEvent(initialState: false);
        private bool connected = false;
        /// <summary>
        /// Guards disposed and the change of connected in TakeDownOnce, so a reconnect attempt and
        /// Dispose, or two failure handlers, do not interleave.
        /// </summary>
        private object teardownLocker = new object();
        private bool autoReconnect = false;
        private bool disposed = false;
        private int maxRetryCount = int.MaxValue;
        private DnsEndPoint endPoint;

        public event CbGeneric ConnectionInterrupted;

        public event CbGeneric ConnectionRebuildStart;

        public event CbGeneric ConnectionRebuildFailure;

        public event CbGeneric ConnectionRebuildSucceed;

        public event CbGeneric<Exception> ExceptionOccurred;

        public bool Connected
        {
            get
            {
                return connected;
            }
        }
        public bool AutoReconnect
        {
            get
            {
                return autoReconnect;
            }
            set
            {
                autoReconnect = value;
            }
        }
        public int MaxRetryCount4AutoReconnect
        {
            get
            {
                return maxRetryCount;
            }
            set
            {
                maxRetryCount = value;
            }
        }
        public DnsEndPoint GetEndPoint()
        {
            return endPoint;
        }
        /// <summary>
        /// Blocks the calling thread until the first connect attempt finishes, and throws
        /// SocketException with the socket error if it failed. Connect must run before any send or
        /// Reconnect, since it creates the socket, the assembler and the endpoint those use.
        /// </summary>
        public void Connect(string host, int port, int bufferSize, ReceivedMessageDispatcher pipeline, ResponseWaiter waiter)
        {
            messageAssembler = new MessageAssembler(bufferSize, contractSerializer);
            messagePipeline = pipeline;
            messagePipeline.Error += OnPipelineException;
            responseWaiter = waiter;
            endPoint = new DnsEndPoint(host, port);
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            SocketAsyncEventArgs socketAsyncEventArgs = new SocketAsyncEventArgs();
            socketAsyncEventArgs.RemoteEndPoint = endPoint;
            socketAsyncEventArgs.Completed += OnConnectCompleted;
            // A connect that completes at once raises no Completed event, so its handler is called
            // here.
            if (!socket.ConnectAsync(socketAsyncEventArgs))
            {
                OnConnectCompleted(socket, socketAsyncEventArgs);
            }
            connectDone.WaitOne();
            connectDone.Reset();
            if (socketAsyncEventArgs.SocketError != SocketError.Success)
            {
                throw new SocketException((int)socketAsyncEventArgs.SocketError);
            }
        }
        private void OnPipelineException(Exception exception)
        {
            if (ExceptionOccurred != null)
            {
                ExceptionOccurred.Invoke(exception);
            }
        }
        /// <summary>
        /// Returns at once if already connected, and does nothing, raising no event, when
        /// retryCount is zero or less. For example, retryCount 3 with retryInterval 10 makes at
        /// most three attempts, sleeping 10 ms after the first and second failures, then raises
        /// ConnectionRebuildFailure; a success raises ConnectionRebuildSucceed and stops. If the
        /// engine is disposed before an attempt, the loop returns with neither event raised.
        /// </summary>
        public void Reconnect(int retryCount, int retryInterval)
        {
            if (connected)
            {
                return;
            }
            if (retryCount > 0)
            {
                if (ConnectionRebuildStart != null)
                {
                    ConnectionRebuildStart.Invoke();
                }
                int attempts = 0;
                do
                {
                    // Each attempt starts under the lock that Dispose marks the engine disposed
                    // under, so once the engine is disposed no further attempt is made.
                    lock (teardownLocker)
                    {
                        if (disposed)
                        {
                            return;
                        }
                        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        SocketAsyncEventArgs socketAsyncEventArgs = new SocketAsyncEventArgs();
                        socketAsyncEventArgs.RemoteEndPoint = endPoint;
                        socketAsyncEventArgs.Completed += OnConnectCompleted;
                        if (!socket.ConnectAsync(socketAsyncEventArgs))
                        {
                            OnConnectCompleted(socket, socketAsyncEventArgs);
                        }
                    }
                    // The wait happens outside the lock, so Dispose can take the lock and set
                    // connectDone in the meantime.
                    connectDone.WaitOne();
                    connectDone.Reset();
                    if (connected)
                    {
                        if (ConnectionRebuildSucceed != null)
                        {
                            ConnectionRebuildSucceed.Invoke();
                        }
                        break;
                    }
                    attempts++;
                    if (attempts < retryCount)
                    {
                        Thread.Sleep(retryInterval);
                    }
                }
                while (attempts < retryCount);
                if (!connected && ConnectionRebuildFailure != null)
                {
                    ConnectionRebuildFailure.Invoke();
                }
            }
        }
        private void OnConnectCompleted(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                // Set before connectDone is signalled, so Connect and Reconnect read the result of
                // this attempt when their wait ends.
                connected = args.SocketError == SocketError.Success;
                connectDone.Set();
                if (connected)
                {
                    SocketAsyncEventArgs socketAsyncEventArgs = new SocketAsyncEventArgs();
                    socketAsyncEventArgs.RemoteEndPoint = endPoint;
                    // Receives land directly in the assembler's buffer, starting at offset zero on
                    // a fresh connection; the part of a message left from a dropped connection is
                    // dropped with it.
                    messageAssembler.SetBufferedCount(0);
                    socketAsyncEventArgs.SetBuffer(messageAssembler.GetBuffer(), 0, messageAssembler.GetBuffer().Length);
                    socketAsyncEventArgs.Completed += OnReceiveCompleted;
                    if (!socket.ReceiveAsync(socketAsyncEventArgs))
                    {
                        OnReceiveCompleted(socket, socketAsyncEventArgs);
                    }
                }
                else
                {
                    socket.Close();
                    socket.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
        private void OnReceiveCompleted(object sender, SocketAsyncEventArgs args)
        {
            // A receive error, or zero bytes transferred, which means the remote side closed the
            // connection, ends the receive loop; no further ReceiveAsync is issued on this socket.
            if (args.SocketError != SocketError.Success || args.BytesTransferred == 0)
            {
                if (!TakeDownOnce(sender))
                {
                    return;
                }
                socket.Close();
                socket.Dispose();
                if (ConnectionInterrupted != null)
                {
                    ConnectionInterrupted.Invoke();
                }
                if (autoReconnect)
                {
                    // Auto-reconnect retries every 10 ms, up to MaxRetryCount4AutoReconnect times,
                    // which is int.MaxValue unless it is changed, until the engine is disposed.
                    Reconnect(maxRetryCount, 10);
                }
                return;
            }
            // The new bytes were written after those already buffered, since each receive targets
            // the free space past the buffered count set at the end of this method.
            messageAssembler.SetBufferedCount(messageAssembler.GetBufferedCount() + args.BytesTransferred);
            // One receive may hold several complete messages, so the loop reads until
            // TryReadMessage returns null.
            NetworkMessage message = messageAssembler.TryReadMessage();
            while (message != null)
            {
                // A non-null result from the dispatcher is sent back on the same socket, with no
                // completion handler attached.
                NetworkMessage response = messagePipeline.Dispatch(message);
                if (response != null)
                {
                    SocketAsyncEventArgs socketAsyncEventArgs = new SocketAsyncEventArgs();
                    socketAsyncEventArgs.RemoteEndPoint = endPoint;
                    byte[] data = response.ToBytes();
                    socketAsyncEventArgs.SetBuffer(data, 0, data.Length);
                    socket.SendAsync(socketAsyncEventArgs);
                }
                message = messageAssembler.TryReadMessage();
            }
            // The next receive fills the buffer from the buffered count to its end; for a
            // 1024-byte buffer holding 100 bytes, it reads up to 924 bytes at offset 100.
            args.SetBuffer(messageAssembler.GetBuffer(), messageAssembler.GetBufferedCount(), messageAssembler.GetBuffer().Length - messageAssembler.GetBufferedCount());
            // A receive that completes at once raises no Completed event, so its handler is called
            // here.
            if (!socket.ReceiveAsync(args))
            {
                OnReceiveCompleted(socket, args);
            }
        }
        /// <summary>
        /// Errors thrown while starting the send go to ExceptionOccurred rather than to the caller;
        /// a send that fails later is handled by OnSendCompleted.
        /// </summary>
        public void SendMessage(NetworkMessage message)
        {
            try
            {
                SocketAsyncEventArgs socketAsyncEventArgs = new SocketAsyncEventArgs();
                socketAsyncEventArgs.Completed += OnSendCompleted;
                byte[] data = message.ToBytes();
                socketAsyncEventArgs.SetBuffer(data, 0, data.Length);
                socket.SendAsync(socketAsyncEventArgs);
            }
            catch (Exception ex)
            {
                if (ExceptionOccurred != null)
                {
                    ExceptionOccurred.Invoke(ex);
                }
            }
        }
        public NetworkMessage SendRequest(NetworkMessage message, int responseMessageType)
        {
            SendMessage(message);
            // The wait is keyed by the expected response type and the request's MessageID, so the
            // reply must carry the same MessageID. WaitResponse throws if the reply does not
            // arrive in time.
            return responseWaiter.WaitResponse(responseMessageType, message.GetHeader().MessageID);
        }
        /// <summary>
        /// Sends the bytes as given, with the same error handling as SendMessage.
        /// </summary>
        public void SendBytes(byte[] data)
        {
            try
            {
                SocketAsyncEventArgs socketAsyncEventArgs = new SocketAsyncEventArgs();
                socketAsyncEventArgs.Completed += OnSendCompleted;
                socketAsyncEventArgs.SetBuffer(data, 0, data.Length);
                socket.SendAsync(socketAsyncEventArgs);
            }
            catch (Exception ex)
            {
                if (ExceptionOccurred != null)
                {
                    ExceptionOccurred.Invoke(ex);
                }
            }
        }
        /// <summary>
        /// A failed send and a failed receive of the same socket can be seen at once on two
        /// threads; only the first failure seen on the current socket marks it lost and goes on to
        /// tear it down and reconnect.
        /// </summary>
        private bool TakeDownOnce(object failedSocket)
        {
            lock (teardownLocker)
            {
                // A failure reported for a socket that Reconnect has already replaced, or one
                // reported after the connection is already marked lost, is ignored.
                if (failedSocket != socket || !connected)
                {
                    return false;
                }
                connected = false;
                return true;
            }
        }
        private void OnSendCompleted(object sender, SocketAsyncEventArgs args)
        {
            if (args.SocketError != SocketError.Success)
            {
                if (!TakeDownOnce(sender))
                {
                    return;
                }
                socket.Close();
                socket.Dispose();
                if (ConnectionInterrupted != null)
                {
                    ConnectionInterrupted.Invoke();
                }
                if (autoReconnect)
                {
                    // Retries with the same 10 ms interval and MaxRetryCount4AutoReconnect limit
                    // as a failed receive. The thread that reported the failure stays blocked
                    // until the loop ends.
                    Reconnect(maxRetryCount, 10);
                }
            }
        }
        /// <summary>
        /// Marks the engine disposed and turns auto-reconnect off, so failure handlers after this
        /// make no reconnect; the socket is closed only if it still reports connected.
        /// </summary>
        public void Dispose()
        {
            lock (teardownLocker)
            {
                disposed = true;
            }
            // The event is set rather than closed, so a reconnect loop that waits on its attempt
            // goes on and stops at its next attempt instead of waiting on a closed handle.
            connectDone.Set();
            autoReconnect = false;
            if (socket.Connected)
            {
                socket.Close();
                socket.Dispose();
            }
        }
    }
}
