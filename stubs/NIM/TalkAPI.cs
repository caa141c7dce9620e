using System;

namespace NIM
{
    /// <summary>
    /// A message between two accounts: text the two sides agree on, stamped by the service.
    /// </summary>
    public class NIMCustomMessage
    {
        public string FromAccount { get; set; }

        public string ToAccount { get; set; }

        public string Content { get; set; }

        public long TimeStamp { get; set; }

        public string ClientMsgID { get; set; }
    }

    public static class TalkAPI
    {
        public delegate void ReceiveMessageDelegate(NIMCustomMessage message);

        public delegate void SendMessageResultDelegate(NIMResCode code, NIMCustomMessage message);

        private static ReceiveMessageDelegate receiveHandler;

        public static void RegReceiveCb(ReceiveMessageDelegate handler)
        {
            receiveHandler = handler;
        }

        /// <summary>
        /// Delivers the message to the receive handler when its account is the one logged in here;
        /// the result is kNIMResTargetOffline for any other account.
        /// </summary>
        public static void SendMessage(NIMCustomMessage message, SendMessageResultDelegate result)
        {
            string account = ClientAPI.LoggedInAccount;
            message.FromAccount = account;
            message.TimeStamp = ClientAPI.Now;
            message.ClientMsgID = message.ClientMsgID ?? Guid.NewGuid().ToString("N");
            NIMResCode code = account == null ? NIMResCode.kNIMResNotLoggedIn
                : message.ToAccount == account ? NIMResCode.kNIMResSuccess : NIMResCode.kNIMResTargetOffline;
            ClientAPI.Post(() =>
            {
                if (result != null)
                {
                    result(code, message);
                }
                ReceiveMessageDelegate handler = receiveHandler;
                if (code == NIMResCode.kNIMResSuccess && handler != null)
                {
                    handler(message);
                }
            });
        }
    }
}
