// Stand-in for the support library ESBasic: a thread-safe map kept in key order.
using System;
using System.Collections.Generic;

namespace ESBasic.Collections
{
    [Serializable]
    public class SortedArray<TKey, TValue>
    {
        private readonly SortedList<TKey, TValue> items = new SortedList<TKey, TValue>();

        public int Count
        {
            get { lock (this.items) { return this.items.Count; } }
        }

        public TValue this[TKey key]
        {
            get { lock (this.items) { return this.items[key]; } }
        }

        public void Add(TKey key, TValue value)
        {
            lock (this.items) { this.items[key] = value; }
        }

        public bool ContainsKey(TKey key)
        {
            lock (this.items) { return this.items.ContainsKey(key); }
        }

        public bool TryGet(TKey key, out TValue value)
        {
            lock (this.items) { return this.items.TryGetValue(key, out value); }
        }

        public void RemoveByKey(TKey key)
        {
            lock (this.items) { this.items.Remove(key); }
        }

        public TKey GetMinKey()
        {
            lock (this.items) { return this.items.Keys[0]; }
        }

        /// <summary>
        /// Removes the keys between min and max, each end included where its flag says so.
        /// </summary>
        public void RemoveBetween(TKey min, bool includeMin, TKey max, bool includeMax)
        {
            lock (this.items)
            {
                IComparer<TKey> comparer = this.items.Comparer;
                foreach (TKey key in new List<TKey>(this.items.Keys))
                {
                    int low = comparer.Compare(key, min);
                    int high = comparer.Compare(key, max);
                    if ((low > 0 || (includeMin && low == 0)) && (high < 0 || (includeMax && high == 0)))
                    {
                        this.items.Remove(key);
                    }
                }
            }
        }
    }
}
