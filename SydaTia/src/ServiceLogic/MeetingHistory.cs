/*
 * Keeps a small JSON record, in the user's roaming application data folder, of recently joined
 * meeting numbers and the last join name; callers Load, then Add, then Save the whole object back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SydaTia.ServiceLogic
{
    /// <summary>
    /// The meeting numbers joined on this computer, latest first, and the name last joined with,
    /// in a file of the user's application data.
    /// </summary>
    internal class MeetingHistory
    {
        /// <summary>
        /// The list is trimmed to this many entries, newest first, each time Add runs.
        /// </summary>
        private const int MaxMeetingIDs = 10;

        private static readonly string HistoryFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Allatia", "MeetingHistory.json");

        public string JoinName { get; set; }

        public List<string> MeetingIDs { get; set; }

        public static MeetingHistory Load()
        {
            MeetingHistory history = null;
            try
            {
                if (File.Exists(HistoryFile))
                {
                    history = JsonConvert.DeserializeObject<MeetingHistory>(File.ReadAllText(HistoryFile));
                }
            }
            catch (Exception ex)
            {
                // A missing file is no error; an unreadable or malformed one is logged and
                // replaced below by an empty history, so Load does not throw for read or parse
                // failures.
                NLog.LogManager.GetCurrentClassLogger().Error(ex, "unreadable meeting history");
            }
            // A file holding JSON null also deserializes to null and is covered here.
            history = history ?? new MeetingHistory();
            // JSON without MeetingIDs leaves the list null, and Add needs a list to call Remove
            // and Insert on.
            history.MeetingIDs = history.MeetingIDs ?? new List<string>();
            return history;
        }

        public void Add(string meetingID, string joinName)
        {
            // Removing first keeps a re-joined number from appearing twice: adding "111" to
            // ["222","111"] gives ["111","222"].
            MeetingIDs.Remove(meetingID);
            MeetingIDs.Insert(0, meetingID);
            if (MeetingIDs.Count > MaxMeetingIDs)
            {
                // With 11 entries after the insert, this drops the one at index 10 and leaves the
                // newest 10.
                MeetingIDs.RemoveRange(MaxMeetingIDs, MeetingIDs.Count - MaxMeetingIDs);
            }
            // A null or empty name keeps the previous JoinName rather than clearing it.
            if (!string.IsNullOrEmpty(joinName))
            {
                JoinName = joinName;
            }
        }

        public void Save()
        {
            // CreateDirectory does nothing if the folder exists and creates it on the first save;
            // write failures reach the caller.
            Directory.CreateDirectory(Path.GetDirectoryName(HistoryFile));
            File.WriteAllText(HistoryFile, JsonConvert.SerializeObject(this));
        }
    }
}
