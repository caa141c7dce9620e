using System;
using System.Media;
using System.Windows;

namespace SydaTia
{
    /// <summary>
    /// The ringtone of an incoming meeting call, played over and over until stopped.
    /// </summary>
    public static class MeetingCallRingtone
    {
        private static SoundPlayer player;

        public static void Play()
        {
            if (player == null)
            {
                player = new SoundPlayer(Application.GetResourceStream(new Uri("pack://application:,,,/sounds/ringtone.wav")).Stream);
            }
            player.PlayLooping();
        }

        public static void Stop()
        {
            if (player != null)
            {
                player.Stop();
            }
        }
    }
}
