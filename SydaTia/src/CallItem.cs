/*
 * Holds one call's IM account, session, meeting ID, meeting password and current CallStatus
 * together.
 */
using SydaTia.Models.Response;

namespace SydaTia
{
    struct CallItem
    {
        public string ImAccid { get; set; }
        public string SessionID { get; set; }
        public string MeetingID { get; set; }
        public string MeetingPswd { get; set; }

        public CallStatus Status { get; set; }
    }
}
