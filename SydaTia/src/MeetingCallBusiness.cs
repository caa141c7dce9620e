/*
 * Carries meeting calls as JSON MeetingCallCommand messages through the NIM instant messaging
 * client. The static constructor registers the receive and kickout callbacks the first time the
 * class is used. Outgoing calls are kept in a locked list keyed by IM account and session ID.
 * Answers and delivery failures update those entries and raise CallStatusChanged. Incoming calls
 * are aged against the server clock offset learned by UpdateIMServerTime. They are then shown on
 * the UI thread one at a time, and any other call is answered with Reject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using NLog;
using SydaTia.Models.Response;

namespace SydaTia
{
    /// <summary>
    /// Calls contacts into meetings over instant messaging and answers the calls that come in:
    /// each is a MeetingCallCommand sent as a message between IM accounts.
    /// </summary>
    public static class MeetingCallBusiness
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A call older than this, by the IM server's clock, has timed out on the caller's side.
        /// </summary>
        private const long CallTimeoutMilliseconds = 60000;

        /// <summary>
        /// Holds every call made here, across sessions. It is read and written only under its own
        /// lock, because IM callbacks update it.
        /// </summary>
        private static readonly List<CallItem> calls = new List<CallItem>();
        /// <summary>
        /// This is server time minus local time, in milliseconds. It stays 0 until
        /// UpdateIMServerTime gets a successful answer, so until then a call's age is measured by
        /// the local clock.
        /// </summary>
        private static long serverTimeOffset;

        // Kept in fields: the IM client holds on to them.
        private static readonly NIM.TalkAPI.ReceiveMessageDelegate receiveHandler = OnReceiveMessage;
        private static readonly NIM.ClientAPI.KickoutDelegate kickoutHandler = OnKickout;
        private static readonly NIM.ClientAPI.ServerTimeDelegate serverTimeHandler = OnServerTime;
        /// <summary>
        /// Unlike the other handlers, this one is public, and this class builds it but never
        /// registers it.
        /// </summary>
        public static readonly NIM.ClientAPI.LogoutResultDelegate IMLogoutResultHandler = OnLogout;

        /// <summary>
        /// The call window on screen; one at a time.
        /// </summary>
        public static IncomingMeetingCallWindow IncomingCallWindow;
        /// <summary>
        /// True while an incoming call window is up. ShowIncomingCall sets it, and while it is set
        /// any further call is answered with Reject.
        /// </summary>
        public static bool IsHandingMessage;

        /// <summary>
        /// Raised, on any thread, when a call made from here changes state.
        /// </summary>
        internal static event Action<CallItem> CallStatusChanged;

        /// <summary>
        /// Runs once, before the first use of any member, so receiving works as soon as the class
        /// is touched.
        /// </summary>
        static MeetingCallBusiness()
        {
            NIM.TalkAPI.RegReceiveCb(receiveHandler);
            NIM.ClientAPI.RegKickoutCb(kickoutHandler);
        }

        /// <summary>
        /// Learns how far the IM server's clock is from this computer's.
        /// </summary>
        public static void UpdateIMServerTime()
        {
            NIM.ClientAPI.GetServerTime(serverTimeHandler);
        }

        /// <summary>
        /// Calls each contact into the meeting; a contact the call cannot reach is marked
        /// undelivered.
        /// </summary>
        public static void CallContacts(IEnumerable<ContactModel> contacts, string meetingID, string meetingPswd)
        {
            // One session ID is shared by every contact in this round, so answers are matched by
            // account and session together.
            string sessionID = Guid.NewGuid().ToString("N");
            var called = new List<string>();
            foreach (ContactModel contact in contacts)
            {
                string account = contact.ImAccount;
                var item = new CallItem { ImAccid = account, SessionID = sessionID, MeetingID = meetingID, MeetingPswd = meetingPswd, Status = CallStatus.Calling };
                // Each item is listed as Calling before its message is sent, so the delivery
                // callback or an answer can find it.
                lock (calls)
                {
                    calls.Add(item);
                }
                RaiseCallStatusChanged(item);
                called.Add(account);
                Send(new MeetingCallCommand
                {
                    Command = MeetingCallCommandType.Call,
                    SessionID = sessionID,
                    SenderID = App.IMAccount,
                    MeetingID = meetingID,
                    MeetingPswd = meetingPswd
                }, account, delivered =>
                {
                    if (!delivered)
                    {
                        // Only a failure changes the status; a delivered call stays Calling until
                        // the contact answers.
                        UpdateCall(account, sessionID, CallStatus.Undelivered);
                    }
                });
            }
            // Logs the accounts called without waiting for the delivery results, which arrive
            // later.
            OperationLog.LogIMAsync("IM_CALL", called);
        }

        public static void SendAcceptResponse(MeetingCallCommand command)
        {
            SendResponse(command, MeetingCallCommandType.Accept);
        }

        public static void SendRejectResponse(MeetingCallCommand command)
        {
            SendResponse(command, MeetingCallCommandType.Reject);
        }

        private static void SendResponse(MeetingCallCommand command, MeetingCallCommandType answer)
        {
            // The answer goes back to the caller's SenderID with the same SessionID, so the
            // caller's UpdateCall can find its entry. The password is not sent back.
            Send(new MeetingCallCommand
            {
                Command = answer,
                SessionID = command.SessionID,
                SenderID = App.IMAccount,
                MeetingID = command.MeetingID
            }, command.SenderID, null);
        }

        private static void Send(MeetingCallCommand command, string toAccount, Action<bool> delivered)
        {
            var message = new NIM.NIMCustomMessage { ToAccount = toAccount, Content = JsonConvert.SerializeObject(command) };
            // The result comes through the callback rather than a return value. With a null
            // callback, a failure is only logged.
            NIM.TalkAPI.SendMessage(message, (code, sent) =>
            {
                if (code != NIM.NIMResCode.kNIMResSuccess)
                {
                    logger.Info(string.Format("meeting call command to {0} not delivered: {1}", toAccount, code));
                }
                if (delivered != null)
                {
                    delivered(code == NIM.NIMResCode.kNIMResSuccess);
                }
            });
        }

        private static void UpdateCall(string account, string sessionID, CallStatus status)
        {
            CallItem item;
            lock (calls)
            {
                // An answer for an account and session pair that is not listed is ignored.
                int index = calls.FindIndex(call => call.ImAccid == account && call.SessionID == sessionID);
                if (index < 0)
                {
                    return;
                }
                item = calls[index];
                item.Status = status;
                // The item is written back after its status is set, so the list holds the new
                // state.
                calls[index] = item;
            }
            // Raised after the lock is released, so handlers do not run while holding it.
            RaiseCallStatusChanged(item);
        }

        private static void RaiseCallStatusChanged(CallItem item)
        {
            // Copied before the null check, so a handler removed in between cannot make the call
            // fail.
            var handler = CallStatusChanged;
            if (handler != null)
            {
                handler(item);
            }
        }

        private static void OnReceiveMessage(NIM.NIMCustomMessage message)
        {
            MeetingCallCommand command;
            try
            {
                // Any content that does not parse as a command is logged and dropped.
                command = JsonConvert.DeserializeObject<MeetingCallCommand>(message.Content);
            }
            catch (JsonException ex)
            {
                logger.Error(ex, "not a meeting call command");
                return;
            }
            // Content such as the JSON null yields no command and is ignored.
            if (command == null)
            {
                return;
            }

            switch (command.Command)
            {
                case MeetingCallCommandType.Call:
                    // Local time is shifted to server time. For example, with an offset of +2000
                    // and a local time of 1,000,000 ms, serverNow is 1,002,000; a message stamped
                    // 940,000 is then 62,000 ms old, which is past 60,000, so the call is dropped.
                    long serverNow = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + serverTimeOffset;
                    if (serverNow - message.TimeStamp > CallTimeoutMilliseconds)
                    {
                        return;
                    }
                    // The window must be created on the UI thread, and BeginInvoke queues that
                    // work without blocking the IM callback.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => ShowIncomingCall(command)));
                    break;
                case MeetingCallCommandType.Accept:
                    // The sender of an answer is the account that was called, which is the ImAccid
                    // stored for that call.
                    UpdateCall(message.FromAccount, command.SessionID, CallStatus.Accepted);
                    break;
                case MeetingCallCommandType.Reject:
                    UpdateCall(message.FromAccount, command.SessionID, CallStatus.Rejected);
                    break;
            }
        }

        /// <summary>
        /// A call that comes while another is on screen is turned down.
        /// </summary>
        private static void ShowIncomingCall(MeetingCallCommand command)
        {
            // This runs on the UI thread, so this check and the set below cannot interleave with
            // another incoming call.
            if (IsHandingMessage)
            {
                SendRejectResponse(command);
                return;
            }
            IsHandingMessage = true;
            IncomingCallWindow = new IncomingMeetingCallWindow { CallCommand = command };
            IncomingCallWindow.SetCenterScreen(false);
            IncomingCallWindow.Show();
        }

        private static void OnKickout()
        {
            // The flag is cleared at once on the IM thread, while the message box waits for the UI
            // thread.
            App.IMLoginSuccess = false;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // With no main window, there is nowhere to show the kickout message, so nothing is
                // shown.
                if (App.TheVCMainWindow != null)
                {
                    App.TheVCMainWindow.ShowKickoutMessageBox();
                }
            }));
        }

        private static void OnLogout(NIM.NIMResCode code)
        {
            App.IMLoginSuccess = false;
            logger.Info("IM logout: " + code);
        }

        private static void OnServerTime(NIM.NIMResCode code, long serverTimeMilliseconds)
        {
            if (code == NIM.NIMResCode.kNIMResSuccess)
            {
                // For example, a server time of 1,005,000 and a local time of 1,000,000 give
                // +5000. A failed answer keeps the previous offset.
                serverTimeOffset = serverTimeMilliseconds - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }
        }
    }
}
