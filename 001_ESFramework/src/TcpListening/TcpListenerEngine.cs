/*
 * Accepts TCP connections on the given port on all local addresses and hands each accepted stream,
 * with its remote endpoint, to TcpConnectionEstablished. Start creates the listener under a lock
 * and runs AcceptLoop on a background thread. Stop stops the listener under the same lock, which
 * makes the blocked AcceptTcpClient throw and ends the loop. A client is closed at once when the
 * connection counter reports the maximum or more; otherwise its buffer sizes are set and the event
 * is raised either on the accepting thread or on the thread pool. A connection that no handler
 * takes, or whose handler throws, is closed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESBasic;

namespace TcpListening
{
    /// <summary>
    /// TCP监听器：在所有网卡的指定端口上接受连接，每个新连接触发TcpConnectionEstablished。
    /// </summary>
    internal class TcpListenerEngine : ITcpListenerEngine
    {
        private int port;
        private TcpListener listener;
        private object locker = new object();

        public TcpListenerEngine(int port)
        {
            this.port = port;
        }

        public event CbGeneric<NetworkStream, EndPoint> TcpConnectionEstablished;

        public bool IsListening
        {
            // True from a Start until the next Stop; the field is read without taking the lock.
            get { return this.listener != null; }
        }

        /// <summary>
        /// 保留的设置，本监听器阻塞等待连接，不使用它。
        /// </summary>
        public int IdleSpanInMSec
        {
            set { }
        }

        /// <summary>
        /// 达到该连接数（由ConnectionCountGetter得到）时，新连接被立即关闭。
        /// </summary>
        public int MaxConnectionCount { get; set; } = int.MaxValue;

        /// <summary>
        /// 为true时在线程池中触发TcpConnectionEstablished。
        /// </summary>
        public bool AsynConnectionEvent { get; set; }

        public int SocketSendBuffSize { get; set; } = 8192;

        public int SocketReceiveBuffSize { get; set; } = 8192;

        public IConnectionCounter ConnectionCountGetter { private get; set; }

        public void Start()
        {
            lock (this.locker)
            {
                if (this.listener != null)
                {
                    return;
                }
                TcpListener tcpListener = new TcpListener(IPAddress.Any, this.port);
                tcpListener.Start();
                this.listener = tcpListener;
                // The loop gets this listener as an argument instead of reading the field, so
                // after Stop nulls the field, or a later Start replaces it, the old thread keeps
                // using its own listener until that listener's accept fails.
                Thread thread = new Thread(() => this.AcceptLoop(tcpListener));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public void Stop()
        {
            lock (this.locker)
            {
                if (this.listener == null)
                {
                    return;
                }
                this.listener.Stop();
                this.listener = null;
            }
        }

        private void AcceptLoop(TcpListener tcpListener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    // Any exception from the accept ends this thread for good, so accepting stops.
                    client = tcpListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // 监听已停止
                }

                try
                {
                    IConnectionCounter counter = this.ConnectionCountGetter;
                    // The count is taken before this client is added. Example: with
                    // MaxConnectionCount 100 and 100 counted, the new client is refused. Without a
                    // counter the limit is never applied.
                    if (counter != null && counter.GetConnectionCount() >= this.MaxConnectionCount)
                    {
                        client.Close();
                        continue;
                    }
                    client.SendBufferSize = this.SocketSendBuffSize;
                    client.ReceiveBufferSize = this.SocketReceiveBuffSize;
                    NetworkStream stream = client.GetStream();
                    EndPoint remote = client.Client.RemoteEndPoint;
                    if (this.AsynConnectionEvent)
                    {
                        // stream and remote are declared inside the loop, so each queued work item
                        // keeps its own pair even while later clients are accepted.
                        ThreadPool.QueueUserWorkItem(delegate { this.RaiseConnectionEstablished(stream, remote); });
                    }
                    else
                    {
                        this.RaiseConnectionEstablished(stream, remote);
                    }
                }
                catch (Exception)
                {
                    // A failure while setting buffers or reading the endpoint closes only this
                    // client, and the loop goes on to the next accept.
                    client.Close();
                }
            }
        }

        private void RaiseConnectionEstablished(NetworkStream stream, EndPoint remote)
        {
            // Copying the delegate to a local means an unsubscribe on another thread cannot turn
            // it null between the check and the call.
            CbGeneric<NetworkStream, EndPoint> handler = this.TcpConnectionEstablished;
            if (handler == null)
            {
                stream.Close();
                return;
            }
            try
            {
                handler(stream, remote);
            }
            catch (Exception)
            {
                stream.Close();
            }
        }
    }
}
