using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace SydaTia.Models.Request
{
    /// <summary>
    /// What every signed-in call carries: the login name, a time stamp and a token made from the
    /// hashed password and that time stamp, so the password itself never travels.
    /// </summary>
    public class BaseTokenDataModel
    {
        public BaseTokenDataModel(string loginName, string password)
        {
            LoginName = loginName;
            TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
            Token = MD5Hash(password + TimeStamp);
        }

        public string LoginName { get; set; }

        public string TimeStamp { get; set; }

        public string Token { get; set; }

        /// <summary>
        /// The lower-case hex MD5 of the UTF-8 text.
        /// </summary>
        public static string MD5Hash(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)))
                {
                    hash.Append(b.ToString("x2"));
                }
                return hash.ToString();
            }
        }
    }

    public class ModifyUserInfoModel : BaseTokenDataModel
    {
        public ModifyUserInfoModel(string loginName, string password) : base(loginName, password) { }

        public string NickName { get; set; }
    }

    public class ChangePasswordModel : BaseTokenDataModel
    {
        public ChangePasswordModel(string loginName, string password) : base(loginName, password) { }

        public string OldPassword { get; set; }

        public string NewPassword { get; set; }
    }

    public class UploadUserLogoModel : BaseTokenDataModel
    {
        public UploadUserLogoModel(string loginName, string password) : base(loginName, password) { }
    }

    /// <summary>
    /// The exclusive user's room: options are 1 for yes; no is 0 for OptionJbh and 2 for the
    /// video options.
    /// </summary>
    public class ZSConfDataModel : BaseTokenDataModel
    {
        public ZSConfDataModel(string loginName, string password) : base(loginName, password) { }

        public int OptionJbh { get; set; }

        public int OptionVideoHost { get; set; }

        public int OptionVideoParticipants { get; set; }

        public string HostKey { get; set; }

        public string MeetingNumber { get; set; }
    }

    public class SaveEventLogModel : BaseTokenDataModel
    {
        public SaveEventLogModel(string loginName, string password) : base(loginName, password) { }

        public string Device { get; set; }

        public string System { get; set; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }

        public string EventType { get; set; }

        public string EventDetail { get; set; }
    }

    public class CheckUpdateModel
    {
        public CheckUpdateModel(string version)
        {
            Version = version;
        }

        public string Version { get; set; }
    }

    public class IMLogModel
    {
        public List<string> CalledUsers { get; set; }
    }
}
