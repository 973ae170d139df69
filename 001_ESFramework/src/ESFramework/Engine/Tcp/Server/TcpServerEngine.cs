/*
 * Runs a TCP server. A listener, created lazily on the first Initialize or Start, hands each
 * accepted stream to OnConnectionEstablished, which registers the connection by client address and
 * starts one background read thread for it. Each read thread reads messages, checks the first one
 * against the optional verifier, raises MessageReceived and passes the message to
 * MessageDispatcher, writing any non-null reply back synchronously. Sends go straight to the
 * connection's stream under a per-connection lock, or through a queue drained by one lazily
 * started background thread. CloseConnection is the single exit for a connection and raises
 * disconnect events only for the connection still registered under its address.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESBasic;
using ESBasic.Loggers;
using ESBasic.Network;
using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Stream;

namespace ESFramework.Engine.Tcp.Server
{
    /// <summary>
    /// TCP服务端引擎：每个连接一个读线程，收到的消息交给MessageDispatcher，非空的回复发回该连接。
    /// </summary>
    public class TcpServerEngine : ITcpServerEngine, IConnectionCounter
    {
        /// <summary>
        /// Null until Initialize runs; Start and ChangeListenerState(true) both call Initialize, so
        /// Start alone is enough.
        /// </summary>
        private TcpListening.ITcpListenerEngine listener;
        /// <summary>
        /// Locked on itself for every access; holds at most one connection per address, the one
        /// accepted most recently.
        /// </summary>
        private Dictionary<IUserAddress, IConnectionInfo> connections = new Dictionary<IUserAddress, IConnectionInfo>();
        /// <summary>
        /// Filled by PostMessageToClient and drained by PostLoop; Dispose completes it, so PostLoop
        /// ends once it is empty.
        /// </summary>
        private BlockingCollection<KeyValuePair<IUserAddress, IMessage>> postQueue = new BlockingCollection<KeyValuePair<IUserAddress, IMessage>>();
        private Thread postThread;
        /// <summary>
        /// Guards lazy creation of postThread and keeps the Disposed check together with Add, so no
        /// item is added after CompleteAdding, which would make Add throw.
        /// </summary>
        private object postLocker = new object();
        private IFirstMessageVerifier firstMessageVerifier;

        public TcpServerEngine()
        {
        }

        #region Properties
        public ESFramework.Core.ProtocolType ProtocolType
        {
            get { return ESFramework.Core.ProtocolType.TCP; }
        }

        /// <summary>
        /// 契约格式类型，默认Stream。
        /// </summary>
        public ContractFormatStyle ContractFormatStyle { get; set; } = ContractFormatStyle.Stream;

        /// <summary>
        /// 契约辅助类（Stream格式时须为IStreamContractHelper）。
        /// </summary>
        public IContractHelper ContractHelper { get; set; }

        public DateTime CreateTime { get; } = DateTime.Now;

        public int ServerID { get; set; }

        public IAgileLogger EsfLogger
        {
            get { return this.esfLogger; }
            // A null logger is replaced by a no-op one, so the code below calls EsfLogger without
            // null checks.
            set { this.esfLogger = value ?? new EmptyAgileLogger(); }
        }
        private IAgileLogger esfLogger = new EmptyAgileLogger();

        public int SocketSendBuffSize { get; set; } = 8192;

        public int SocketReceiveBuffSize { get; set; } = 8192;

        public int MaxMessageSize { get; set; } = 1024 * 1024;

        /// <summary>
        /// 保留的设置：每个连接已有自己的读线程，消息在该线程中依次处理。
        /// </summary>
        public bool HandleMessageAsynchronismly { get; set; }

        public bool Disposed { get; private set; }

        public IMessageDispatcher MessageDispatcher { get; set; }

        /// <summary>
        /// 信息性的地址，监听总在所有网卡上。
        /// </summary>
        public string IPAddress { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// 设置后，第一条消息未通过验证的连接被关闭。
        /// </summary>
        public IFirstMessageVerifier FirstMessageVerifier
        {
            set { this.firstMessageVerifier = value; }
        }

        /// <summary>
        /// 保留的设置，本引擎不使用。
        /// </summary>
        public int ExpiredSpanInSecs { get; set; }

        public int ConnectionCount
        {
            get
            {
                lock (this.connections)
                {
                    return this.connections.Count;
                }
            }
        }

        public int MaxConnectionCount { get; set; } = int.MaxValue;

        /// <summary>
        /// 写消息超时（毫秒），小于等于0表示不超时。
        /// </summary>
        public int WriteTimeoutInMSecs { get; set; }

        public bool IsListening
        {
            get { return this.listener != null && this.listener.IsListening; }
        }
        #endregion

        #region Events
        public event CbGeneric<INetEngine> EngineDisposed;
        public event CbGeneric<IUserAddress, IMessage> MessageReceived;
        public event CbGeneric<IUserAddress, IMessage> MessageSent;
        public event CbGeneric<IUserAddress, MessageInvalidType> InvalidMsgReceived;
        public event CbGeneric<IUserAddress> SomeOneDisconnect;
        public event CbGeneric<IUserAddress> SomeOneConnected;
        public event CbGeneric<int> ConnectionCountChanged;
        public event CbGeneric<bool> ListenerStateChanged;
        #endregion

        #region Life cycle
        public void Initialize()
        {
            if (this.listener != null)
            {
                return;
            }
            // The listener takes the buffer sizes and MaxConnectionCount at this point; changing
            // these properties after the first Initialize has no effect on it.
            TcpListening.TcpListenerEngine tcpListener = new TcpListening.TcpListenerEngine(this.Port);
            tcpListener.MaxConnectionCount = this.MaxConnectionCount;
            tcpListener.SocketSendBuffSize = this.SocketSendBuffSize;
            tcpListener.SocketReceiveBuffSize = this.SocketReceiveBuffSize;
            // The listener reads the live connection count through
            // IConnectionCounter.GetConnectionCount.
            tcpListener.ConnectionCountGetter = this;
            tcpListener.TcpConnectionEstablished += new CbGeneric<NetworkStream, EndPoint>(this.OnConnectionEstablished);
            this.listener = tcpListener;
        }

        public void InitializeAndStart()
        {
            this.Initialize();
            this.Start();
        }

        public void Start()
        {
            this.Initialize();
            this.ChangeListenerState(true);
        }

        /// <summary>
        /// 停止监听并关闭所有连接。
        /// </summary>
        public void Stop()
        {
            if (this.listener != null)
            {
                this.ChangeListenerState(false);
            }
            // GetAddressList returns a copy, which is needed because CloseConnection removes
            // entries from the dictionary during this loop.
            foreach (IUserAddress address in this.GetAddressList())
            {
                this.CloseOneConnection(address);
            }
        }

        public void ChangeListenerState(bool enabled)
        {
            if (enabled)
            {
                this.Initialize();
                this.listener.Start();
            }
            else if (this.listener != null)
            {
                this.listener.Stop();
            }
            // Raised even when disabling an engine whose listener was never created.
            if (this.ListenerStateChanged != null)
            {
                this.ListenerStateChanged(enabled);
            }
        }

        public void Dispose()
        {
            if (this.Disposed)
            {
                return;
            }
            this.Stop();
            // Disposed is set under postLocker, so a concurrent PostMessageToClient either adds
            // before completion or sees Disposed and returns.
            lock (this.postLocker)
            {
                this.Disposed = true;
                this.postQueue.CompleteAdding();
            }
            if (this.EngineDisposed != null)
            {
                this.EngineDisposed(this);
            }
        }

        public void DisposeAsyn()
        {
            // Runs Dispose on a thread-pool thread, so the caller does not wait for connections to
            // close.
            ThreadPool.QueueUserWorkItem(delegate { this.Dispose(); });
        }
        #endregion

        #region Connections
        int IConnectionCounter.GetConnectionCount()
        {
            return this.ConnectionCount;
        }

        public IList<IUserAddress> GetAddressList()
        {
            lock (this.connections)
            {
                return new List<IUserAddress>(this.connections.Keys);
            }
        }

        public void CloseOneConnection(IUserAddress adderss)
        {
            IConnectionInfo connection = this.GetConnection(adderss);
            if (connection != null)
            {
                this.CloseConnection(connection);
            }
        }

        private IConnectionInfo GetConnection(IUserAddress address)
        {
            if (address == null)
            {
                return null;
            }
            IConnectionInfo connection;
            lock (this.connections)
            {
                this.connections.TryGetValue(address, out connection);
            }
            return connection;
        }

        private void OnConnectionEstablished(NetworkStream stream, EndPoint remote)
        {
            // Assumes the listener reports an IPEndPoint; any other endpoint type makes this cast
            // throw.
            IPEndPoint ipe = (IPEndPoint)remote;
            UserAddress address = new UserAddress(ipe, this.ServerID);
            IStreamContractHelper streamHelper = this.ContractHelper as IStreamContractHelper;
            // The header length is 0 when ContractHelper is not a stream helper.
            IConnectionInfo connection = new HeaderSessions.StreamConnectionKey(stream, address, streamHelper == null ? 0 : streamHelper.MessageHeaderLength);
            Readers.IMessageReader reader = Factories.ContractFactory.CreateTcpReader(this.ContractFormatStyle, stream, this.ContractHelper, new AgileIPEndPoint(ipe), this.MaxMessageSize, this.ServerID);
            // Only positive values set a write timeout; 0 or below leaves the stream's default.
            if (this.WriteTimeoutInMSecs > 0)
            {
                stream.WriteTimeout = this.WriteTimeoutInMSecs;
            }

            int count;
            lock (this.connections)
            {
                // Indexer assignment replaces any earlier connection under the same address; that
                // older connection then cannot remove this one, because CloseConnection checks
                // identity.
                this.connections[address] = connection;
                count = this.connections.Count;
            }
            // Handler exceptions are logged and swallowed, so the read thread below still starts
            // for this connection.
            try
            {
                if (this.SomeOneConnected != null)
                {
                    this.SomeOneConnected(address);
                }
                if (this.ConnectionCountChanged != null)
                {
                    this.ConnectionCountChanged(count);
                }
            }
            catch (Exception ee)
            {
                this.EsfLogger.Log(ee, "TcpServerEngine.OnConnectionEstablished", ErrorLevel.Standard);
            }

            // There is one thread per connection, and background threads do not keep the process
            // alive.
            Thread thread = new Thread(() => this.ReadLoop(connection, reader));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// 一个连接的读线程：读到连接关闭、出错或收到非法消息为止。
        /// </summary>
        private void ReadLoop(IConnectionInfo connection, Readers.IMessageReader reader)
        {
            IUserAddress address = connection.UserAddress;
            bool first = true;
            try
            {
                // CloseConnection sets NetStreamDisposed, which ends this loop even when the close
                // comes from another thread.
                while (!connection.NetStreamDisposed)
                {
                    ReceiveResults.ReceiveResult result = reader.ReadMessage();
                    // A null result means no complete message is available yet; sleeping 1 ms
                    // avoids a busy spin.
                    if (result == null)
                    {
                        Thread.Sleep(1); // 文本格式：尚无完整消息
                        continue;
                    }
                    if (!result.IsValid())
                    {
                        if (this.InvalidMsgReceived != null)
                        {
                            this.InvalidMsgReceived(address, result.GetInvalidType());
                        }
                        // An invalid message ends the loop, and the finally block closes the
                        // connection.
                        break;
                    }

                    IMessage msg = result.GetMessage();
                    if (first)
                    {
                        first = false;
                        // Only the first message is verified; a rejected one is neither raised nor
                        // dispatched, and the connection closes.
                        if (this.firstMessageVerifier != null && !this.firstMessageVerifier.VerifyFirstMessage(address, msg))
                        {
                            break;
                        }
                    }
                    if (this.MessageReceived != null)
                    {
                        this.MessageReceived(address, msg);
                    }
                    IMessageDispatcher dispatcher = this.MessageDispatcher;
                    // Dispatch runs on this read thread, so messages from one connection are
                    // handled strictly in order, and a slow dispatcher delays further reads from
                    // that connection.
                    IMessage reply = dispatcher == null ? null : dispatcher.DispatchMessage(msg);
                    if (reply != null)
                    {
                        this.SendMessageToClient(address, reply);
                    }
                }
            }
            catch (Exception ee)
            {
                // These exception types, and an already closed connection, are the normal ways a
                // read ends when the peer or Stop closes the stream, so they are not logged.
                if (!(ee is IOException || ee is ObjectDisposedException || ee is SocketException || connection.NetStreamDisposed))
                {
                    this.EsfLogger.Log(ee, "TcpServerEngine.ReadLoop", ErrorLevel.Standard);
                }
            }
            finally
            {
                this.CloseConnection(connection);
            }
        }

        /// <summary>
        /// 关闭连接；只有第一次关闭会触发SomeOneDisconnect和ConnectionCountChanged。
        /// </summary>
        private void CloseConnection(IConnectionInfo connection)
        {
            // Called from Stop, from a failed send and from every read loop's finally, so one
            // connection is often closed more than once. Example: Stop closes it and raises the
            // events; the read then throws, its finally calls here again, finds no matching entry,
            // and returns after closing the stream again.
            IUserAddress address = connection.UserAddress;
            bool removed = false;
            int count;
            lock (this.connections)
            {
                IConnectionInfo current;
                // Removes the entry only if the registered connection is this same object, so
                // closing a replaced connection leaves the newer one in place.
                if (this.connections.TryGetValue(address, out current) && current == connection)
                {
                    this.connections.Remove(address);
                    removed = true;
                }
                count = this.connections.Count;
            }
            connection.NetStreamDisposed = true;
            try
            {
                // Close errors are ignored because the stream is discarded either way.
                connection.NetStream.Close();
            }
            catch (Exception)
            {
            }
            if (!removed)
            {
                return;
            }
            if (this.SomeOneDisconnect != null)
            {
                this.SomeOneDisconnect(address);
            }
            if (this.ConnectionCountChanged != null)
            {
                this.ConnectionCountChanged(count);
            }
        }
        #endregion

        #region Send
        /// <summary>
        /// 同步发送；该地址没有连接时什么也不做，写失败时关闭该连接。
        /// </summary>
        public void SendMessageToClient(IUserAddress adderss, IMessage msg)
        {
            IConnectionInfo connection = this.GetConnection(adderss);
            if (connection == null || msg == null)
            {
                return;
            }
            // Serialized before taking the lock, so only the write itself is serialized.
            byte[] data = msg.ToStream();
            try
            {
                // Locking the connection keeps writes from the read thread and the post thread
                // from interleaving the bytes of two messages.
                lock (connection)
                {
                    connection.NetStream.Write(data, 0, data.Length);
                }
            }
            catch (Exception)
            {
                this.CloseConnection(connection);
                return;
            }
            // Raised only after a successful write.
            if (this.MessageSent != null)
            {
                this.MessageSent(adderss, msg);
            }
        }

        /// <summary>
        /// 放入发送队列后立即返回，由一个后台线程按顺序发送。
        /// </summary>
        public void PostMessageToClient(IUserAddress adderss, IMessage msg)
        {
            lock (this.postLocker)
            {
                // After Dispose, posts are dropped silently.
                if (this.Disposed)
                {
                    return;
                }
                if (this.postThread == null)
                {
                    this.postThread = new Thread(this.PostLoop);
                    this.postThread.IsBackground = true;
                    this.postThread.Start();
                }
                // One queue and one thread serve all clients, so posts go out in overall order,
                // and a blocking write to one client delays the rest.
                this.postQueue.Add(new KeyValuePair<IUserAddress, IMessage>(adderss, msg));
            }
        }

        private void PostLoop()
        {
            // Blocks while the queue is empty, and ends after CompleteAdding once every queued
            // item has been sent.
            foreach (KeyValuePair<IUserAddress, IMessage> pair in this.postQueue.GetConsumingEnumerable())
            {
                try
                {
                    this.SendMessageToClient(pair.Key, pair.Value);
                }
                catch (Exception ee)
                {
                    this.EsfLogger.Log(ee, "TcpServerEngine.PostLoop", ErrorLevel.Standard);
                }
            }
        }
        #endregion
    }
}
