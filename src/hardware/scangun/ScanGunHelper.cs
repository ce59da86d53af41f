/*
 * Routes WPF text input into one LoopCheckTask and reports each finished burst to the listener as
 * (text, true). Analysis runs under a lock and drops empty text and any input whose device string
 * is exactly "Win32KeyboardDevice". It starts a new polling run when none is active, then appends
 * the text. Cancel stops both the helper and its task.
 */
using System;
using weltator.module.runnable.task.result;

namespace weltator.hardware.scangun
{
    public class ScanGunHelper
    {
        private Action<string, bool> mListener;
        private LoopCheckTask mTaskLoopCheck;
        private bool Canceled = false;
        private int _interval = 300;

        public ScanGunHelper()
        {

        }

        public void Analysis(System.Windows.Input.TextCompositionEventArgs eventArgs)
        {
            lock (this)
            {
                if (Canceled) { return; }
                System.Windows.Input.InputDevice inputDevice = eventArgs.Device;
                if (inputDevice.ToString().Equals("Win32KeyboardDevice")) return;
                var text = eventArgs.Text;

                if (string.IsNullOrEmpty(text)) return;

                // The task is created on the first accepted input and then reused; its done action
                // calls the listener only for a successful result.
                if (mTaskLoopCheck == null) {
                    mTaskLoopCheck = new LoopCheckTask();
                    mTaskLoopCheck.SetInterval(_interval);
                    mTaskLoopCheck.SetDoneAction(
                        (TaskResult<string> res)=>
                        {
                            if (res.IsSucceed)
                            {
                                mListener?.Invoke(res.Data,true);
                            }
                        }
                    );
                }

                if (!mTaskLoopCheck.Active()) mTaskLoopCheck.Reset();
                mTaskLoopCheck.Append(text);
            }
        }

        public void Cancel()
        {
            Canceled = true;
            if (mTaskLoopCheck != null) {
                mTaskLoopCheck.Canceled = true;
            }
        }

        /// <summary>
        /// Stored for a task created later and also applied to an existing one.
        /// </summary>
        public void SetInterval(int interval)
        {
            _interval = interval;
            mTaskLoopCheck?.SetInterval(interval);
        }

        public void SetListener(Action<string, bool> listener)
        {
            mListener = listener;
        }
    }
    
}
