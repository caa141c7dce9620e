namespace SydaTia.Models.Response
{
    /// <summary>
    /// The state of one contact called into a meeting.
    /// </summary>
    public enum CallStatus
    {
        Calling,
        Undelivered,
        Accepted,
        Rejected
    }

    public enum MeetingCallCommandType
    {
        Call,
        Accept,
        Reject
    }

    /// <summary>
    /// What one IM account sends another to call it into a meeting, and the answer sent back with
    /// the same SessionID.
    /// </summary>
    public class MeetingCallCommand
    {
        public MeetingCallCommandType Command { get; set; }

        public string SessionID { get; set; }

        public string SenderID { get; set; }

        public string MeetingID { get; set; }

        public string MeetingPswd { get; set; }
    }

    /// <summary>
    /// A contact of the account in the meeting cloud.
    /// </summary>
    public class ContactModel
    {
        public string ImAccount { get; set; }

        public string NickName { get; set; }

        public string DepartmentName { get; set; }
    }
}
