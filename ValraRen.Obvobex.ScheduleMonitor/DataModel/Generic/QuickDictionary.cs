/*
 * Wraps a Dictionary with a one-entry cache of the last key found by TryGetValue, so repeated
 * lookups of that key skip the hash lookup. The indexer getter, ContainsKey, TryGetValue and
 * Contains check the cache first. Only TryGetValue fills it, and the indexer setter, Remove and
 * Clear empty it. The class constraint on TKey lets a null cached key mean an empty cache.
 */
using System;
using System.Collections.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic
{
    public class QuickDictionary<TKey, TValue> : IDictionary<TKey, TValue>
        where TKey : class
    {
        private Dictionary<TKey, TValue> _Data;
        /// <summary>
        /// Null when nothing is cached. Add leaves it as is, since Dictionary.Add throws instead of
        /// overwriting an existing key.
        /// </summary>
        private TKey _LastKey;
        private TValue _LastValue;

        public QuickDictionary()
        {
            this._Data = new Dictionary<TKey, TValue>();
        }

        public QuickDictionary(int capacity)
        {
            this._Data = new Dictionary<TKey, TValue>(capacity);
        }

        public QuickDictionary(IEqualityComparer<TKey> comparer)
        {
            this._Data = new Dictionary<TKey, TValue>(comparer);
        }

        public QuickDictionary(IDictionary<TKey, TValue> dictionary)
        {
            this._Data = new Dictionary<TKey, TValue>(dictionary);
        }

        public QuickDictionary(int capacity, IEqualityComparer<TKey> comparer)
        {
            this._Data = new Dictionary<TKey, TValue>(capacity, comparer);
        }

        public QuickDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
        {
            this._Data = new Dictionary<TKey, TValue>(dictionary, comparer);
        }

        public TValue this[TKey key]
        {
            // On a cache miss this uses the dictionary indexer, which throws KeyNotFoundException
            // for an absent key; the getter never fills the cache.
            get { return (this._LastKey != null && (ReferenceEquals(this._LastKey, key) || this._LastKey.Equals(key))) ? this._LastValue : this._Data[key]; }
            // Emptying the cache stops stale reads: after TryGetValue(k) caches 1 and this[k] = 2
            // runs, the next read finds 2 in the dictionary.
            set { this._Data[key] = value; this._LastKey = null; }
        }

        public int Count
        {
            get { return this._Data.Count; }
        }

        public ICollection<TKey> Keys
        {
            get { return this._Data.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return this._Data.Values; }
        }

        public void Add(TKey key, TValue value)
        {
            this._Data.Add(key, value);
        }

        public void Clear()
        {
            this._Data.Clear();
            this._LastKey = null;
        }

        public bool ContainsKey(TKey key)
        {
            // The cached key matches by reference or by its own Equals.
            return (this._LastKey != null && (ReferenceEquals(this._LastKey, key) || this._LastKey.Equals(key))) || this._Data.ContainsKey(key);
        }

        public bool ContainsValue(TValue value)
        {
            return this._Data.ContainsValue(value);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return this._Data.GetEnumerator();
        }

        System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            return this._Data.GetEnumerator();
        }

        public bool Remove(TKey key)
        {
            this._LastKey = null;
            return this._Data.Remove(key);
        }

        /// <summary>
        /// A dictionary hit stores the key and value as the cached pair, so a second call with the
        /// same key does no hash lookup; a miss keeps the old cache.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            if (this._LastKey != null && (ReferenceEquals(this._LastKey, key) || this._LastKey.Equals(key)))
            {
                value = this._LastValue;
                return true;
            }
            if (this._Data.TryGetValue(key, out value))
            {
                this._LastKey = key;
                this._LastValue = value;
                return true;
            }
            return false;
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            this.Add(item.Key, item.Value);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            TValue value;
            return this.TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // If the array is too short, the write past its end throws after the earlier entries
            // are already stored.
            var index = arrayIndex;
            foreach (var item in this._Data)
            {
                array[index] = item;
                index++;
            }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when both key and value match.
            return this.Contains(item) && this.Remove(item.Key);
        }

        public bool IsReadOnly
        {
            get { return false; }
        }
    }
}
