/*
 * Keeps the list of watchers that a bus subclass calls when it sends out events.
 */
using System.Collections.Generic;


namespace weltator.module.other
{
    public class BaseEventBus<T>
    {
        protected  List<T> mListWatcher = new List<T>();

        public  void Register(params T[] watchers)
        {
            foreach (T watcher in watchers)
            {
                // A watcher already in the list is skipped, so each one is called at most once per
                // notification.
                if (!mListWatcher.Contains(watcher)) mListWatcher.Add(watcher);
            }
        }

        public  void UnRegister(params T[] watchers)
        {
            foreach (var watcher in watchers)
            {
                // Remove drops only the first equal entry, and that is enough because Register
                // never adds duplicates.
                if (mListWatcher.Contains(watcher)) mListWatcher.Remove(watcher);
            }
        }

        public void Clear() {
            mListWatcher.Clear();
        }
    }
}
