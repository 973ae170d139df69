/*
 * Holds a cached NetworkMessage together with its string key and a timestamp, each of which can be
 * read and replaced through its own get and set methods.
 */
using System;
using Messaging;

namespace ResourceCaching
{
    internal class CacheEntry
    {
        private NetworkMessage resource;
        /// <summary>
        /// Changes only through the constructor or SetTimestamp; replacing the resource or key
        /// leaves it as it was.
        /// </summary>
        private DateTime timestamp;
        private string key;

        public CacheEntry(string _key, NetworkMessage res, DateTime time)
        {
            key = _key;
            resource = res;
            timestamp = time;
        }

        public NetworkMessage GetResource()
        {
            return resource;
        }

        public void SetResource(NetworkMessage value)
        {
            resource = value;
        }

        public DateTime GetTimestamp()
        {
            return timestamp;
        }

        public void SetTimestamp(DateTime value)
        {
            timestamp = value;
        }

        public string GetKey()
        {
            return key;
        }

        public void SetKey(string value)
        {
            key = value;
        }
    }
}
