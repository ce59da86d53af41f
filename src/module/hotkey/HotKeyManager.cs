/*
 * Process-wide registry that maps a view object to its key-to-action table and runs the matching
 * action when that view reports a key press. handle also applies a fuse shared by every view. A
 * letter key that is not a hotkey marks the event handled and blocks all keys for the next 1000
 * timestamp units, and each blocked key pushes the window further out.
 */
using weltator.util;
using System;
using System.Windows.Input;
using System.Windows;

namespace weltator.module.hotkey
{
    public class HotKeyManager
    {

        private static HotKeyManager sInstance;

        private readonly Map<object, Map<Key, Action>> mMap;

        /// <summary>
        /// Timestamp until which keys are swallowed; 0 means no window has been opened.
        /// </summary>
        private long FusingTime = 0;

        private HotKeyManager()
        {
            this.mMap = new Map<object, Map<Key, Action>>();
        }

        public static HotKeyManager Get()
        {
            return sInstance ?? (sInstance = new HotKeyManager());
        }

        /// <summary>
        /// 处理按键事件，此方法会处理已经注册的按键
        /// </summary>
        /// <param name="owner">触发按键事件的视图</param>
        /// <param name="e">传递的KeyEventArgs参数</param>
        /// <returns>如果事件被处理返回true、否则返回false</returns>
        public bool handle(object owner, KeyEventArgs e, bool enableHotKeyFuse = true)
        {
            // Events already handled elsewhere, and views with nothing registered, are left alone
            // and report false.
            if (e.Handled || !this.mMap.ContainsKey(owner)) return false;
            Key key = e.Key;
            Map<Key, Action> ownerMap = this.mMap.Get(owner);
            bool isHotKey = ownerMap != null && ownerMap.ContainsKey(key);
            if (enableHotKeyFuse)
            {
                var timestamp = DateUtils.getTimeStamp();
                // Example: a non-hotkey letter at 5000 sets the fuse to 6000. Any key at 5500,
                // even a hotkey, is then swallowed and moves the fuse to 6500.
                if (timestamp < FusingTime)
                {
                    FusingTime = timestamp + 1000L;
                    e.Handled = true;
                    return false;
                }
                else if (!isHotKey && key >= Key.A && key <= Key.Z)//key是字母键，且不是热键
                {
                    //进行熔断一秒，并设置key已经被处理过了
                    FusingTime = timestamp + 1000L;
                    e.Handled=true;
                }
            }
            
            // Reached with the fuse idle, or after a letter has just opened it. A hotkey runs its
            // action and returns true, while a non-hotkey letter still returns false even though
            // its event is marked handled.
            if (isHotKey)
            {
                ownerMap.Get(key)?.Invoke();
                e.Handled = true;
                return true;
            }
            return false;
        }

        public void Register(object owner, Map<Key, Action> actions)
        {
            // A null owner or action table is ignored. A view already registered gets the new keys
            // merged into its table, replacing actions for keys it already had.
            if (owner == null || actions == null) return;
            if (this.mMap.ContainsKey(owner))
            {
                this.mMap.Get(owner).PutAll(actions, KeyAlreadyExistAction.REPLACE);
            }
            else
            {
                this.mMap.Put(owner, actions, KeyAlreadyExistAction.REPLACE);
            }
        }

        public void unRegister(object owner)
        {
            if (this.mMap.ContainsKey(owner)) this.mMap.Remove(owner);
        }
    }
}
