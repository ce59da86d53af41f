/*
 * Extends Dictionary with insert and lookup helpers: Put adds a key or, when the action is
 * REPLACE, overwrites it, PutAll and Replace send each entry of another dictionary through Put,
 * and Get returns a default instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace weltator.util {
    [Serializable]
    public class Map<TKey, TValue> : Dictionary<TKey, TValue> {

        public void PutAll (Dictionary<TKey, TValue> dictionary, KeyAlreadyExistAction action = KeyAlreadyExistAction.REPLACE) {
            // A null source leaves the map unchanged.
            if (dictionary == null) return;
            foreach (KeyValuePair<TKey, TValue> item in dictionary) {
                Put (item.Key, item.Value, action);
            }
        }

        public void Replace (Dictionary<TKey, TValue> dictionary) {
            this.Clear ();
            PutAll (dictionary, KeyAlreadyExistAction.REPLACE);
        }

        public void Put (TKey key, TValue value, KeyAlreadyExistAction action = KeyAlreadyExistAction.REPLACE) {
            if (ContainsKey (key)) {
                // Any other action keeps the existing value.
                if (action == KeyAlreadyExistAction.REPLACE)
                    this[key] = value;
            } else {
                Add (key, value);
            }
        }

        public TValue Get (TKey key) {
            // A missing int key returns 0, the same as a stored 0.
            return ContainsKey (key) ? this[key] : default (TValue);
        }

        public Map () { }

        /// <summary>
        /// Lets deserialization rebuild the entries through the base Dictionary.
        /// </summary>
        public Map(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
