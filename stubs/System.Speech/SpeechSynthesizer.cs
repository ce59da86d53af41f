using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;

namespace System.Speech.Synthesis
{
    /// <summary>
    /// Stand-in for System.Speech's SpeechSynthesizer (SAPI), only the members
    /// module/runnable/task/VoiceBroadcastTask.cs calls. Its one voice "speaks" any culture by
    /// appending each text as a line to voice.txt in $WELTATOR_SPOOL_DIR, else the working
    /// directory.
    /// </summary>
    public sealed class SpeechSynthesizer : IDisposable
    {
        private const string FileVoice = "voice.txt";

        public int Volume { get; set; } = 100;

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices(CultureInfo culture)
        {
            return new ReadOnlyCollection<InstalledVoice>(new[] { new InstalledVoice(new VoiceInfo(FileVoice)) });
        }

        public void SelectVoice(string name)
        {
            // The file voice is the only one, so it is always the one selected.
        }

        public void Speak(string textToSpeak)
        {
            var dir = Environment.GetEnvironmentVariable("WELTATOR_SPOOL_DIR");
            File.AppendAllText(Path.Combine(string.IsNullOrEmpty(dir) ? "." : dir, FileVoice),
                textToSpeak + "\n", Encoding.UTF8);
        }

        public void Dispose()
        {
            // The file voice holds nothing open between calls.
        }
    }

    public class InstalledVoice
    {
        internal InstalledVoice(VoiceInfo voiceInfo)
        {
            VoiceInfo = voiceInfo;
        }

        public VoiceInfo VoiceInfo { get; }
    }

    public class VoiceInfo
    {
        internal VoiceInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
