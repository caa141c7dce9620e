/*
 * Models that the meeting cloud's JSON answers are read into. SimpleResult carries the status and
 * message every answer has, ResultWithData<T> adds the payload and PagedResult<T> a page of items
 * with the page count, so a call's answer type is built by nesting them, e.g.
 * ResultWithData<List<MeetingDataModel>>. The remaining classes and enums are the payloads:
 * versions, the signed-in account, meetings and their settings, rooms, invitation texts, room
 * terminals and IM names. Apart from HandleResult they hold only data.
 */
using System;
using System.Collections.Generic;

namespace SydaTia.Models.Response
{
    /// <summary>
    /// Every answer of the meeting cloud: a status code, "100" for success, and a message.
    /// </summary>
    public class SimpleResult
    {
        public const string SuccessStatus = "100";

        public string Status { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// True only when Status equals "100" exactly, as an ordinal match; "206", " 100" or a
        /// missing (null) status give false, and the calling methods then fall back to null, an
        /// empty list or false.
        /// </summary>
        public bool HandleResult()
        {
            return Status == SuccessStatus;
        }
    }

    public class ResultWithData<T> : SimpleResult
    {
        public T Data { get; set; }
    }

    /// <summary>
    /// Data holds one page of items, and TotalPage is the number of pages the cloud counted for the
    /// query.
    /// </summary>
    public class PagedResult<T> : ResultWithData<List<T>>
    {
        public int TotalPage { get; set; }
    }

    public class DataModel
    {
    }

    public class ImageDataModel
    {
        public string ImgFile { get; set; }
    }

    public class CheckingVerstionResult : ResultWithData<VersionDataModel>
    {
        /// <summary>
        /// True when the cloud knows a version to offer.
        /// </summary>
        public bool Result { get; set; }
    }

    public class VersionDataModel
    {
        public string NewVersionId { get; set; }

        public string UpdateMessage { get; set; }

        public string UpdateMessageEN { get; set; }

        public string UpdateUrl { get; set; }
    }

    /// <summary>
    /// The account as the login answer describes it.
    /// </summary>
    public class LoginDataModel
    {
        public string NickName { get; set; }

        public string SiteUrl { get; set; }

        public int AccountType { get; set; }

        public string DepartmentId { get; set; }

        public string HeadPicture { get; set; }

        public string PrivateMeetingNumber { get; set; }

        public int PrivateMeetingRoomCapacity { get; set; }

        public int MeetingMaxCapacity { get; set; }

        public bool SupportLiveStreaming { get; set; }

        public bool SupportIM { get; set; }

        public string IMAppKey { get; set; }

        public string IMAccount { get; set; }

        public string IMToken { get; set; }

        public bool PasswordNotChanged { get; set; }
    }

    /// <summary>
    /// The state of a scheduled meeting.
    /// </summary>
    public enum ConfStatus
    {
        /// <summary>
        /// These numbers travel as they are: a ConfStatus passed as a request field is sent as "0",
        /// "1" or "2".
        /// </summary>
        Success = 0,
        Progressing = 1,
        Ended = 2
    }

    public enum OptionJbhStatus
    {
        No = 0,
        Yes = 1
    }

    public enum OptionVideoHostStatus
    {
        /// <summary>
        /// Yes is 1 and No is 2 here, unlike OptionJbhStatus, so a value the answer leaves out
        /// reads as 0, which is neither.
        /// </summary>
        Yes = 1,
        No = 2
    }

    public enum OptionVideoParticipantsStatus
    {
        Yes = 1,
        No = 2
    }

    /// <summary>
    /// One meeting's settings; ConfType 2 is a recurring meeting.
    /// </summary>
    public class ConfigDataModel
    {
        public ConfStatus ConfStatus { get; set; }

        public string MeetingName { get; set; }

        public string HostKey { get; set; }

        public string MeetingNumber { get; set; }

        public string WatchUrl { get; set; }

        public OptionJbhStatus OptionJbh { get; set; }

        /// <summary>
        /// The lower-case names still match the answer's fields, because the JSON reader matches
        /// property names regardless of case.
        /// </summary>
        public OptionVideoHostStatus optionVideoHost { get; set; }

        public OptionVideoParticipantsStatus optionVideoParticipants { get; set; }

        public DateTime StartTime { get; set; }

        public int Duration { get; set; }

        public int ConfType { get; set; }

        public int SpanStartAhead { get; set; }

        /// <summary>
        /// Nullable, so an answer that omits these fields or sends null stays distinguishable from
        /// a real 0.
        /// </summary>
        public int? ConfNumParties { get; set; }

        public uint? VirtualConfId { get; set; }
    }

    /// <summary>
    /// A meeting in the account's list; Duration and BeforeTime are minutes, BeInvited 0 is the
    /// account's own meeting.
    /// </summary>
    public class MeetingDataModel
    {
        public DateTime StartTime { get; set; }

        public int Duration { get; set; }

        public int BeforeTime { get; set; }

        public string MeetingNumber { get; set; }

        public int ConfType { get; set; }

        public string ConfName { get; set; }

        public string HostName { get; set; }

        /// <summary>
        /// StartConference falls back to these two values when the start answer leaves its own out.
        /// </summary>
        public string TToken { get; set; }

        public string TUserID { get; set; }

        public int BeInvited { get; set; }

        /// <summary>
        /// Not nullable here, unlike ConfigDataModel.VirtualConfId, so a missing value reads as 0.
        /// </summary>
        public uint VirtualConfId { get; set; }

        public string Password { get; set; }

        public uint MeetingCapacity { get; set; }
    }

    /// <summary>
    /// A meeting held in a room; Duration and BeforeTime are minutes.
    /// </summary>
    public class RoomConfDataModel
    {
        public DateTime StartTime { get; set; }

        public int Duration { get; set; }

        public int BeforeTime { get; set; }

        public string ConfName { get; set; }
    }

    public class RoomBasicDataModel
    {
        public string RoomId { get; set; }

        public string RoomName { get; set; }

        public int RoomParties { get; set; }
    }

    public class RoomBasicMeetingListDataModel : RoomBasicDataModel
    {
        public List<RoomConfDataModel> Meetings { get; set; }
    }

    public class RoomCapacityModel
    {
        public int Capacity { get; set; }

        public int AvailableCount { get; set; }
    }

    public class MeetingWithoutLoginModel
    {
        /// <summary>
        /// Nullable: an answer without a start time leaves it null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? StartTime { get; set; }

        public string Content { get; set; }

        public string JoinUrl { get; set; }
    }

    public class EmailInfoDataModel
    {
        public string Content { get; set; }

        public string Address { get; set; }
    }

    /// <summary>
    /// A room terminal that can be invited into a meeting.
    /// </summary>
    public class RoomsProTerminalModel
    {
        public string TerminalName { get; set; }

        public string RegistrationCode { get; set; }
    }

    public class ImUserNameModel
    {
        public string NickName { get; set; }

        public string ImgFile { get; set; }
    }

    public class MeetingHistoryItem
    {
        public string MeetingID { get; set; }
    }
}
