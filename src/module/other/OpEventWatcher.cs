/*
 * Callbacks for opening the pay or settings dialog and for member keyword searches.
 */
namespace weltator.module.other
{
    public interface OpEventWatcher
    {
        void OnOpenPayDialog();

        void OnOpenSettingDialog();

        void OnSearchMember(string keyword);
    }
}
