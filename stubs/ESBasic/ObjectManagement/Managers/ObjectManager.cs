// Stand-in for the support library ESBasic: a thread-safe keyed store of objects.
using System.Collections.Generic;

namespace ESBasic.ObjectManagement.Managers
{
    public class ObjectManager<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> objects = new Dictionary<TKey, TValue>();

        public void Add(TKey key, TValue value)
        {
            lock (this.objects) { this.objects[key] = value; }
        }

        public bool Contains(TKey key)
        {
            lock (this.objects) { return this.objects.ContainsKey(key); }
        }

        /// <summary>
        /// The default value for a key that is not held.
        /// </summary>
        public TValue Get(TKey key)
        {
            TValue value;
            lock (this.objects) { this.objects.TryGetValue(key, out value); }
            return value;
        }

        public void Remove(TKey key)
        {
            lock (this.objects) { this.objects.Remove(key); }
        }

        public List<TKey> GetKeyList()
        {
            lock (this.objects) { return new List<TKey>(this.objects.Keys); }
        }

        public List<TValue> GetAll()
        {
            lock (this.objects) { return new List<TValue>(this.objects.Values); }
        }
    }
}
