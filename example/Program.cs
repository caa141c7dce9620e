/*
 * Runs the meeting engine once from the command line: initialize it with console callbacks, point
 * recordings at the fixed folder, start a meeting, print invite details, then place and cancel a
 * phone call-out. A RalbeVikSDKException gives exit code 1.
 */
using System;
using SydaTia.Service;

namespace SydaTia.Example
{
    /// <summary>
    /// Uses the service library as a caller would: SydaTia.Example.exe [language] [meeting number].
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// A static field keeps this delegate reachable for the whole run after it is handed to
        /// LibsHelper.
        /// </summary>
        private static readonly LibsHelper.OnInviteCalloutUserStatus PhoneStatus =
            (status, reason) => Console.WriteLine("Phone call-out status: {0} (reason {1})", status, reason);

        private static int Main(string[] args)
        {
            // Missing arguments fall back: none gives en-us and 123456789; one gives that language
            // with the default number.
            string language = args.Length > 0 ? args[0] : "en-us";
            string meetingNo = args.Length > 1 ? args[1] : "123456789";
            var meeting = Meeting.SharedInstance;
            try
            {
                meeting.Initialize(language,
                    (status, reason) => Console.WriteLine("Meeting status: {0} (reason {1})", status, reason),
                    result => Console.WriteLine("Authentication result: {0}", result));
                Console.WriteLine("Engine initialized: {0}", meeting.Initialized);
                meeting.SetFixedRecordingPath();

                meeting.StartMeeting("example-user", Environment.UserName, "example-token", meetingNo, "example-cuid");
                Console.WriteLine("Invite e-mail title: {0}", meeting.GetInviteEmailTitle());
                Console.WriteLine("H.323 addresses: {0}", string.Join(", ", meeting.GetH323Address()));

                // Registered before InviteCallOutUser so that call's status reports can reach the
                // console.
                LibsHelper.SetInviteCallOutUserStatus(PhoneStatus);
                meeting.InviteCallOutUser("86", "13800000000", "Example guest");
                meeting.CancelCallOut();
                return 0;
            }
            catch (RalbeVikSDKException e)
            {
                Console.WriteLine("The engine refused: code {0}", e.Message);
                return 1;
            }
            finally
            {
                // Runs after success, after a caught engine error and when any other exception
                // escapes, so the engine is released on every exit from Main.
                meeting.ReleaseSDK();
            }
        }
    }
}
