/*
 * Remembers, per row key, whether a row is expanded, so a reload can restore each row's state.
 * Each instance is built from the one used by the previous load. That instance's current entries
 * become this instance's read-only previous memory, and the new current memory starts empty.
 * Loaders call Add to ask for a key's state and Update to record a row's state, both under a lock
 * on the current dictionary.
 */
using System.Collections.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class ExpandedMemory
    {
        IDictionary<AbstractKey, bool> _Memory, _PreviousMemory;

        public ExpandedMemory(ExpandedMemory PreviousMemory)
        {
            _PreviousMemory = new Dictionary<AbstractKey, bool>();
            if (PreviousMemory != null)
            {
                foreach (KeyValuePair<AbstractKey, bool> item in PreviousMemory._Memory)
                {
                    _PreviousMemory.Add(item);
                }
            }
            _Memory = new Dictionary<AbstractKey, bool>();
        }

        public bool Add(AbstractKey Key, bool DefaultValue = false)
        {
            // A null key gets the default and is not recorded. A key found in neither memory is
            // stored with the default, so a later Add for it returns that same value.
            if (Key == null) { return DefaultValue; }
            lock (_Memory)
            {
                /// Value in current memory => return
                if (_Memory.TryGetValue(Key, out bool isExpanded))
                {
                    return isExpanded;
                }
                /// Value in *previous* memory => add to current memory and return
                else if (_PreviousMemory.TryGetValue(Key, out isExpanded))
                {
                    _Memory.Add(Key, isExpanded);
                    return isExpanded;
                }
                /// Not found in either memory => add and return default value
                else
                {
                    _Memory.Add(Key, DefaultValue);
                    return DefaultValue;
                }
            }
        }

        public void Update(Row Row)
        {
            if (Row == null || Row.Key == null) { return; }
            lock (_Memory)
            {
                if (_Memory.ContainsKey(Row.Key))
                {
                    _Memory[Row.Key] = Row.Expanded;
                }
                else
                {
                    _Memory.Add(Row.Key, Row.Expanded);
                }
            }
        }
    }
}
