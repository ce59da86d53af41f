/*
 * Lazily created shared bus that passes UI requests on to every registered OpEventWatcher in
 * registration order. The requests are opening the pay dialog, opening the settings dialog and
 * searching for a member.
 */
using weltator.module.other;
using weltator.module.order.model;
using weltator.util;

namespace weltator.module.other
{
    public class OpEventBus : BaseEventBus<OpEventWatcher> {

        private
        static OpEventBus mInstance = null;
        public static OpEventBus Get()
        {
            return mInstance != null ? mInstance : ( mInstance = new OpEventBus());
        }


        public void NotifyOpenPayDialog() {
            // Each notify calls the watchers synchronously on the caller's thread and returns
            // after the last one.
            mListWatcher.ForEach(watcher => { watcher.OnOpenPayDialog();});
        }


        public void NotifySearchMember(string keyword) {
            mListWatcher.ForEach(watcher => { watcher.OnSearchMember(keyword); });
        }


        public void NotifyOpenSettingDialog() {
            mListWatcher.ForEach(watcher => { watcher.OnOpenSettingDialog(); });
        }
    }
}
