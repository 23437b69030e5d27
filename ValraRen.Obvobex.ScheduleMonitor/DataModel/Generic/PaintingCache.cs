/*
 * Keeps rendered images under the string form of their PaintingKey, so a drawing can be reused.
 * Every access locks the dictionary, which lets threads share one cache.
 */
using System;
using System.Collections.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic {
    public class PaintingCache {
        private IDictionary<String, ReactiveImage> _Cache;

        public PaintingCache() {
            _Cache = new Dictionary<String, ReactiveImage>();
        }

        public void Clear() {
            lock (_Cache) {
                _Cache.Clear();
            }
        }
        
        public ReactiveImage Get(PaintingKey Key) {
            lock (_Cache) {
                ReactiveImage Result;
                if (_Cache.TryGetValue(Key.Key, out Result))
                    return Result;
                else
                    return null;
            }
        }

        /// <summary>
        /// Null images are ignored, and the first image stored for a key is kept; a later Add with
        /// the same key leaves the cache unchanged.
        /// </summary>
        public void Add(PaintingKey Key, ReactiveImage Value) {
            if (Value != null)
                lock (_Cache) {
                    if (!_Cache.ContainsKey(Key.Key)) {
                        _Cache.Add(Key.Key, Value);
                    }
                }
        }
    }
}
