/*
 * Wraps the meeting cloud calls for meetings and rooms, the join and start steps handed to the
 * meeting engine, and the list of meeting numbers kept on this computer. Most cloud calls build a
 * signed request with CloudRequest.Signed, send it through a BaseService<T> disposed right after,
 * and check the answer with HandleResult. On a refusal most lists come back empty, the room
 * terminal lists and single items null, and actions false, while transport failures reach the
 * caller as the exceptions BaseService<T> throws. Reservation and modification share one field
 * set, AppointmentFields, and differ only in the path. Starting a meeting first asks the cloud for
 * the start data and then hands it to App.StartMeeting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SydaTia.Models.Response;
using SydaTia.Service;
using SydaTia.ViewModels;

namespace SydaTia.ServiceLogic
{
    /// <summary>
    /// The account's meetings in the meeting cloud, the meetings run through the engine, and the
    /// meeting numbers joined on this computer.
    /// </summary>
    public class ConferenceService : BaseService
    {
        public ConferenceService()
        {
            // Runs before any other member of the instance can be called.
            Bootstrap.Initialize();
        }

        #region Meetings of the account
        /// <summary>
        /// The account's meetings in the time range, with the meetings it is invited to when asked.
        /// </summary>
        public List<MeetingDataModel> GetConfsByLoginNameAndTime(DateTime startTime, DateTime endTime, bool includeInvited)
        {
            using (var service = new BaseService<ResultWithData<List<MeetingDataModel>>>("appapi/getConfsByLoginNameAndTime"))
            {
                var result = service.GetData(CloudRequest.Signed(new { StartTime = startTime, EndTime = endTime, IncludeInvited = includeInvited }));
                // A refusal or a missing list gives an empty list, so callers can iterate without
                // a null check.
                return result.HandleResult() && result.Data != null ? result.Data : new List<MeetingDataModel>();
            }
        }

        public ConfigDataModel GetConfBymeetingNumber(string meetingNumber)
        {
            using (var service = new BaseService<ResultWithData<ConfigDataModel>>("appapi/getConfByMeetingNumber"))
            {
                var result = service.GetData(CloudRequest.Signed(new { MeetingNumber = meetingNumber }));
                // Null whenever the status isn't "100".
                return result.HandleResult() ? result.Data : null;
            }
        }

        public bool ShareUserConfReservation(AppointmentDetails details, ref string meetingNumber, out string message)
        {
            // Same fields as ConfReservation; only the cloud path differs.
            return Reserve("appapi/shareConfReservation", details, ref meetingNumber, out message);
        }

        public bool ConfReservation(AppointmentDetails details, ref string meetingNumber, out string message)
        {
            return Reserve("appapi/confReservation", details, ref meetingNumber, out message);
        }

        public bool ShareconfModify(AppointmentDetails details)
        {
            string message;
            // The status code is discarded, so callers learn only success or failure.
            return Modify("appapi/shareConfModify", details, out message);
        }

        public bool ConfModify(AppointmentDetails details)
        {
            string message;
            return Modify("appapi/confModify", details, out message);
        }

        public bool ModifyConcurrentModeMeeting(AppointmentDetails details, out string message)
        {
            return Modify("appapi/concurrentConfModify", details, out message);
        }

        /// <summary>
        /// The message is the cloud's status code, which the form tells the user about.
        /// </summary>
        private bool Reserve(string path, AppointmentDetails details, ref string meetingNumber, out string message)
        {
            using (var service = new BaseService<ResultWithData<string>>(path))
            {
                var result = service.PostData(CloudRequest.Signed(AppointmentFields(details)));
                // message receives the status code, not the cloud's text, whatever the outcome,
                // e.g. "100" on success.
                message = result.Status;
                if (result.HandleResult())
                {
                    // meetingNumber is left as the caller passed it when the reservation fails.
                    meetingNumber = result.Data;
                    return true;
                }
                return false;
            }
        }

        private bool Modify(string path, AppointmentDetails details, out string message)
        {
            using (var service = new BaseService<SimpleResult>(path))
            {
                var result = service.PostData(CloudRequest.Signed(AppointmentFields(details)));
                // As in Reserve, message is the status code.
                message = result.Status;
                return result.HandleResult();
            }
        }

        /// <summary>
        /// ConfType 2 is a recurring meeting, 1 a single one; times are local to the time zone sent.
        /// </summary>
        private static object AppointmentFields(AppointmentDetails details)
        {
            // Duration is sent as whole minutes, truncated: 1 h 30 min 40 s gives 90. Null fields
            // such as a missing ConfNumParties are dropped when sent, and StartTime goes as
            // yyyy-MM-dd HH:mm:ss.
            return new
            {
                details.MeetingNumber,
                details.ConfName,
                details.HostKey,
                details.StartTime,
                Duration = (int)details.Duration.TotalMinutes,
                details.OptionJbh,
                details.OptionVideoHost,
                details.OptionVideoParticipants,
                ConfType = details.IsCycle ? 2 : 1,
                details.SpanStartAhead,
                details.ConfNumParties,
                details.LiveStreamingFeature,
                TimeZone = TimeZoneInfo.Local.Id
            };
        }

        /// <summary>
        /// The cloud's answer: "100" cancelled, "206" the meeting is live.
        /// </summary>
        public string CancelConf(string meetingNumber)
        {
            using (var service = new BaseService<SimpleResult>("appapi/cancelConf"))
            {
                // Returns the raw status, so the caller can tell a live meeting ("206") from other
                // refusals.
                return service.PostData(CloudRequest.Signed(new { MeetingNumber = meetingNumber })).Status;
            }
        }
        #endregion

        #region Rooms
        public List<RoomConfDataModel> GetRoomConfs(string roomId, DateTime date)
        {
            using (var service = new BaseService<ResultWithData<List<RoomConfDataModel>>>("appapi/getRoomConfs"))
            {
                // Only the day is sent: 14:30 on a day goes as that day's 00:00:00.
                var result = service.GetData(CloudRequest.Signed(new { RoomId = roomId, Date = date.Date }));
                return result.HandleResult() && result.Data != null ? result.Data : new List<RoomConfDataModel>();
            }
        }

        /// <summary>
        /// For each room size of the site, how many rooms are free for the meeting asked about.
        /// </summary>
        public List<RoomCapacityModel> GetMeetingRoomsAvailability(DateTime startTime, int durationMinutes, int startAheadMinutes)
        {
            using (var service = new BaseService<ResultWithData<List<RoomCapacityModel>>>("appapi/getMeetingRoomsAvailability"))
            {
                var result = service.GetData(CloudRequest.Signed(new { StartTime = startTime, Duration = durationMinutes, SpanStartAhead = startAheadMinutes }));
                return result.HandleResult() && result.Data != null ? result.Data : new List<RoomCapacityModel>();
            }
        }

        public PagedResult<RoomBasicMeetingListDataModel> GetAllConfsByRoomInSite(DateTime startTime, DateTime endTime, int page, int pageSize)
        {
            using (var service = new BaseService<PagedResult<RoomBasicMeetingListDataModel>>("appapi/getAllConfsByRoomInSite"))
            {
                var result = service.GetData(CloudRequest.Signed(new { StartTime = startTime, EndTime = endTime, Page = page, PageSize = pageSize }));
                // The whole result is returned even on a refusal, with Data replaced by an empty
                // list, so Status, Message and TotalPage stay readable.
                if (!result.HandleResult() || result.Data == null)
                {
                    result.Data = new List<RoomBasicMeetingListDataModel>();
                }
                return result;
            }
        }

        public List<RoomsProTerminalModel> GetInvitedRoomsForMeeting(string meetingNumber)
        {
            return GetRoomsPro("appapi/getInvitedRoomsPro", meetingNumber);
        }

        public List<RoomsProTerminalModel> GetAvailableRoomsForMeeting(string meetingNumber)
        {
            return GetRoomsPro("appapi/getAvailableRoomsPro", meetingNumber);
        }

        private List<RoomsProTerminalModel> GetRoomsPro(string path, string meetingNumber)
        {
            using (var service = new BaseService<ResultWithData<List<RoomsProTerminalModel>>>(path))
            {
                var result = service.GetData(CloudRequest.Signed(new { MeetingNumber = meetingNumber }));
                // Unlike most list calls here, a refusal gives null, not an empty list, so callers
                // must check for null.
                return result.HandleResult() ? result.Data : null;
            }
        }

        public bool InviteRoomsPro(string meetingNumber, List<string> registrationCodes)
        {
            // The registration codes go as one comma-separated parameter.
            return PostMeetingCall("appapi/inviteRoomsPro", new { MeetingNumber = meetingNumber, RegistrationCodes = registrationCodes });
        }

        public bool CancelRoomsProInvitation(string meetingNumber, List<string> registrationCodes)
        {
            return PostMeetingCall("appapi/cancelRoomsProInvitation", new { MeetingNumber = meetingNumber, RegistrationCodes = registrationCodes });
        }
        #endregion

        #region Invitations
        /// <summary>
        /// The text message the cloud sends for the meeting, or "" when it has none.
        /// </summary>
        public string SMSInfo(string meetingNumber, string language)
        {
            using (var service = new BaseService<ResultWithData<string>>("appapi/smsInfo"))
            {
                var result = service.GetData(CloudRequest.Signed(new { MeetingNumber = meetingNumber, Lang = language }));
                // A refusal and a null text both give "".
                return result.HandleResult() ? result.Data ?? "" : "";
            }
        }

        public bool SendMSM(string meetingNumber, string language, Models.Response.ConfStatus confStatus, List<string> phones)
        {
            // confStatus is sent as its number and the phones as one comma-joined value.
            return PostMeetingCall("appapi/sendSMS", new { MeetingNumber = meetingNumber, Lang = language, ConfStatus = confStatus, Phones = phones });
        }

        /// <summary>
        /// The invitation e-mail's text, and in address where to meet (the join link).
        /// </summary>
        public string EmailInfo(string meetingNumber, string language, out string address, bool html)
        {
            using (var service = new BaseService<ResultWithData<EmailInfoDataModel>>("appapi/emailInfo"))
            {
                var result = service.GetData(CloudRequest.Signed(new { MeetingNumber = meetingNumber, Lang = language, Html = html }));
                // On a refusal both the text and the address are "".
                bool found = result.HandleResult() && result.Data != null;
                address = found ? result.Data.Address : "";
                return found ? result.Data.Content : "";
            }
        }

        private bool PostMeetingCall(string path, object fields)
        {
            using (var service = new BaseService<SimpleResult>(path))
            {
                // True only when the status is "100".
                return service.PostData(CloudRequest.Signed(fields)).HandleResult();
            }
        }
        #endregion

        #region Joining and starting
        /// <summary>
        /// Without signing in: whether the meeting can be joined now. On yes the password is its
        /// password, on no the message says why.
        /// </summary>
        public bool QueryCanJoinMeeting(string meetingNumber, ref string message, ref string password)
        {
            using (var service = new BaseService<ResultWithData<string>>("clientapi/queryCanJoinMeeting"))
            {
                // Sent without the account's token, so it works before signing in.
                var result = service.GetData(new { MeetingNumber = meetingNumber });
                if (result.HandleResult())
                {
                    // A meeting without a password gives "" here; message is untouched on success,
                    // and password on failure.
                    password = result.Data ?? "";
                    return true;
                }
                message = result.Message;
                return false;
            }
        }

        public MeetingWithoutLoginModel GetConfByMeetingNumberWithoutLogin(string meetingNumber)
        {
            using (var service = new BaseService<ResultWithData<MeetingWithoutLoginModel>>("clientapi/getConfByMeetingNumber"))
            {
                // Also unsigned; null on a refusal.
                var result = service.GetData(new { MeetingNumber = meetingNumber });
                return result.HandleResult() ? result.Data : null;
            }
        }

        /// <summary>
        /// Joins through the engine: audio by computer right away when autoJoinVoip, the call status
        /// list button shown when showCallStatusList.
        /// </summary>
        public bool JoinConference(string meetingNumber, string name, bool autoJoinVoip, bool showCallStatusList,
            LibsHelper.CallbackDelegateOnMeetingStatusEnd callback, string password)
        {
            // showCallStatusList goes to the engine as 1 or 0, and both settings are applied
            // before App.JoinMeeting is called.
            LibsHelper.SetAutoJoinVOIP(autoJoinVoip);
            LibsHelper.SetCallStatusListButtonVisibility(showCallStatusList ? 1 : 0);
            return App.JoinMeeting(name, meetingNumber, null, null, password, null, callback);
        }

        /// <summary>
        /// Asks the cloud to start the account's meeting and starts it in the engine; a refusal
        /// gives the resource key of what to tell the user.
        /// </summary>
        public bool StartConference(Appointment appointment, ref string resultResourceKey)
        {
            // The cloud's answer supplies the TUserID and TToken needed to start; a refusal stops
            // here with "common_failed".
            MeetingDataModel start = RequestStart("appapi/startConf", appointment.MeetingNumber);
            if (start == null)
            {
                resultResourceKey = "common_failed";
                return false;
            }
            // Values missing from the answer fall back to the appointment's own TUserID and
            // TToken, the display name is App.NickName and the password "". resultResourceKey
            // stays unchanged when the cloud agrees.
            return App.StartMeeting(start.TUserID ?? appointment.TUserID, App.NickName, start.TToken ?? appointment.TToken, appointment.MeetingNumber, "");
        }

        /// <summary>
        /// Starts the exclusive user's own room now.
        /// </summary>
        public bool ExclusiveUserQuickStartConference()
        {
            // Uses the account's PrivateMeetingNumber; unlike StartConference, a refusal throws
            // with the "common_failed" key instead of returning false.
            MeetingDataModel start = RequestStart("appapi/quickStartConf", App.PrivateMeetingNumber);
            if (start == null)
            {
                throw new RalbeVikSerivceBizException("common_failed");
            }
            // There is no fallback here: a null TUserID or TToken in the answer is passed on as it
            // is.
            return App.StartMeeting(start.TUserID, App.NickName, start.TToken, App.PrivateMeetingNumber, "");
        }

        private MeetingDataModel RequestStart(string path, string meetingNumber)
        {
            using (var service = new BaseService<ResultWithData<MeetingDataModel>>(path))
            {
                var result = service.PostData(CloudRequest.Signed(new { MeetingNumber = meetingNumber }));
                // Null on a refusal; network and server failures arrive as exceptions from
                // PostData.
                return result.HandleResult() ? result.Data : null;
            }
        }
        #endregion

        #region Meeting numbers joined here
        /// <summary>
        /// The meeting numbers joined on this computer that begin with the text given, latest first.
        /// </summary>
        public List<MeetingHistoryItem> GetHistoryConferenceIDs(string startWith)
        {
            // A null prefix matches every number; "12" matches "1234" but not "3124". The order is
            // the one MeetingHistory.Load gives.
            return MeetingHistory.Load().MeetingIDs
                .Where(id => id.StartsWith(startWith ?? ""))
                .Select(id => new MeetingHistoryItem { MeetingID = id })
                .ToList();
        }

        public void AddHistoryConferenceID(string meetingNumber, string joinName)
        {
            // Load, change, save: each call reads the stored history afresh, so the change keeps
            // whatever earlier calls saved.
            var history = MeetingHistory.Load();
            history.Add(meetingNumber, joinName);
            history.Save();
        }

        public void ClearMeetingIDHistory()
        {
            var history = MeetingHistory.Load();
            // Clears the meeting numbers of the loaded history, then writes it back.
            history.MeetingIDs.Clear();
            history.Save();
        }
        #endregion

        #region This computer and the engine
        public void DisplaySystemTimeZoneDialog()
        {
            // Opens the Windows Date and Time control panel applet.
            Process.Start("control.exe", "timedate.cpl");
        }

        public void ShowSettingDlg(IntPtr hParent, int top, int left, bool bShow)
        {
            // Passes the parent window, position and flag straight to the engine's shared Meeting
            // instance.
            Meeting.SharedInstance.ShowSettingDlg(hParent, top, left, bShow);
        }
        #endregion
    }
}
