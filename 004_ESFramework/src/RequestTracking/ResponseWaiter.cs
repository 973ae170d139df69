/*
 * Pairs responses with the requests that wait on them. Register files an incoming message under a
 * key built from its type and message ID. WaitResponse polls TakeResponse on the waiting thread
 * until an entry with that key appears or the timeout runs out. All dictionary access is under a
 * lock on the dictionary, so Register and TakeResponse may run on different threads.
 */
using System;
using System.Collections.Generic;
using Messaging;
using ResourceCaching;

namespace RequestTracking
{
    sealed class ResponseWaiter
    {
        private Dictionary<string, CacheEntry> pendingResponses = new Dictionary<string, CacheEntry>();
        private int timeoutSeconds = 30;
        public ResponseWaiter()
        {

        }

        public ResponseWaiter(int timeout_Sec)
        {
            timeoutSeconds = timeout_Sec;
        }

        private string BuildKey(int messageType, int messageID)
        {
            return string.Format(StringCodec.FromBase64Unicode("ewAwAH0AXwB7ADEAfQA="), messageType, messageID);
        }

        internal void Register(NetworkMessage message)
        {
            string key = BuildKey(message.GetHeader().MessageType, message.GetHeader().MessageID);
            lock (pendingResponses)
            {
                // Dictionary.Add throws ArgumentException if a message with the same type and ID
                // is still waiting to be taken.
                pendingResponses.Add(key, new CacheEntry(key, message, DateTime.Now));
            }
        }

        internal NetworkMessage TakeResponse(int messageType, int messageID)
        {
            string key = BuildKey(messageType, messageID);
            CacheEntry entry;
            lock (pendingResponses)
            {
                if (pendingResponses.ContainsKey(key))
                {
                    entry = pendingResponses[key];
                    // Removing the entry means each registered message is returned once; a second
                    // wait for the same key times out unless another message is registered.
                    pendingResponses.Remove(entry.GetKey());
                    return entry.GetResource();
                }
                return null;
            }
        }

        public NetworkMessage WaitResponse(int messageType, int messageID)
        {
            int pollSpanInMSecs = 10;
            // With the default 30 seconds this gives 30 * 1000 / 10 = 3000 polls, so the wait
            // lasts at least about 30 seconds. A timeout of zero or less waits without limit.
            int pollsLeft = timeoutSeconds * 1000 / pollSpanInMSecs;
            if (timeoutSeconds <= 0)
            {
                pollsLeft = int.MaxValue;
            }
            while (pollsLeft-- > 0)
            {
                NetworkMessage response = TakeResponse(messageType, messageID);
                if (response == null)
                {
                    System.Threading.Thread.Sleep(pollSpanInMSecs);
                }
                else
                {
                    return response;
                }
            }
            throw new Exception(StringCodec.FromBase64Unicode("VABpAG0AZQBvAHUAdAAhAA=="));
        }
        public void SetTimeoutSeconds(int seconds)
        {
            timeoutSeconds = seconds;
        }

        public int GetTimeoutSeconds()
        {
            return timeoutSeconds;
        }
    }
}
