/*
 * Speaks a text aloud through the Windows speech synthesizer at full volume, using the first
 * installed voice for the culture of the current input language.
 */
using System.Globalization;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows.Forms;

using weltator.util;

namespace weltator.module.runnable.task
{
    /// <summary>
    /// 语音播报任务
    /// </summary>
    public class VoiceBroadcastTask : BaseTask<int>
    {
        /// <summary>
        /// 文本
        /// </summary>
        private string text;

        /// <summary>
        /// VoiceBroadcastTask构造方法
        /// </summary>
        /// <param name="value">文本</param>
        public VoiceBroadcastTask(string value = null)
        {
            text = value;
        }

        /// <summary>
        /// 执行任务
        /// </summary>
        /// <returns>无用参数，恒为0</returns>
        protected override int Go()
        {
            SpeechSynthesizer synthesizer = new SpeechSynthesizer { Volume = 100 };
            CultureInfo culture = InputLanguage.CurrentInputLanguage.Culture;
            var installedVoice = synthesizer.GetInstalledVoices(culture).FirstOrDefault();
            // With no voice for that culture, the default voice is kept and the given text is
            // replaced by a fixed message.
            if (installedVoice == null)
            {
                text = "未知的操作";
            }
            else
            {
                synthesizer.SelectVoice(installedVoice.VoiceInfo.Name);
            }
            // Speech errors are logged rather than passed on, and the synthesizer is disposed in
            // every case, so the task result is always 0.
            try
            {
                synthesizer.Speak(text);
            }
            catch (System.Exception e)
            {
                LogHelper.Error(e, "播报异常");
            }
            finally
            {
                synthesizer.Dispose();
            }
            return 0;
        }
    }
}
