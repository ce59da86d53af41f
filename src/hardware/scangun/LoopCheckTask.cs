/*
 * Collects characters that arrive in a burst and returns them as one string once the burst ends.
 * Append adds trimmed text under a lock, and Reset marks the task active and starts Go
 * asynchronously. Go polls the buffer every 50 ms until a newline arrives or the content has not
 * changed for the interval, then returns the text and clears the buffer.
 */
using System;
using System.Text;
using weltator.module.runnable.task;

namespace weltator.hardware.scangun
{
    public class LoopCheckTask : BaseTask<string>
    {
        private readonly StringBuilder mStringBuilder;

        private bool mIsActive { get; set; }
        public bool Canceled;
        /// <summary>
        /// Quiet time in milliseconds that ends a burst; SetInterval changes it, and Go uses the
        /// new value at its next comparison.
        /// </summary>
        private int mInterval = 300;//默认300ms

        public LoopCheckTask()
        {
            mStringBuilder = new StringBuilder();
        }

        protected override string Go()
        {
            string old_content = "";

            DateTime lastCheck = DateTime.Now;
            while (mIsActive) {

                if (Canceled)//取消检测
                {
                    Error("键盘轮询已取消", "1");
                }

                // Example with 300 ms: characters arriving every 20 ms keep moving lastCheck
                // forward, but once 300 ms pass with the same content, the loop stops.
                if (lastCheck.AddMilliseconds(mInterval) < DateTime.Now)
                {
                    //持续多久时间无动静 判断结束分割
                    break;
                }
                Sleep(50);

                lock (this)
                {
                    var newContent = mStringBuilder.ToString();
                    //内容变化检测
                    if (!newContent.Equals(old_content))
                    {
                        lastCheck = DateTime.Now;
                        old_content = newContent;
                    }
                }
            }

            mIsActive = false;
            // Takes what arrived after the last check and clears the buffer under the same lock, so
            // the next Reset starts empty and no character is lost in between.
            lock (this)
            {
                old_content = mStringBuilder.ToString();
                mStringBuilder.Clear();
            }
            return old_content;
        }

        public void Append(string code)
        {
            // A newline or carriage return clears the active flag, so Go leaves its loop at the
            // next check without waiting for the rest of the quiet interval.
            if (code.Contains("\n") || code.Contains("\r"))
            {
                mIsActive = false;
            }
            lock (this)
            {
                mStringBuilder.Append(code.Trim());
            }
        }

        public bool Active()
        {
            return mIsActive;
        }

        public void Reset()
        {
            mIsActive = true;
            ExecAsync();
        }

        public void SetInterval(int interval)
        {
            mInterval = interval;
        }
    }
}
