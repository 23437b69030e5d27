/*
 * Wraps a SortedList, which keeps entries ordered by key through its comparer, and adds a
 * one-entry cache of the last key found by TryGetValue. Lookups through the indexer getter,
 * ContainsKey, TryGetValue and Contains check the cache before the list's binary search. Only
 * TryGetValue fills the cache. The indexer setter, Remove, RemoveAt and Clear empty it, while
 * Capacity and TrimExcess change only storage and leave it alone. Index-based members pass
 * straight through to the list.
 */
using System;
using System.Collections.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic
{
    public class QuickSortedList<TKey, TValue> : IDictionary<TKey, TValue>
        where TKey : class
    {
        private SortedList<TKey, TValue> _Data;
        /// <summary>
        /// Null when nothing is cached; Add leaves it alone because SortedList.Add throws on a key
        /// already present.
        /// </summary>
        private TKey _LastKey;
        private TValue _LastValue;

        public QuickSortedList()
        {
            this._Data = new SortedList<TKey, TValue>();
        }

        public QuickSortedList(int capacity)
        {
            this._Data = new SortedList<TKey, TValue>(capacity);
        }

        public QuickSortedList(IComparer<TKey> comparer)
        {
            this._Data = new SortedList<TKey, TValue>(comparer);
        }

        public QuickSortedList(IDictionary<TKey, TValue> dictionary)
        {
            this._Data = new SortedList<TKey, TValue>(dictionary);
        }

        public QuickSortedList(int capacity, IComparer<TKey> comparer)
        {
            this._Data = new SortedList<TKey, TValue>(capacity, comparer);
        }

        public QuickSortedList(IDictionary<TKey, TValue> dictionary, IComparer<TKey> comparer)
        {
            this._Data = new SortedList<TKey, TValue>(dictionary, comparer);
        }

        public TValue this[TKey key]
        {
            // On a miss the list's indexer searches with the comparer and throws
            // KeyNotFoundException for an absent key; reading here never caches.
            get { return (this._LastKey != null && (ReferenceEquals(this._LastKey, key) || this._LastKey.Equals(key))) ? this._LastValue : this._Data[key]; }
            // Writing empties the cache so a later read returns the new value rather than the one
            // cached before.
            set { this._Data[key] = value; this._LastKey = null; }
        }

        public int Capacity
        {
            get { return this._Data.Capacity; }
            set { this._Data.Capacity = value; }
        }

        public IComparer<TKey> Comparer
        {
            get { return this._Data.Comparer; }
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
            // A cached key that matches by reference or Equals answers true without searching.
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

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            return this._Data.GetEnumerator();
        }

        /// <summary>
        /// Returns the key's position in sort order, or -1 when absent; the cache is not consulted.
        /// </summary>
        public int IndexOfKey(TKey key)
        {
            return this._Data.IndexOfKey(key);
        }

        public int IndexOfValue(TValue value)
        {
            return this._Data.IndexOfValue(value);
        }

        public bool Remove(TKey key)
        {
            this._LastKey = null;
            return this._Data.Remove(key);
        }
        
        public void RemoveAt(int index)
        {
            // Nulled whatever the index, since any removal may drop the cached entry.
            this._LastKey = null;
            this._Data.RemoveAt(index);
        }

        public void TrimExcess()
        {
            this._Data.TrimExcess();
        }

        /// <summary>
        /// After a hit in the list the pair is cached, so repeating the call with the same key
        /// skips the search; a miss leaves value at its default and the cache unchanged.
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
            // Goes through TryGetValue, so a match also refreshes the cache; values compare with
            // TValue's default equality.
            return this.TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            var index = arrayIndex;
            // Entries are copied in ascending key order starting at arrayIndex.
            foreach (var item in this._Data)
            {
                array[index] = item;
                index++;
            }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // A key present with a different value is not removed, and false is returned.
            return this.Contains(item) && this.Remove(item.Key);
        }

        public bool IsReadOnly
        {
            get { return false; }
        }
    }
}
