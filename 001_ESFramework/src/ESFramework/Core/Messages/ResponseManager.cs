/*
 * Stores response messages keyed by message type and ID, and lets a caller block until a matching
 * response arrives. PushResponse and WaitResponse share one dictionary and also use it as the
 * monitor. A push first drops entries older than ResponseTTL minutes, then stores the response and
 * wakes every waiter; each woken waiter rechecks for its own key. PopResponse takes the response
 * out, while PickupResponse leaves it in place until a later push finds it expired.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ESFramework.Core;

namespace ESFramework.Core.Messages
{
    /// <summary>
    /// 响应消息管理器：放入的响应消息保存ResponseTTL分钟；查找尚未到来的响应时，最多等待TimeoutSec秒，超时返回null。
    /// </summary>
    public class ResponseManager : IResponseManager
    {
        /// <summary>
        /// Guarded by locking the dictionary itself, which is also the object waiters block on; a
        /// second response with the same key replaces the first.
        /// </summary>
        private Dictionary<string, global::Messages.CachedMessage> responses = new Dictionary<string, global::Messages.CachedMessage>();
        private int responseTTL = 5;
        private int timeoutSec = 30;

        public ResponseManager()
        {
        }

        public ResponseManager(int ttlInMinutes, int timeoutInSecs)
        {
            this.responseTTL = ttlInMinutes;
            this.timeoutSec = timeoutInSecs;
        }

        public int ResponseTTL
        {
            get { return this.responseTTL; }
            set { this.responseTTL = value; }
        }

        public int TimeoutSec
        {
            get { return this.timeoutSec; }
            set { this.timeoutSec = value; }
        }

        public void Initialize()
        {
        }

        public void PushResponse(IMessage response)
        {
            lock (this.responses)
            {
                DateTime now = DateTime.Now;
                // Iterates over a copy because entries are removed during the loop. Expiry happens
                // only here: with TTL 5, an entry stored 6 minutes before a push is removed by
                // that push.
                foreach (global::Messages.CachedMessage cached in new List<global::Messages.CachedMessage>(this.responses.Values))
                {
                    if (now - cached.GetTime() > TimeSpan.FromMinutes(this.responseTTL))
                    {
                        this.responses.Remove(cached.GetKey());
                    }
                }
                string key = GetKey(response.Header.MessageType, response.Header.MessageID);
                this.responses[key] = new global::Messages.CachedMessage(key, response, now);
                Monitor.PulseAll(this.responses);
            }
        }

        public IMessage PopResponse(int messageType, int messageID)
        {
            return this.WaitResponse(messageType, messageID, true);
        }

        public IMessage PickupResponse(int messageType, int messageID)
        {
            return this.WaitResponse(messageType, messageID, false);
        }

        private IMessage WaitResponse(int messageType, int messageID, bool remove)
        {
            string key = GetKey(messageType, messageID);
            // The deadline is fixed before taking the lock, so time spent waiting for the lock
            // counts against TimeoutSec.
            DateTime deadline = DateTime.Now.AddSeconds(this.timeoutSec);
            lock (this.responses)
            {
                global::Messages.CachedMessage cached;
                while (!this.responses.TryGetValue(key, out cached))
                {
                    TimeSpan left = deadline - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                    {
                        return null;
                    }
                    // Wait releases the lock until a push pulses or the remaining time runs out;
                    // the loop then rechecks, since a pulse may be for another key.
                    Monitor.Wait(this.responses, left);
                }
                if (remove)
                {
                    this.responses.Remove(key);
                }
                return cached.GetMessage();
            }
        }

        private static string GetKey(int messageType, int messageID)
        {
            return messageType + "_" + messageID;
        }

        public void Dispose()
        {
            lock (this.responses)
            {
                this.responses.Clear();
            }
        }
    }
}
