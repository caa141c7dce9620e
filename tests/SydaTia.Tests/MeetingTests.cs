/*
 * Drives the process-wide meeting engine through Meeting.SharedInstance. The constructor gives
 * each test a freshly initialized engine, and Dispose releases it. The tests record what the
 * status, auth, phone and H.323 callbacks report, the codes calls return, and the codes guarded
 * calls throw as RalbeVikSDKException messages. The callback delegates live in fields of the test
 * object, which keeps them reachable for the whole test. Parallel runs are disabled for the
 * assembly because every test shares the one engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using SydaTia.Service;
using Xunit;

// The engine is one per process: tests that drive it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SydaTia.Tests
{
    public class MeetingTests : IDisposable
    {
        /// <summary>
        /// These are the status values the status callback reports and GetMeetingStatus returns in
        /// these tests.
        /// </summary>
        private const int StatusConnecting = 1, StatusInMeeting = 2, StatusEnded = 3;

        private readonly Meeting meeting = Meeting.SharedInstance;
        private readonly List<int> statuses = new List<int>();
        private readonly List<int> authResults = new List<int>();
        private readonly List<int> phoneStatuses = new List<int>();
        /// <summary>
        /// Both the H.323 call-out status callback and the pairing callback write here, so each
        /// test registers just one of them.
        /// </summary>
        private readonly List<int> reported = new List<int>();
        private readonly List<bool> ends = new List<bool>();
        private readonly LibsHelper.OnInviteCalloutUserStatus onPhoneStatus;
        private readonly LibsHelper.OnCalloutStatusNotify onH323Status;
        private readonly LibsHelper.OnParingH323Result onParing;
        private readonly LibsHelper.CallbackDelegateOnMeetingStatusEnd onEnd;

        public MeetingTests()
        {
            onPhoneStatus = (status, reason) => phoneStatuses.Add(status);
            onH323Status = status => reported.Add(status);
            onParing = result => reported.Add(result);
            onEnd = normal => ends.Add(normal);
            // The status and auth callbacks record into this instance's lists.
            meeting.Initialize("en-us", (status, reason) => statuses.Add(status), result => authResults.Add(result));
        }

        public void Dispose()
        {
            // Releasing after each test lets the next constructor initialize from scratch.
            meeting.ReleaseSDK();
        }

        [Fact]
        public void Initialize_AuthenticatesWithTheKeyFromAppSettings()
        {
            Assert.True(meeting.Initialized);
            // With the config's SDKKey, Initialize authenticates at once and reports a single 0.
            Assert.Equal(new[] { 0 }, authResults);
        }

        [Fact]
        public void FailedSetUp_GuardedCallThrowsTheEngineCode_AndReleasedEngineIsRetriedLazily()
        {
            meeting.ReleaseSDK();
            // The new domain has its own statics, so its SharedInstance is separate and sees an
            // empty SDKKey.
            AppSettings.RunWith("SDKKey", "", () =>
            {
                var results = new List<int>();
                var withoutKey = Meeting.SharedInstance;
                withoutKey.Initialize("en-us", null, result => results.Add(result));
                Assert.False(withoutKey.Initialized);
                // Without a key the engine stays uninitialized, and a guarded call throws with
                // message 1; by then the auth callback has received 1 twice.
                Assert.Equal("1", Assert.Throws<RalbeVikSDKException>(() => withoutKey.GetH323Password()).Message);
                Assert.Equal(new[] { 1, 1 }, results);
                withoutKey.ReleaseSDK();
            });
            // Back here the engine reads as released, but a guarded call sets it up again on
            // demand and then returns an empty password.
            Assert.False(meeting.Initialized);
            Assert.Equal("", meeting.GetH323Password());
            Assert.True(meeting.Initialized);
        }

        [Fact]
        public void StartAndJoin_MoveTheStatus_AndReleaseEndsTheMeeting()
        {
            Assert.True(meeting.StartMeeting("u1", "Alice", "token", "123456", "c1"));
            // Starting a meeting reports connecting and then in-meeting, in that order.
            Assert.Equal(new[] { StatusConnecting, StatusInMeeting }, statuses);
            Assert.Equal(StatusInMeeting, meeting.GetMeetingStatus());
            meeting.ReleaseSDK();

            meeting.Initialize("zh-cn", null);
            // Cleared so the assertion below sees only the join's transitions.
            statuses.Clear();
            Assert.True(meeting.JoinMeeting("Bob", "654321", "u2", "token", "pw", null, onEnd));
            meeting.ReleaseSDK();
            // Releasing during a joined meeting ends it: the status callback gets StatusEnded and
            // the end callback gets true.
            Assert.Equal(new[] { StatusConnecting, StatusInMeeting, StatusEnded }, statuses);
            Assert.Equal(new[] { true }, ends);
        }

        [Fact]
        public void RefusedStartOrJoin_ThrowsTheEngineCode()
        {
            // An empty meeting number is refused, with 3 as the exception message.
            Assert.Equal("3", Assert.Throws<RalbeVikSDKException>(() => meeting.StartMeeting("u1", "Alice", "token", "", "c1")).Message);
            meeting.StartMeeting("u1", "Alice", "token", "123456", "c1");
            // Joining while a started meeting is running is refused with 15.
            Assert.Equal("15", Assert.Throws<RalbeVikSDKException>(() => meeting.JoinMeeting("Bob", "654321", "u2", "token")).Message);
        }

        [Fact]
        public void SetFixedRecordingPath_CreatesTheFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Broadconch", "RecordFiles");
            // Only an existing empty folder is deleted, so recordings already there stay, and the
            // call must create the folder again.
            if (Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
            {
                Directory.Delete(folder);
            }
            meeting.SetFixedRecordingPath();
            Assert.True(Directory.Exists(folder));
        }

        [Fact]
        public void SettingsDialogPairingCodeAndInviteEmail_NameTheCurrentMeeting()
        {
            meeting.ShowSettingDlg(IntPtr.Zero, 10, 10, true);
            // The settings dialog call does not throw, while a pairing code sent before any
            // meeting is refused with 2.
            Assert.Equal("2", Assert.Throws<RalbeVikSDKException>(() => meeting.SendMeetingParingCode(123456, "8888")).Message);
            LibsHelper.SetParingH323ResultFunc(onParing);
            meeting.StartMeeting("u1", "Alice", "token", "123456", "c1");
            meeting.SendMeetingParingCode(123456, "8888");
            meeting.SendMeetingParingCode(999, "8888");
            // The matching meeting number reports 1 and another number reports 2 through the
            // pairing callback.
            Assert.Equal(new[] { 1, 2 }, reported);
            Assert.EndsWith(" meeting invitation: 123456", meeting.GetInviteEmailTitle());
            Assert.Contains("Meeting number: 123456", meeting.GetInviteEmailTeamplate());
            Assert.StartsWith("Alice invites you", meeting.GetInviteEmailTeamplate());
        }

        [Fact]
        public void PhoneCallOut_CancelsTheRunningCallFirst_AndCallMeHangsUp()
        {
            meeting.StartMeeting("u1", "Alice", "token", "123456", "c1");
            LibsHelper.SetInviteCallOutUserStatus(onPhoneStatus);
            meeting.InviteCallOutUser("86", "13800000000", "Carol");
            meeting.InviteCallOutUser("86", "13900000000", "Dave");
            meeting.CancelCallOut();
            // Inviting a second number ends the running call before starting the next, so the
            // sequence 1, 2, 6, 7 occurs twice, the second time ended by CancelCallOut.
            Assert.Equal(new[] { 1, 2, 6, 7, 1, 2, 6, 7 }, phoneStatuses);
            // With no call left, this cancel is guarded and throws 2, unlike the H.323 cancel
            // below, which returns it.
            Assert.Equal("2", Assert.Throws<RalbeVikSDKException>(() => meeting.CancelCallOut()).Message);

            meeting.CallMe("86", "13700000000");
            meeting.Hangup();
            Assert.Equal("2", Assert.Throws<RalbeVikSDKException>(() => meeting.Hangup()).Message);
            // An empty phone number is refused with 3, like the empty meeting number above.
            Assert.Equal("3", Assert.Throws<RalbeVikSDKException>(() => meeting.CallMe("86", "")).Message);
        }

        [Fact]
        public void H323_CallOutAndCancelReturnTheEngineCode_AddressesAndPassword()
        {
            meeting.JoinMeeting("Bob", "654321", "u2", "token", "pw");
            LibsHelper.SetCalloutStatusNotifyFunc(onH323Status);
            Assert.Equal(0, meeting.CallOutH323("Room", "10.0.0.9", "", 1));
            // A second H.323 call-out while one runs returns 2 rather than throwing.
            Assert.Equal(2, meeting.CallOutH323("Room", "10.0.0.9", "", 1));
            Assert.Equal(new[] { 2 }, reported);
            Assert.Equal(0, meeting.CancelCallOutH323());
            Assert.Equal(2, meeting.CancelCallOutH323());
            // The password given to JoinMeeting comes back as the H.323 password.
            Assert.Equal("pw", meeting.GetH323Password());

            var expected = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
                .Where(address => address.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(address => address.Address.ToString());
            // The expected set is every IPv4 unicast address on non-loopback interfaces, and
            // sorting both sides makes the order irrelevant.
            Assert.Equal(expected.OrderBy(ip => ip), meeting.GetH323Address().OrderBy(ip => ip));
        }

        [Fact]
        public void InviteButtonDisposeAndRelease_ChangeWhatTheEngineAnswers()
        {
            meeting.EnableInviteButtonOnMeetingUI(false);
            meeting.Dispose();
            // After Dispose the engine still reads as initialized but refuses to start with 7;
            // only ReleaseSDK clears Initialized, and after that GetMeetingStatus returns 7 rather
            // than throwing.
            Assert.True(meeting.Initialized);
            Assert.Equal("7", Assert.Throws<RalbeVikSDKException>(() => meeting.StartMeeting("u1", "Alice", "token", "123456", "c1")).Message);
            meeting.ReleaseSDK();
            Assert.False(meeting.Initialized);
            Assert.Equal(7, meeting.GetMeetingStatus());
        }
    }
}
