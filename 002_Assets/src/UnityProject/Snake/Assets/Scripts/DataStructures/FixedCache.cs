/*
 * A size-bounded keyed store. A list keeps the keys in order from oldest at index 0 to newest at
 * the end, and a dictionary holds the values. When an add pushes the count past capacity, the
 * oldest entry is evicted only if OnAllowRemoval is unset or returns true for its value. Remove
 * and Clear report each dropped value through OnItemRemoved. GetItem takes an entry out silently.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ralradex.Core
{
    public class FixedCache<Key, Value>
    {
        public Action<Value> OnItemRemoved;
        public AllowRemoval OnAllowRemoval;

        public delegate bool AllowRemoval(Value value);

        List<Key> keys = new List<Key>();
        Dictionary<Key, Value> items = new Dictionary<Key, Value>();

        readonly int capacity = 5;

        public FixedCache(int _capacity)
        {
            capacity = _capacity;
        }
        public int Count { get { return keys.Count; } }

        public void AddItem (Key key, Value item)
        {
            // An existing key is only moved to the newest position; the passed item is ignored and
            // the stored value stays.
            int keyIdx = keys.IndexOf (key);
            if (keyIdx >= 0)
            {
                if (keyIdx != keys.Count - 1)
                {
                    SetNewestItem (key);
                }
                return;                
            }
            else
            {
                keys.Add (key);
				items.Add (key, item);
                // At most one entry is evicted per add. With capacity 5, the sixth add evicts
                // keys[0] unless the veto refuses, in which case the count stays at 6 until a
                // later add succeeds.
                if (keys.Count > capacity)
                {
                    if (OnAllowRemoval == null || OnAllowRemoval(items[keys[0]]))
                    {
                        Remove(keys[0]);
                    }
                }
            }
        }

        public Value GetItem (Key key)
        {
            // GetItem detaches the entry without calling OnItemRemoved, and returns default (null
            // for reference types) when the key is absent.
            if(!items.ContainsKey(key))
            {
                return default(Value);
            }
            Value item = items[key];
            items.Remove(key);
            keys.Remove(key);

            return item;
        }

        public void Remove (Key key)
        {
            if(!items.ContainsKey(key))
            {
                return;
            }

            keys.Remove(key);
            Value item = items[key];
            items.Remove(key);
            if (OnItemRemoved != null)
                OnItemRemoved(item);
        }

        public bool Contains (Key key)
        {
            return items.ContainsKey (key);
        }

        public void Clear()
        {
            // Clear goes through Remove from the newest end so OnItemRemoved fires once for every
            // entry before the collections are emptied.
            while (keys.Count > 0)
            {
                Remove(keys[keys.Count - 1]);
            }
            items.Clear();
            keys.Clear();
        }

        void SetNewestItem (Key key)
        {
            keys.Remove (key);
            keys.Add (key);
        }
        
    }
}
