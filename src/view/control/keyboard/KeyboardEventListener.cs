namespace weltator.view.control.keyboard
{
    /// <summary>
    /// What the keys of KeyboardControlForNumber report to the view that shows it.
    /// </summary>
    public interface KeyboardEventListener
    {
        void OnClickNum(string num);

        void OnClickDot();

        void OnClickBackspace();

        void OnClickFunctionButton();

        void OnClickConfirm();
    }
}
