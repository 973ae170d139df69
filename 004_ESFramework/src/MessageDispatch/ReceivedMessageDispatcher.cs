/*
 * Routes each received message either to a response waiter, for types registered beforehand, or
 * onto a queue drained by a background thread. That thread hands each queued message to the first
 * processor whose CanAccept matches its type, and sends any non-null reply back through the
 * engine. Unmatched types and processor exceptions are reported through the Error event instead of
 * being thrown. RegisterHandledTypes must run before messages of those types arrive, or they fall
 * through to the processor queue instead of reaching the waiter.
 */
using System;
using System.Collections.Generic;

using Messaging;
using MessageProcessing;
using RequestTracking;
using TcpNetworking;

namespace MessageDispatch
{
    /// <summary>
    /// 基础信息/消息中心
    /// 此类负责处理服务器接收到的信息
    /// </summary>
    internal sealed class ReceivedMessageDispatcher
    {
        public ReceivedMessageDispatcher(TcpPassiveEngine engine, IEnumerable<IMessageProcessor> processers, ResponseWaiter _responseManager)
        {
            _engine = engine;
            _processers = new List<IMessageProcessor>(processers);
            this._responseManager = _responseManager;
            // The worker starts in the constructor, so it polls the queue from the moment the
            // dispatcher exists; as a background thread it does not keep the process alive.
            _processThread = new System.Threading.Thread(ProcessQueue);
            _processThread.IsBackground = true;
            _processThread.Start();
        }

        /// <summary>
        /// 通信异常
        /// </summary>
        public event ESFramework.SL.Core.CbGeneric<System.Exception> Error;

        /// <summary>
        /// 注册交给响应等待器处理的消息类型
        /// </summary>
        public void RegisterHandledTypes(System.Collections.Generic.IEnumerable<int> messageTypes)
        {
            foreach (var messageType in messageTypes)
            {
                // Dictionary.Add throws ArgumentException when a type is registered twice,
                // including across separate calls.
                _handledTypes.Add(messageType, messageType);
            }
        }

        private TcpPassiveEngine _engine;
        private System.Threading.Thread _processThread;

        private System.Collections.Generic.Dictionary<int, int> _handledTypes = new System.Collections.Generic.Dictionary<int, int>();


        private IList<IMessageProcessor> _processers = new List<IMessageProcessor>();
        private ResponseWaiter _responseManager = null;

        /// <summary>
        /// Always returns null; replies produced by processors are sent later from the worker
        /// thread, not returned here.
        /// </summary>
        internal NetworkMessage Dispatch(NetworkMessage message)
        {
            if (_handledTypes.ContainsKey(message.GetHeader().MessageType))
            {
                _responseManager.Register(message);
                return null;
            }
            lock (_queueLock) {
                _queue.Enqueue(message);
            }
            return null;
        }


        private Queue<NetworkMessage> _queue = new Queue<NetworkMessage>();
        private object _queueLock = new object();


        /// <summary>
        /// 处理消息
        /// </summary>
        private NetworkMessage ProcessMessage(NetworkMessage message)
        {
            try
            {
                // Processors are tried in the order given to the constructor and only the first
                // match runs, even if a later one also accepts the type.
                foreach (var processer in _processers)
                {
                    if (processer.CanAccept(message.GetHeader().MessageType))
                    {
                        return processer.Process(message);
                    }
                }
                if (Error != null)
                {
                    Error(new System.Exception(string.Format(StringCodec.FromBase64Unicode("QwBhAG4AJwB0ACAAZgBpAG4AZAAgAE0AZQBzAHMAYQBnAGUAIABQAHIAbwBjAGUAcwBzAGUAcgAgAGYAbwByACAATQBlAHMAcwBhAGcAZQBUAHkAcABlACAAWwB7ADAAfQBdAC4A"), message.GetHeader().MessageType)));
                }
                return null;
            }
            catch (System.Exception ex)
            {
                if (Error != null)
                {
                    Error(new Exception(string.Format(StringCodec.FromBase64Unicode("RQByAHIAbwByACAAbwBjAGMAdQByAHIAZQBkACAAdwBoAGUAbgAgAHAAcgBvAGMAZQBzAHMAaQBuAGcAIABNAGUAcwBzAGEAZwBlAFQAeQBwAGUAIABbAHsAMAB9AF0ALgA="), message.GetHeader().MessageType), ex));
                }
                return null;
            }
        }


        public bool CanHandle(int messageType)
        {
            return true;
        }

        /// <summary>
        /// 观察并处理队列中的推送信息
        /// </summary>
        private void ProcessQueue(object state)
        {
            while (true)
            {
                // Polls every 10 ms when idle rather than waiting on a signal.
                if (_queue.Count == 0)
                {
                    System.Threading.Thread.Sleep(10);
                    continue;
                }
                else
                {
                    NetworkMessage _postMsg = null;
                    lock (_queueLock)
                    {
                        _postMsg = _queue.Dequeue();
                    }
                    // ProcessMessage catches processor exceptions and returns null, so one failing
                    // message cannot end this loop.
                    var _resultMsg = ProcessMessage(_postMsg);
                    if (_resultMsg != null)
                    {
                        _engine.SendMessage(_resultMsg);
                    }
                }
            }
        }

    }
}
