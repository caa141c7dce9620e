// Stand-in for the NIM instant messaging client library, which no registry serves: a plain
// sign-in and messaging service that lives in this process. It has only the members SydaTia calls.
// Login succeeds for a non-empty app key, account and token; a message reaches the receive handler
// when it is sent to the account logged in here, and is reported undelivered otherwise. Callbacks
// come on pool threads, as from a client's own thread.
using System;
using System.Threading;

namespace NIM
{
    public enum NIMResCode
    {
        kNIMResSuccess,
        kNIMResUidPassError,
        kNIMResTargetOffline,
        kNIMResNotLoggedIn
    }

    public enum NIMLoginStep
    {
        kNIMLoginStepLinking,
        kNIMLoginStepLink,
        kNIMLoginStepLogining,
        kNIMLoginStepLogin
    }

    public enum NIMLogoutType
    {
        kNIMLogoutChangeAccout
    }

    public class NIMLoginResult
    {
        public NIMLoginStep LoginStep { get; set; }

        public NIMResCode Code { get; set; }
    }

    public static class ClientAPI
    {
        public delegate void LoginResultDelegate(NIMLoginResult result);

        public delegate void LogoutResultDelegate(NIMResCode code);

        public delegate void KickoutDelegate();

        public delegate void ServerTimeDelegate(NIMResCode code, long serverTimeMilliseconds);

        private static readonly object sync = new object();
        private static string loggedInAccount;

        /// <summary>
        /// The account logged in in this process, or null.
        /// </summary>
        internal static string LoggedInAccount
        {
            get { lock (sync) { return loggedInAccount; } }
        }

        internal static long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
        }

        internal static void Post(Action callback)
        {
            ThreadPool.QueueUserWorkItem(state => callback());
        }

        /// <summary>
        /// Reports linking, link, logging in and login in turn; the last fails for an empty app key,
        /// account or token.
        /// </summary>
        public static void Login(string appKey, string account, string token, LoginResultDelegate handler)
        {
            bool valid = !string.IsNullOrEmpty(appKey) && !string.IsNullOrEmpty(account) && !string.IsNullOrEmpty(token);
            Post(() =>
            {
                foreach (NIMLoginStep step in new[] { NIMLoginStep.kNIMLoginStepLinking, NIMLoginStep.kNIMLoginStepLink, NIMLoginStep.kNIMLoginStepLogining })
                {
                    handler(new NIMLoginResult { LoginStep = step, Code = NIMResCode.kNIMResSuccess });
                }
                if (valid)
                {
                    lock (sync)
                    {
                        loggedInAccount = account;
                    }
                }
                handler(new NIMLoginResult
                {
                    LoginStep = NIMLoginStep.kNIMLoginStepLogin,
                    Code = valid ? NIMResCode.kNIMResSuccess : NIMResCode.kNIMResUidPassError
                });
            });
        }

        public static void Logout(NIMLogoutType type, LogoutResultDelegate handler)
        {
            lock (sync)
            {
                loggedInAccount = null;
            }
            if (handler != null)
            {
                Post(() => handler(NIMResCode.kNIMResSuccess));
            }
        }

        /// <summary>
        /// The handler is for the account logging in on another client; no other client reaches
        /// this stand-in, so it is never called.
        /// </summary>
        public static void RegKickoutCb(KickoutDelegate handler)
        {
        }

        public static void GetServerTime(ServerTimeDelegate handler)
        {
            string account = LoggedInAccount;
            Post(() => handler(account == null ? NIMResCode.kNIMResNotLoggedIn : NIMResCode.kNIMResSuccess, Now));
        }
    }
}
