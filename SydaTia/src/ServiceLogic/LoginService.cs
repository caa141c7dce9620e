using SydaTia.Models.Request;
using SydaTia.Models.Response;
using SydaTia.Properties;
using SydaTia.Service;
using SydaTia.ViewModels;

namespace SydaTia.ServiceLogic
{
    /// <summary>
    /// Signs the account in and remembers what the login window's check boxes ask for.
    /// </summary>
    public class LoginService : BaseService
    {
        public LoginService()
        {
            Bootstrap.Initialize();
        }

        public bool GetAutoLoginStatus()
        {
            return Settings.Default.AutoLogin;
        }

        /// <summary>
        /// The remembered password is the hashed (or, for an AD site, encrypted) one.
        /// </summary>
        public void GetRemeberedUserNameAndPWD(out string userName, out string hashedPassword)
        {
            userName = Settings.Default.StoredUserName;
            hashedPassword = Settings.Default.StoredPwd;
        }

        /// <summary>
        /// The name last used to join a meeting on this computer.
        /// </summary>
        public void GetRemeberedJoinMeetingName(out string joinName)
        {
            joinName = MeetingHistory.Load().JoinName;
        }

        /// <summary>
        /// Signs in with the hashed password.
        /// </summary>
        public bool Login(out string status, out string message, string loginName, string hashedPassword, bool rememberMe, bool autoLogin)
        {
            using (var service = new BaseService<ResultWithData<LoginDataModel>>("appapi/login"))
            {
                var result = service.PostData(new BaseTokenDataModel(loginName, hashedPassword));
                return Accept(result, loginName, hashedPassword, rememberMe, autoLogin, out status, out message);
            }
        }

        /// <summary>
        /// Signs in to a site's Active Directory with the encrypted password.
        /// </summary>
        public bool ADLogin(string loginName, string encryptedPassword, string siteSign, bool rememberMe, bool autoLogin, out string status, out string message)
        {
            using (var service = new BaseService<ResultWithData<LoginDataModel>>("appapi/adLogin"))
            {
                var result = service.PostData(new { LoginName = loginName, Password = encryptedPassword, SiteSign = siteSign });
                return Accept(result, loginName, encryptedPassword, rememberMe, autoLogin, out status, out message);
            }
        }

        /// <summary>
        /// True when the meeting cloud answers through the proxy settings in ProxyModel.Instance.
        /// </summary>
        public bool TestProxySettings()
        {
            try
            {
                using (var service = new BaseService<SimpleResult>("clientapi/checkVersion"))
                {
                    return service.GetData(new CheckUpdateModel(Config.Version)) != null;
                }
            }
            catch (RalbeVikException)
            {
                return false;
            }
        }

        private static bool Accept(ResultWithData<LoginDataModel> result, string loginName, string password, bool rememberMe, bool autoLogin, out string status, out string message)
        {
            status = result.Status;
            message = result.Message;
            if (!result.HandleResult() || result.Data == null)
            {
                return false;
            }

            LoginDataModel account = result.Data;
            App.UserName = loginName;
            App.Password = password;
            App.NickName = string.IsNullOrEmpty(account.NickName) ? loginName : account.NickName;
            App.SiteURL = account.SiteUrl;
            App.AccountType = (AccountType)account.AccountType;
            App.MyDepartmentId = account.DepartmentId;
            App.HeadPictureUrl = account.HeadPicture;
            App.PrivateMeetingNumber = account.PrivateMeetingNumber;
            App.PrivateMeetingRoomCapacity = account.PrivateMeetingRoomCapacity;
            App.MeetingMaxCapacity = account.MeetingMaxCapacity;
            App.SupportLiveStreaming = account.SupportLiveStreaming;
            App.SupportIM = account.SupportIM;
            App.IMAppKey = account.IMAppKey;
            App.IMAccount = account.IMAccount;
            App.IMToken = account.IMToken;
            App.PasswordNotChanged = account.PasswordNotChanged;

            // What was remembered before, so a login made for a meeting link can be undone.
            App.OriginalAutoStartStatus = Settings.Default.AutoLogin;
            App.OriginalRememberedMe = !string.IsNullOrEmpty(Settings.Default.StoredPwd);

            // Auto login signs in with the stored name and password, so it keeps them too.
            Settings.Default.StoredUserName = rememberMe || autoLogin ? loginName : "";
            Settings.Default.StoredPwd = rememberMe || autoLogin ? password : "";
            Settings.Default.AutoLogin = autoLogin;
            Settings.Default.Save();
            return true;
        }
    }
}
