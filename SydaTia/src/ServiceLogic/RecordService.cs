using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Media;

namespace SydaTia.ServiceLogic
{
    /// <summary>
    /// The meeting recordings in the engine's fixed recording folder.
    /// </summary>
    public class RecordService : BaseService
    {
        private static MediaPlayer soundPlayer;

        /// <summary>
        /// The folder Meeting.SetFixedRecordingPath gives the engine.
        /// </summary>
        public static string RecordFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Allatia", "RecordFiles"); }
        }

        /// <summary>
        /// Opens the folder with the file selected; throws when it cannot.
        /// </summary>
        public void OpenFolder(string fullName)
        {
            if (!File.Exists(fullName))
            {
                throw new FileNotFoundException("no such recording", fullName);
            }
            Process.Start("explorer.exe", "/select,\"" + fullName + "\"");
        }

        public bool PlayVideo(string fullName)
        {
            if (!File.Exists(fullName))
            {
                return false;
            }
            Process.Start(fullName);
            return true;
        }

        /// <summary>
        /// Plays the recording's sound without its picture.
        /// </summary>
        public bool PlayVoice(string fullName)
        {
            if (!File.Exists(fullName))
            {
                return false;
            }
            if (soundPlayer == null)
            {
                soundPlayer = new MediaPlayer();
            }
            soundPlayer.Stop();
            soundPlayer.Open(new Uri(fullName));
            soundPlayer.Play();
            return true;
        }

        /// <summary>
        /// False where the file is missing.
        /// </summary>
        public bool DeleteRecord(string fullName)
        {
            if (!File.Exists(fullName))
            {
                return false;
            }
            if (soundPlayer != null && soundPlayer.Source != null && soundPlayer.Source.LocalPath == Path.GetFullPath(fullName))
            {
                soundPlayer.Close();
            }
            File.Delete(fullName);
            return true;
        }
    }
}
