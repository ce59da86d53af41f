/*
 * Map that bounds its size by recording the insertion order of keys in a queue and evicting the
 * oldest half once the count passes the limit.
 */
using System.Collections.Generic;

namespace weltator.util
{
    public class CacheMap<K, V> : Map<K, V>
    {
        private int mLimit;
        private Queue<K> mQueueKeys;

        public CacheMap(int limit = 100)
        {
            mLimit = limit;
            mQueueKeys = new Queue<K>();
        }

        /// <summary>
        /// Declared with new, so calls made through a Map&lt;K, V&gt; reference bypass this bound.
        /// </summary>
        public new void Put(K key, V value, KeyAlreadyExistAction action = KeyAlreadyExistAction.REPLACE)
        {
            lock (this)
            {
                // Eviction runs before the insert. With limit 100, the 102nd Put sees 101 entries
                // and dequeues 50 keys.
                if (this.Count > mLimit)
                {
                    for (int i = 0; i < mLimit / 2; i++)
                    {
                        Remove(mQueueKeys.Dequeue());
                    }
                }

                mQueueKeys.Enqueue(key);
                base.Put(key, value, action);
            }
        }
    }
}
