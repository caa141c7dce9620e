using System;
using System.Collections.Generic;
using SydaTia.Models.Response;
using SydaTia.Service;
using SydaTia.ServiceLogic;

namespace SydaTia
{
    /// <summary>
    /// Single calls of the meeting cloud used by the windows directly.
    /// </summary>
    public static class RalbeVikWebAPI
    {
        /// <summary>
        /// The name and head picture of the IM account that sent a call, or null.
        /// </summary>
        public static ImUserNameModel GetImUserName(string senderId)
        {
            using (var service = new BaseService<ResultWithData<ImUserNameModel>>("appapi/getImUserName"))
            {
                var result = service.GetData(CloudRequest.Signed(new { ImAccount = senderId }));
                return result.HandleResult() ? result.Data : null;
            }
        }

        /// <summary>
        /// How many concurrent parties are still free for a meeting at that time, not counting the
        /// meeting being changed (excludeMeetingNumber, may be null).
        /// </summary>
        public static int GetLeftConcurrentCount(DateTime startTime, int durationMinutes, int startAheadMinutes, string excludeMeetingNumber)
        {
            using (var service = new BaseService<ResultWithData<int>>("appapi/getLeftConcurrentCount"))
            {
                var result = service.GetData(CloudRequest.Signed(new
                {
                    StartTime = startTime,
                    Duration = durationMinutes,
                    SpanStartAhead = startAheadMinutes,
                    ExcludeMeetingNumber = excludeMeetingNumber
                }));
                return result.HandleResult() ? result.Data : 0;
            }
        }

        /// <summary>
        /// Whether the site signs users in with its Active Directory; on no, message may say why.
        /// </summary>
        public static bool CheckSiteSupportADLogin(string siteSign, out string message)
        {
            using (var service = new BaseService<SimpleResult>("clientapi/checkSiteSupportADLogin"))
            {
                var result = service.GetData(new { SiteSign = siteSign });
                message = result.HandleResult() ? string.Empty : result.Message;
                return result.HandleResult();
            }
        }

        /// <summary>
        /// The account's contacts, who can be called into meetings over IM.
        /// </summary>
        public static List<ContactModel> GetContacts()
        {
            using (var service = new BaseService<ResultWithData<List<ContactModel>>>("appapi/getContacts"))
            {
                var result = service.GetData(CloudRequest.Signed(new { }));
                return result.HandleResult() && result.Data != null ? result.Data : new List<ContactModel>();
            }
        }

        /// <summary>
        /// Records the contacts invited to the meeting, as GetMeetingHaveInvitedContacts gives them.
        /// </summary>
        public static bool SaveMeetingInvitedContacts(uint virtualMeetingId, List<string> imAccounts)
        {
            using (var service = new BaseService<SimpleResult>("appapi/saveMeetingInvitedContacts"))
            {
                return service.PostData(CloudRequest.Signed(new { VirtualConfId = virtualMeetingId, ImAccounts = imAccounts })).HandleResult();
            }
        }

        /// <summary>
        /// The IM accounts of the contacts already invited to the meeting.
        /// </summary>
        public static List<string> GetMeetingHaveInvitedContacts(uint virtualMeetingId)
        {
            using (var service = new BaseService<ResultWithData<List<string>>>("appapi/getMeetingInvitedContacts"))
            {
                var result = service.GetData(CloudRequest.Signed(new { VirtualConfId = virtualMeetingId }));
                return result.HandleResult() && result.Data != null ? result.Data : new List<string>();
            }
        }
    }
}
