/*
 * Runs the login window of a WPF client: account sign-in, which is either plain or against a
 * configured directory site, joining a meeting by number without signing in, proxy settings, the
 * directory-site setting, an update prompt and a build-info panel. Sign-in goes from
 * btnLogin_Click to LoginInBackground on a pool thread. The result comes back through the
 * dispatcher to HandleLoginResult, which either starts an IM login whose static callback opens the
 * main window, or opens the main window directly. State is shared through static App members such
 * as LoginWindow, SupportIM, SDKAuthResult and ProtocalData, and through
 * Properties.Settings.Default. Window_Loaded must run Init before it sets viewLoaded, so that
 * filling in the remembered password is not counted as a user edit. When the main window hides,
 * this window shows again and runs Init without auto-login.
 */
using SydaTia.Models.Response;
using SydaTia.ServiceLogic;
using SydaTia.ViewModels;
using Newtonsoft.Json;
using NIM;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using SydaTia.Service;
using SydaTia.Controls;
using SydaTia.Models.Request;

namespace SydaTia
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Remember whether the user modified his or her password.
        /// </summary>
        private bool passwordChanged;

        /// <summary>
        /// Gates txtPassword_PasswordChanged. It stays false while Init fills the password box from
        /// stored values, so only a later edit by the user sets passwordChanged.
        /// </summary>
        private bool viewLoaded;

        /// <summary>
        /// back
        /// </summary>
        private ImageBrush loginBg;

        /// <summary>
        /// True when the ActiveDirectoryLoginSite setting holds a non-blank value. It is recomputed
        /// by UpdateADLoginFlag and selects the AD login path, AES rather than MD5 password
        /// handling, the placeholder texts and whether the forget-password button shows.
        /// </summary>
        private bool HasADLoginSite;

        /// <summary>
        /// Set once version.json has been parsed into the build-info fields, so later double-clicks
        /// only reopen the layer and do not read the file again.
        /// </summary>
        private bool DetailVersionInfoLoaded;

        /// <summary>
        /// Full stored credential from settings. When the user has not edited the password box,
        /// this is what gets sent, because the box may hold only a shortened form of it.
        /// </summary>
        public string RealHashedPassword { get; set; }

        /// <summary>
        /// 登入記錄
        /// </summary>
        private List<MeetingHistoryItem> listMeetingHistory = new List<MeetingHistoryItem>();


        /// <summary>
        /// The order matters here. UpdateADLoginFlag runs before the placeholders are chosen
        /// because their text depends on HasADLoginSite. App.LoginWindow is set last, and the
        /// static IM and SDK callbacks use it to reach this instance.
        /// </summary>
        public LoginWindow()
        {
            InitializeComponent();

            // Publishes these buttons on App so that code outside this window can reach them.
            // StartMeeting sets ReturnLoginBtn again.
            App.JoinBtnInLoginWindow = this.btnJoinMeeting;
            App.ReturnLoginBtn = this.btnToLogin;

            // Pasting into the meeting-ID box goes through OnPasteMeetingID, which cleans or
            // rejects the clipboard text before WPF inserts it.
            DataObject.AddPastingHandler(this.txtMeetingID, this.OnPasteMeetingID);
            UpdateADLoginFlag();

            // initialize placeholder
            if (string.IsNullOrEmpty(txtUserName.Text))
            {
                // Placeholders are set only when the user-name box starts empty; Init later
                // decides whether they are visible.
                if (HasADLoginSite)
                {
                    UserNameTextBoxPlaceholer.Text = this.TryFindResource("login_InputADLoginNamePlaceholder").ToString();
                    UserPasswordBoxPlaceholder.Text = this.TryFindResource("login_InputADLoginPswdPlaceholder").ToString();
                }
                else
                {
                    UserNameTextBoxPlaceholer.Text = this.TryFindResource("login_userNameOccupy").ToString();
                    UserPasswordBoxPlaceholder.Text = this.TryFindResource("login_passwordInput").ToString();
                }
            }

            if(HasADLoginSite)
            {
                // A directory-site login hides the forget-password button; saveSiteSignBtn_Click
                // applies the same rule when the setting changes.
                ForgetPswdBtn.Visibility = Visibility.Hidden;
            }
            else
            {
                ForgetPswdBtn.Visibility = Visibility.Visible;
            }

            App.LoginWindow = this;
        }

        private void UpdateADLoginFlag()
        {
            // IsNullOrWhiteSpace already covers the empty case, so a value such as "  " also
            // counts as no site and gives false.
            string currentADLoginSite = Properties.Settings.Default.ActiveDirectoryLoginSite;
            if (string.IsNullOrEmpty(currentADLoginSite) || string.IsNullOrWhiteSpace(currentADLoginSite))
            {
                HasADLoginSite = false;
            }
            else
            {
                HasADLoginSite = true;
            }
        }

        /// <summary>
        /// Turns pasted text into a clean run of leading digits. For example, " 123-456 789x0" is
        /// trimmed and loses its spaces and dashes to give "123456789x0"; the first non-digit 'x'
        /// is at index 9, so "123456789" is pasted.
        /// </summary>
        private void OnPasteMeetingID(object sender, DataObjectPastingEventArgs e)
        {
            var meetingId = e.DataObject.GetData(DataFormats.UnicodeText) as string ?? string.Empty;
            meetingId = meetingId.Trim();
            meetingId = meetingId.Replace(" ", string.Empty);
            meetingId = meetingId.Replace("-", string.Empty);
            try
            {
                // When every character is a digit, First throws because nothing matches; the empty
                // catch then keeps the whole string unchanged.
                char unwanted = meetingId.First(c => !Char.IsDigit(c));
                int firstUnwanted = meetingId.IndexOf(unwanted);
                meetingId = meetingId.Substring(0, firstUnwanted);
            }
            catch (Exception) { }

            // A result of length zero, for example when the text starts with a letter, cancels the
            // paste so the box is left untouched.
            if (meetingId.Length > 0)
            {
                var data = new DataObject();
                data.SetText(meetingId);
                // Swapping in a new DataObject makes WPF paste the cleaned digits instead of the
                // original clipboard content.
                e.DataObject = data;
                return;
            }
            e.CancelCommand();
        }

        /// <summary>
        /// Initialize the login window.
        /// </summary>
        private void Init(bool tryAutoLogin = true)
        {
            //Get the last known AutoLogin status of the user.
            bool lastAutoLoginStatus = App.LoginService.GetAutoLoginStatus();
            // Restores the auto-login check box from the value the login service stored.
            if (lastAutoLoginStatus)
            {
                this.autoLoginCheckBox.IsChecked = true;
            }
            else
            {
                this.autoLoginCheckBox.IsChecked = false;
            }

            //Remember the userName and hashed password.
            string lastUserName, lastHashedPassword;
            App.LoginService.GetRemeberedUserNameAndPWD(out lastUserName, out lastHashedPassword);

            // The full stored value is kept in RealHashedPassword. A value longer than 16
            // characters is cut to its first 8 for display, so a 32-character hash shows as 8
            // dots, and btnLogin_Click sends the full value as long as the user has not changed
            // the box.
            RealHashedPassword = lastHashedPassword;
            if (!string.IsNullOrEmpty(lastHashedPassword) && lastHashedPassword.Length > 16)
            {
                lastHashedPassword = RealHashedPassword.Substring(0, 8);
            }

            // Remember meeting nick name
            string dispName;
            // Display name for meetings: the remembered join name first, then App.NickName, then
            // the resource placeholder text, which btnJoinMeeting_Click treats as "no name".
            App.LoginService.GetRemeberedJoinMeetingName(out dispName);

            if (!string.IsNullOrEmpty(dispName))
            {
                this.txtName.Text = dispName;
            }
            else
            {
                if (!string.IsNullOrEmpty(App.NickName))
                {
                    this.txtName.Text = App.NickName;
                }
                else
                {
                    this.txtName.Text = this.FindResource("login_nameOccupy").ToString();
                }
            }

            // Credentials are filled only when both a user name and a stored password exist.
            // Otherwise both boxes are cleared and their overlays shown, so the remember check box
            // reflects what was actually restored.
            if (!string.IsNullOrEmpty(lastUserName) && !string.IsNullOrEmpty(lastHashedPassword))
            {
                txtUserName.Text = lastUserName;
                UserNameTextBoxPlaceholer.Visibility = Visibility.Hidden;

                txtPassword.Password = lastHashedPassword;
                UserPasswordBoxPlaceholder.Visibility = Visibility.Hidden;

                rememberPW.IsChecked = true;
            }
            else
            {
                txtUserName.Text = "";
                UserNameTextBoxPlaceholer.Visibility = Visibility.Visible;
                txtPassword.Password = "";
                UserPasswordBoxPlaceholder.Visibility = Visibility.Visible;

                rememberPW.IsChecked = false;
            }

            // Called with null arguments only to reuse its rule: the overlay shows again when the
            // user-name box is empty.
            txtUserName_LostFocus(null, null);

            // Auto-login runs only when the stored flag is set and the caller allows it.
            // MainWindow_IsVisibleChanged passes false so that logging out does not log straight
            // back in.
            if (lastAutoLoginStatus && tryAutoLogin)
            {
                btnLogin_Click(null, null);
            }

            txtUserName.Select(txtUserName.Text.Length, 0);


            // back
            loginBg = RootContainer.Background as ImageBrush;

            // The proxy test button is enabled only when the proxy check box is explicitly
            // checked; an indeterminate (null) state counts as unchecked.
            btnProxyTest.IsEnabled = (chkUseProxy.IsChecked.HasValue && chkUseProxy.IsChecked.Value);
            LoadListBoxData();
        }

        /// <summary>
        /// After a user login successfully, create main window and switch to it. current login window will be hidden.
        /// </summary>
        public void CreateAndSwitchToMainWindow()
        {
            // Builds the main window from App's user state, makes it the application's main window
            // and shows it. When the app was launched by a meeting link, it restores the settings
            // the link launch overrode instead of showing the window.
            BizDebugger debugger = BizDebugger.Instance;
            MainWindow mainWindow = new MainWindow();
            debugger.Debug("Finished init mainWindow");
            mainWindow.NickName = App.NickName;
            mainWindow.LoginName = App.UserName;
            mainWindow.SiteURL = App.SiteURL;

            // Initialize head picture on main window.
            App.CreateAvatarImage();
            // With no avatar bitmap, the main window shows the first character of the nickname,
            // upper-cased, as a text avatar.
            if (App.HeadPicutureBitmapImage != null)
            {
                ImageBrush ib = new ImageBrush();
                ib.ImageSource = App.HeadPicutureBitmapImage;
                ib.Stretch = Stretch.UniformToFill;
                mainWindow.avatarImageBrush = ib;
                mainWindow.PreviewAvatarImageBrush = ib;

                debugger.Debug("Finished init avatar");
            }
            else
            {
                mainWindow.avatarTextImage = App.NickName.Substring(0, 1).ToUpperInvariant();
            }
            // Watching visibility is how the login window comes back: MainWindow_IsVisibleChanged
            // reacts when the main window becomes Hidden.
            mainWindow.IsVisibleChanged += MainWindow_IsVisibleChanged;
            App.TheVCMainWindow = mainWindow;

            Application.Current.MainWindow = mainWindow;

            // Cleared so that password changes made programmatically during the next Init are not
            // counted as user edits; MainWindow_IsVisibleChanged sets it back after Init.
            viewLoaded = false;
            App app = Application.Current as App;
            if (!app.AppStartedByProtocol)
            {
                logger.Debug("start showing main window");
                mainWindow.Show();
                mainWindow.Activate();
            }
            else
            {
                // A link launch is not meant to change the user's preferences. The auto-start flag
                // goes back to its original value, and stored credentials are wiped unless the
                // user had chosen remember-me before the launch.
                Properties.Settings.Default.AutoLogin = App.OriginalAutoStartStatus;
                if (!App.OriginalRememberedMe)
                {
                    Properties.Settings.Default.StoredPwd = "";
                    Properties.Settings.Default.StoredUserName = "";
                }
                Properties.Settings.Default.Save();
            }
            // Runs in both branches, followed by hiding the login spinner once the switch is done.
            LoadPrivateMeetingInfo();
            debugger.Debug("Finished displaying");
            IsLoggingInSign.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// For Exclusive accounts this reads App.PrivateMeeting on a pool thread and discards the
        /// value, so any work the getter does happens off the UI thread.
        /// </summary>
        private void LoadPrivateMeetingInfo()
        {
            if (App.AccountType == AccountType.Exclusive)
            {
                Task.Factory.StartNew(() => { var dummy = App.PrivateMeeting; });
            }
        }

        /// <summary>
        /// Fires for any visibility change but acts only when the main window becomes Hidden. It
        /// closes that window, makes this window the main window again, reloads it without
        /// auto-login, resets the edit flags and logs out of IM with the change-account type.
        /// </summary>
        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as MainWindow).Visibility == Visibility.Hidden)
            {
                logger.Debug("main window visiblity changed");
                (sender as MainWindow).Close();
                Application.Current.MainWindow = this;
                Show();
                Activate();
                Init(false);
                viewLoaded = true;
                passwordChanged = false;
                NIM.ClientAPI.Logout(NIM.NIMLogoutType.kNIMLogoutChangeAccout, MeetingCallBusiness.IMLogoutResultHandler);
            }
        }

        #region 这是窗口最小化的代码
        /// <summary>
        /// Handler for the custom minimise button of the window.
        /// </summary>
        private void minBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        #endregion

        #region 这是窗口关闭的代码
        /// <summary>
        /// The close button does not close the window. It minimises it and removes it from the
        /// taskbar, so Window_Closed and the application exit do not run from this button.
        /// </summary>
        private void closeBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
            this.ShowInTaskbar = false;
        }
        #endregion

        /// <summary>
        /// The system continues to create another new main window and jumps to the function for manually log in a meeting room.
        /// </summary>
        public void ForceManuallyLogin(bool show = false)
        {
            // Clears the private meeting room before hiding this window and opening a new main
            // window.
            App.PrivateMeetingRoom = null;

            this.Hide();
            this.CreateAndSwitchToMainWindow();
        }

        #region IM Login
        /// <summary>
        /// Shared by the static IM handlers, which have no instance to log through.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A static field keeps one delegate instance referenced for the life of the process;
        /// HandleLoginResult passes it to NIM.ClientAPI.Login.
        /// </summary>
        private static NIM.ClientAPI.LoginResultDelegate IMLoginResultHandler = new NIM.ClientAPI.LoginResultDelegate(HandleIMLoginResult);

        /// <summary>
        /// Handles the IM login progress reports. A failure at any of the linking, link, logining
        /// or login steps calls ContinueAsLoginFailed. Success at the final login step sets both IM
        /// flags and opens the main window. Successes at the earlier steps do nothing, and neither
        /// does any other step.
        /// </summary>
        private static void HandleIMLoginResult(NIM.NIMLoginResult loginResult)
        {
            string logMessage = String.Format("IM login: step = {0}, code = {1}.", loginResult.LoginStep.ToString(), loginResult.Code.ToString());
            logger.Debug(logMessage);
            // Also sends the same text to the Windows debug output, so it shows in a debugger even
            // where NLog writes nothing.
            NativeMethods.OutputDebugStringW(logMessage);

            if (loginResult.LoginStep == NIM.NIMLoginStep.kNIMLoginStepLinking)
            {
                if (loginResult.Code != NIM.NIMResCode.kNIMResSuccess)
                {
                    ContinueAsLoginFailed();
                    return;
                }
            }
            else if (loginResult.LoginStep == NIM.NIMLoginStep.kNIMLoginStepLink)
            {
                if (loginResult.Code != NIM.NIMResCode.kNIMResSuccess)
                {
                    ContinueAsLoginFailed();
                    return;
                }
            }
            else if (loginResult.LoginStep == NIM.NIMLoginStep.kNIMLoginStepLogining)
            {
                if (loginResult.Code != NIM.NIMResCode.kNIMResSuccess)
                {
                    ContinueAsLoginFailed();
                    return;
                }
            }
            else if (loginResult.LoginStep == NIM.NIMLoginStep.kNIMLoginStepLogin)
            {
                if (loginResult.Code == NIM.NIMResCode.kNIMResSuccess)
                {
                    App.SupportIM = true;
                    App.IMLoginSuccess = true;
                    // UI work is posted through Application.Current.Dispatcher because this static
                    // callback may not run on the UI thread; App.LoginWindow is checked in case no
                    // login window is registered.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (App.LoginWindow != null)
                        {
                            App.LoginWindow.CreateAndSwitchToMainWindow();
                            App.LoginWindow.Hide();
                        }
                        MeetingCallBusiness.UpdateIMServerTime();
                    }));
                }
                else
                {
                    ContinueAsLoginFailed();
                    return;
                }
            }
        }

        /// <summary>
        /// Posts a localised IM-failure message to the login window through the dispatcher, if one
        /// is registered.
        /// </summary>
        private static void ShowIMLoginError()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (App.LoginWindow != null)
                {
                    App.LoginWindow.ShowMessageBox(App.LoginWindow.TryFindResource("login_LoginIMFailed").ToString(), "");
                }
            }));
        }

        /// <summary>
        /// An IM failure does not block sign-in. Both IM flags are cleared and the main window
        /// still opens, in the same way as after an IM success.
        /// </summary>
        private static void ContinueAsLoginFailed()
        {
            App.SupportIM = false;
            App.IMLoginSuccess = false;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (App.LoginWindow != null)
                {
                    App.LoginWindow.CreateAndSwitchToMainWindow();
                    App.LoginWindow.Hide();
                }
            }));
        }
        #endregion

        /// <summary>
        /// Check whether the entered credential is valid by Web Service. 
        /// Store the userName & password with hashed code.
        /// Store the Meeting Info
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace user name, or an empty password, stops the login with a
            // prompt. A whitespace password is still accepted because only IsNullOrEmpty is
            // applied to it.
            if (string.IsNullOrEmpty(txtUserName.Text) || string.IsNullOrWhiteSpace(txtUserName.Text) || string.IsNullOrEmpty(txtPassword.Password))
            {
                ShowMessageBox(this.FindResource("login_passwordOccupy").ToString(), "");
                return;
            }

            IsLoggingInSign.Visibility = Visibility.Visible;

            // Chooses what to send. A password edited by the user is AES-encrypted for a directory
            // site or MD5-hashed otherwise. An unedited box sends RealHashedPassword, the full
            // stored value, because the box may only show its first 8 characters.
            string pswd = txtPassword.Password;
            if (this.passwordChanged)
            {
                if (HasADLoginSite)
                {
                    pswd = PasswordCryptoAES.Encrypt(txtPassword.Password);
                }
                else
                {
                    pswd = BaseTokenDataModel.MD5Hash(pswd);
                }
            }
            else
            {
                pswd = RealHashedPassword;
            }

            // Clears any private meeting data left from an earlier session before the new login
            // starts.
            App.PrivateMeetingRoom = null;
            App.PrivateMeeting = null;

            // A null (indeterminate) check box state counts as false for both remember-me and
            // auto-login.
            bool rememberMe = rememberPW.IsChecked.GetValueOrDefault();
            bool autoLogin = autoLoginCheckBox.IsChecked.GetValueOrDefault();

            if (HasADLoginSite)
            {
                string siteSign = Properties.Settings.Default.ActiveDirectoryLoginSite;

                // The directory path passes the configured site and true. The plain path passes an
                // empty site and false, so LoginInBackground picks ADLogin or Login from the flag.
                LoginInBackground(txtUserName.Text, pswd, siteSign, true, rememberMe, autoLogin);
            }
            else
            {
                LoginInBackground(txtUserName.Text, pswd, string.Empty, false, rememberMe, autoLogin);
            }
        }

        /// <summary>
        /// Carries the login arguments into the pool task as its single state object.
        /// </summary>
        private class LoginParam
        {
            public string LoginName;
            public string LoginPswd;
            public string LoginSite;
            public bool IsADLogin;
            public bool IsRememberMe;
            public bool IsAutoLogin;
        }

        /// <summary>
        /// Carries the outcome of the login service call back to the UI thread.
        /// </summary>
        private class LoginResult
        {
            public bool IsLoginSuccess;
            public string Status;
            public string Message;
        }

        /// <summary>
        /// Runs the blocking login call on a pool thread so the window stays responsive. Every
        /// outcome is posted back to this window's Dispatcher: a return value goes to
        /// HandleLoginResult, and any exception is logged and goes to HandleWebException.
        /// </summary>
        private void LoginInBackground(string loginName, string loginPswd, string loginSite, bool isADLogin, bool isRememberMe, bool isAutoLogin)
        {
            LoginParam loginParam = new LoginParam
            {
                LoginName = loginName,
                LoginPswd = loginPswd,
                LoginSite = loginSite,
                IsADLogin = isADLogin,
                IsRememberMe = isRememberMe,
                IsAutoLogin = isAutoLogin,
            };

            // The LoginParam is passed as the task's state argument instead of being captured by
            // the lambda.
            Task.Factory.StartNew((object pData) =>
            {
                try
                {
                    var param = pData as LoginParam;

                    string status = "";
                    string message = "";

                    bool loginSuccessed = false;

                    if(param.IsADLogin)
                    {
                        loginSuccessed = App.LoginService.ADLogin(
                        param.LoginName,
                        param.LoginPswd,
                        param.LoginSite,
                        param.IsRememberMe,
                        param.IsAutoLogin,
                        out status,
                        out message);
                    }else
                    {
                        loginSuccessed = App.LoginService.Login(
                        out status,
                        out message,
                        param.LoginName,
                        param.LoginPswd,
                        param.IsRememberMe,
                        param.IsAutoLogin);
                    }

                    // Status and message are forwarded even on success; HandleLoginResult uses
                    // them only on failure.
                    LoginResult result = new LoginResult
                    {
                        IsLoginSuccess = loginSuccessed,
                        Status = status,
                        Message = message,
                    };

                    Dispatcher.BeginInvoke(new Action<LoginResult>(HandleLoginResult), result);
                }
                catch (Exception e)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(e);
                    Dispatcher.BeginInvoke(new Action<Exception>(HandleWebException), e);
                }
            }, loginParam);
        }

        /// <summary>
        /// Runs on the UI thread. On success with IM support it starts the IM login and leaves the
        /// window switch to HandleIMLoginResult. Without IM support it may re-authorise the video
        /// SDK, then switches to the main window at once. A failure message is shown only when the
        /// status differs from SimpleResult.SuccessStatus.
        /// </summary>
        private void HandleLoginResult(LoginResult result)
        {
            if (result.IsLoginSuccess)
            {
                if (App.SupportIM)
                {
                    // The spinner stays visible here; CreateAndSwitchToMainWindow hides it once
                    // the IM callback has opened the main window.
                    NIM.ClientAPI.Login(App.IMAppKey, App.IMAccount, App.IMToken, LoginWindow.IMLoginResultHandler);
                }
                else
                {
                    // Request to auth wording sdk aginst web sdk auth request
                    if (9 == App.SDKAuthResult)
                    {
                        // Authorisation is requested only when App.SDKAuthResult is 9; for other
                        // codes the main window opens without this call.
                        SydaTia.Service.LibsHelper.AuthSdk(SydaTia.Service.Config.RalbeVikSDKChannelID,
                            SydaTia.Service.Config.RalbeVikSDKKey);
                    }

                    CreateAndSwitchToMainWindow();
                    this.Hide();
                    IsLoggingInSign.Visibility = Visibility.Hidden;
                }

                // The operation log records which kind of login succeeded. It is written whether
                // or not the IM path is taken.
                if(HasADLoginSite)
                {
                    OperationLog.LogAsync("AD_LOGIN", "");
                }
                else
                {
                    OperationLog.LogAsync("APP_LOGIN", "");
                }
            }
            else
            {
                IsLoggingInSign.Visibility = Visibility.Hidden;
                // A failed login that still carries the success status shows no message box; only
                // the spinner is hidden.
                if (result.Status != SimpleResult.SuccessStatus)
                {
                    ShowMessageBox(result.Message, "");
                }
            }
        }

        /// <summary>
        /// Turns an exception from the background login into a localised message: a network error
        /// gets the connection text, an internal server error gets the server-error text, and any
        /// other exception, or null, gets the generic failure text.
        /// </summary>
        private void HandleWebException(Exception exception)
        {
            IsLoggingInSign.Visibility = Visibility.Hidden;
            String message = null;
            if (exception != null)
            {
                if (exception is SydaTia.Service.RalbeVikException)
                {
                    if (exception is RalbeVikNetworkException)
                    {
                        message = FindResource("common_connectionFailed").ToString();
                    }
                    else if (exception is RalbeVikInternalServerException)
                    {
                        // Uses TryFindResource where its siblings use FindResource; the result is
                        // still dereferenced with ToString.
                        message = TryFindResource("common_InternalServerError").ToString();
                    }
                    else
                    {
                        message = FindResource("common_failed").ToString();
                    }
                }
                else
                {
                    message = FindResource("common_failed").ToString();
                }
            }
            else
            {
                message = FindResource("common_failed").ToString();
            }
            ShowMessageBox(message, "");
        }

        #region SchemaMeeting
        /// <summary>
        /// Entry point for a launch from a meeting link. It switches to the join page and fills the
        /// meeting number and name from the link. Type 1 with SID, UID and Token starts a meeting;
        /// type 2 with a name and number joins one. The window is shown again afterwards unless a
        /// meeting is under way.
        /// </summary>
        private void GoToJoinMeeting(ProtocalModel pData)
        {
            this.loginContainer.Visibility = Visibility.Collapsed;
            this.btnGoToJoinPage.Visibility = Visibility.Collapsed;

            this.joinMeetingContainer.Visibility = Visibility.Visible;
            this.btnToLogin.Visibility = Visibility.Visible;
            // LoadListBoxData may put the latest history number into txtMeetingID, so the link's
            // number is written afterwards to take its place.
            LoadListBoxData();

            txtMeetingID.Text = pData.ConfNo;
            txtName.Text = pData.UName;

            //根据会议id 查询信息进入界面
            if (string.IsNullOrEmpty(pData.ConfNo))
            {
                pData = null;
            }
            else if (pData.ProtocolType == 1 /*SchemaMeeting_STARTMETTING*/ )
            {
                // Starting a meeting needs all three of SID, UID and Token; if any is empty, no
                // meeting is started.
                if (string.IsNullOrEmpty(pData.SID) || string.IsNullOrEmpty(pData.UID) || string.IsNullOrEmpty(pData.Token))
                {
                    pData = null;
                }
                else
                {
                    this.StartMeeting();
                }
            }
            else if (pData.ProtocolType == 2 /*SchemaMeeting_JOINMEETING*/ )
            {
                if (!string.IsNullOrEmpty(pData.UName) && !string.IsNullOrEmpty(pData.ConfNo))
                {
                    this.JoinMeeting();
                }
            }

            // When a meeting process is running, the window stays hidden; ShowAfterLinkMeeting can
            // be called again later to bring it back.
            if (!App.InMeetingProcess)
            {
                ShowAfterLinkMeeting();
            }
        }

        /// <summary>
        /// A meeting link hides this window while its meeting runs; when the meeting ends or the
        /// link's meeting is refused, the window shows again on the join page, in the taskbar.
        /// </summary>
        public void ShowAfterLinkMeeting()
        {
            // Acts only for a link launch while the window is hidden, which Window_Loaded arranges
            // by calling Hide and turning off ShowInTaskbar.
            if ((Application.Current as App).AppStartedByProtocol && !this.IsVisible)
            {
                this.ShowInTaskbar = true;
                this.Show();
                this.Activate();
            }
        }

        /// <summary>
        /// Locks the join and back-to-login buttons while a meeting started by link runs. It reads
        /// App.ProtocalData directly rather than the argument given to GoToJoinMeeting, then asks
        /// App to start the meeting with that data.
        /// </summary>
        private void StartMeeting()
        {
            this.btnJoinMeeting.IsEnabled = false;
            this.btnToLogin.IsEnabled = false;

            App.ReturnLoginBtn = this.btnToLogin;

            ProtocalModel data = App.ProtocalData;

            App.StartMeeting(data.UID, data.UName, data.Token, data.ConfNo, "");
            data = null;
        }

        /// <summary>
        /// Joins the meeting named in txtMeetingID without an account. A meeting whose start time
        /// is still in the future is refused with a message. Any exception releases the prepared
        /// meeting and is rethrown, and App.ProtocalData is cleared in every case.
        /// </summary>
        private void JoinMeeting()
        {
            ShowLoadingBox();
            try
            {
                string confNo = txtMeetingID.Text.Trim();

                var meet = App.ConferenceService.GetConfByMeetingNumberWithoutLogin(confNo);

                // Both sides of the comparison are in UTC. The start time is then shown in local
                // time; for example, 02:00 UTC on a UTC+8 machine appears as "yyyy/MM/dd 10:00".
                var date = DateTime.Now.ToUniversalTime();
                if (meet.StartTime != null && date < meet.StartTime)
                {
                    HideLoadingBox();

                    var time = meet.StartTime.Value;
                    time = time.ToLocalTime();
                    var result = time.ToString("yyyy/MM/dd HH:mm");
                    var errmsg = String.Format(FindResource("notAllowJoinConf").ToString(), result);

                    ShowMessageBox(errmsg, "");
                    return;
                }
                // PrepareMeeting comes before JoinConference; the catch below undoes it with
                // ReleaseMeeting if the join throws.
                App.PrepareMeeting(confNo);
                App.ConferenceService.JoinConference(confNo, txtName.Text, false, false, null,
                    App.ProtocalData.Password); ;
                LoadListBoxData();
                HideLoadingBox();
            }
            catch (Exception)
            {
                App.ReleaseMeeting();
                HideLoadingBox();
                throw;
            }
            finally
            {
                // Runs after a refusal, a success or an exception alike, so link data is never
                // reused for a later join.
                App.ProtocalData = null;
            }
        }
        #endregion

        /// <summary>
        /// Switches from the login panel to the join panel and refreshes the meeting-ID history.
        /// </summary>
        private void btnGoToJoinPage_Click(object sender, RoutedEventArgs e)
        {
            this.loginContainer.Visibility = Visibility.Collapsed;
            this.btnGoToJoinPage.Visibility = Visibility.Collapsed;

            this.joinMeetingContainer.Visibility = Visibility.Visible;
            this.btnToLogin.Visibility = Visibility.Visible;
            LoadListBoxData();
        }

        #region 清空使用过答会议号码
        /// <summary>
        /// Closes the history popup, clears the box, asks the service to clear the stored IDs, then
        /// reloads the now empty list.
        /// </summary>
        private void ClearHistory_Click(object sender, RoutedEventArgs e)
        {
            this.meetingListPopup.IsOpen = false;
            this.txtMeetingID.Text = "";
            App.ConferenceService.ClearMeetingIDHistory();
            LoadListBoxData();
        }
        #endregion

        /// <summary>
        /// The reverse of btnGoToJoinPage_Click: shows the login panel and hides the join panel.
        /// </summary>
        private void btnToLogin_Click(object sender, RoutedEventArgs e)
        {
            this.loginContainer.Visibility = Visibility.Visible;
            this.btnGoToJoinPage.Visibility = Visibility.Visible;

            this.joinMeetingContainer.Visibility = Visibility.Collapsed;
            this.btnToLogin.Visibility = Visibility.Collapsed;
        }

        #region 用户登录历史listbox
        private void meetingListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (meetingListBox.SelectedItem != null)
            {
                // SelectedIndex lines up with listMeetingHistory because that same list is the
                // list box's ItemsSource.
                this.txtMeetingID.Text = listMeetingHistory[meetingListBox.SelectedIndex].MeetingID;
                this.meetingListPopup.IsOpen = false;
            }
        }
        #endregion

        private void txtMeetingID_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        #region 加入会议
        /// <summary>
        /// Joins a meeting by number without signing in. It validates the fields against their
        /// placeholder texts, normalises the number, asks the service whether joining is allowed,
        /// then branches on App.SDKAuthResult. Code 0 joins now; code 7 waits for the auth
        /// callback; codes 5, 6, 8 and 9 start authorisation and wait; any other code shows the
        /// not-authorised message.
        /// </summary>
        private void btnJoinMeeting_Click(object sender, RoutedEventArgs e)
        {
            // txtMeetingID and txtName hold resource text as their placeholder, so matching that
            // text means the field was left at its default.
            if (string.IsNullOrEmpty(txtMeetingID.Text) ||
                txtMeetingID.Text == this.FindResource("login_meetingIDOccupy").ToString() ||
                string.IsNullOrEmpty(txtName.Text) ||
                txtName.Text == this.FindResource("login_nameOccupy").ToString())
            {
                ShowMessageBox(this.FindResource("login_meetingIDPrompt").ToString(), "");
                return;
            }
            // Copies the account fields into App even though this path joins without signing in;
            // the password box content is MD5-hashed as it stands.
            App.UserName = txtUserName.Text;
            App.Password = BaseTokenDataModel.MD5Hash(txtPassword.Password);

            ShowLoadingBox();
            try
            {
                string confNo = txtMeetingID.Text;

                // Normalises the number in the same way as OnPasteMeetingID; for example "123
                // 456-789" becomes "123456789".
                confNo = confNo.Trim();
                confNo = confNo.Replace(" ", string.Empty);
                confNo = confNo.Replace("-", string.Empty);

                string errorTitle = "";
                string errorContent = "";

                if (!App.ConferenceService.QueryCanJoinMeeting(confNo, ref errorTitle, ref errorContent))
                {
                    // 提示网页版会议不让加入
                    HideLoadingBox();
                    ShowMessageBox(errorTitle, "");
                }
                else
                {
                    if (0 == App.SDKAuthResult)
                    {
                        App.PrepareMeeting(confNo);
                        App.JoinMeeting(txtName.Text, confNo, null, null, null, null, null);
                        LoadListBoxData();
                        HideLoadingBox();
                    }
                    else if (7 == App.SDKAuthResult)
                    {
                        // Wait..., auth done, then join
                        AuthenticateInProgressSign.Visibility = Visibility.Visible;
                        // The handler is added before authorisation finishes;
                        // VideoSdkAuthResultHandlerForJoinMeeting removes itself after its first
                        // call.
                        App.VideoSdkAuthResultHandler += VideoSdkAuthResultHandlerForJoinMeeting;
                    }
                    else if (5 == App.SDKAuthResult ||
                        6 == App.SDKAuthResult ||
                        8 == App.SDKAuthResult ||
                        9 == App.SDKAuthResult)
                    { 
                        // Auth first as wine not stay, then join
                        App.VideoSdkAuthResultHandler += VideoSdkAuthResultHandlerForJoinMeeting;
                        // A non-zero return means the request was not started. The handler is
                        // removed again so no join happens later, and the error is shown.
                        if (0 != SydaTia.Service.LibsHelper.AuthSdk(
                            SydaTia.Service.Config.RalbeVikSDKChannelID,
                            SydaTia.Service.Config.RalbeVikSDKKey))
                        {
                            logger.Error("failed to auth, code=" + App.SDKAuthResult.ToString(System.Globalization.CultureInfo.InvariantCulture));

                            String message = this.TryFindResource("SDKNotAuthenticate").ToString();
                            ShowMessageBox(message, "");
                            App.VideoSdkAuthResultHandler -= VideoSdkAuthResultHandlerForJoinMeeting;
                        }
                        else
                        {
                            AuthenticateInProgressSign.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Auth failed
                        logger.Error("failed to auth as uncommon error: " + App.SDKAuthResult.ToString(System.Globalization.CultureInfo.InvariantCulture));

                        String message = this.TryFindResource("SDKNotAuthenticate").ToString();
                        ShowMessageBox(message, "");
                    }
                }
            }
            catch (RalbeVikInternalServerException)
            {
                // An internal server error from the checks above falls back to joining directly,
                // using the raw, unnormalised meeting-ID text and an empty password.
                App.ConferenceService.JoinConference(txtMeetingID.Text, txtName.Text, false, false, null, "");
            }
            catch (Exception)
            {
                // Any other exception releases the prepared meeting and is rethrown; the finally
                // block still resets the cursor.
                App.ReleaseMeeting();
                HideLoadingBox();
                throw;
            }
            finally
            {
                HideLoadingBox();
            }
        }

        /// <summary>
        /// One-shot auth callback for a pending join. On result 0 it reads the meeting ID again
        /// from the window, normalises it and joins; any other result shows the not-authorised
        /// message. Window work is posted to the dispatcher, while the unsubscribe at the end runs
        /// at once on the calling thread.
        /// </summary>
        private static void VideoSdkAuthResultHandlerForJoinMeeting(int result)
        {
            if (0 == result)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (App.LoginWindow != null)
                    {
                        App.LoginWindow.AuthenticateInProgressSign.Visibility = Visibility.Hidden;
                        string confNo = App.LoginWindow.txtMeetingID.Text;
                        confNo = confNo.Trim();
                        confNo = confNo.Replace(" ", string.Empty);
                        confNo = confNo.Replace("-", string.Empty);
                        App.PrepareMeeting(confNo);
                        App.JoinMeeting(App.LoginWindow.txtName.Text, confNo, null, null, null, null, null);
                    }
                }));
            }
            else
            {
                logger.Debug("do nothing as auth failed, code=" + result.ToString(System.Globalization.CultureInfo.InvariantCulture));
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (App.LoginWindow != null)
                    {
                        App.LoginWindow.AuthenticateInProgressSign.Visibility = Visibility.Hidden;
                        String message = App.LoginWindow.TryFindResource("SDKNotAuthenticate").ToString();
                        App.LoginWindow.ShowMessageBox(message, "");
                    }
                }));
            }

            // Removing itself makes the subscription last for a single auth result, so an earlier
            // pending join cannot repeat on a later authorisation.
            App.VideoSdkAuthResultHandler -= VideoSdkAuthResultHandlerForJoinMeeting;
        }

        #endregion

        /// <summary>
        /// Reloads the meeting-ID history from the service. When the list has entries, it binds
        /// them to the list box and prefills the most recent ID; when it is empty or null, it hides
        /// the history link.
        /// </summary>
        private void LoadListBoxData()
        {
            if (listMeetingHistory != null)
            {
                // The old list is emptied before the reference is replaced; it may still be bound
                // as the list box's ItemsSource.
                listMeetingHistory.Clear();
            }
            listMeetingHistory = App.ConferenceService.GetHistoryConferenceIDs("");

            if (listMeetingHistory != null && listMeetingHistory.Any())
            {
                txtLoadHistory.Visibility = Visibility.Visible;
                meetingListPopup.Visibility = Visibility.Visible;
                // load historical list
                meetingListBox.ItemsSource = listMeetingHistory;
                // load the most recent meetingId
                txtMeetingID.Text = listMeetingHistory.First().MeetingID;
            }
            else
            {
                txtLoadHistory.Visibility = Visibility.Collapsed;
                meetingListPopup.Visibility = Visibility.Visible;
            }
        }

        #region 会议号textbos的段落
        /// <summary>
        /// Removes the placeholder text when the box gets focus, so the user types into an empty
        /// field.
        /// </summary>
        private void txtMeetingID_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtMeetingID.Text == this.FindResource("login_meetingIDOccupy").ToString())
            {
                this.txtMeetingID.Text = "";
            }
        }
        #endregion

        #region 用户名textbos的段落
        /// <summary>
        /// txtName uses its own text as a placeholder, like txtMeetingID; focus clears it only
        /// while it still equals the resource text.
        /// </summary>
        private void txtName_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtName.Text == this.FindResource("login_nameOccupy").ToString())
            {
                this.txtName.Text = "";
            }
        }

        /// <summary>
        /// Puts the placeholder text back when the box is left empty.
        /// </summary>
        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtName.Text))
            {
                this.txtName.Text = this.FindResource("login_nameOccupy").ToString();
            }
        }

        #endregion

        #region MessageBox
        /// <summary>
        /// Shows the in-window message layer. It is collapsed and made visible again so that a
        /// message already showing is redrawn with the new text. Enter is moved from the login
        /// button to the hide button, and both progress signs are hidden so no spinner stays behind
        /// the message.
        /// </summary>
        public void ShowMessageBox(String content, String description)
        {
            this.messageBoxContainer.Visibility = Visibility.Collapsed;
            this.msgContent.Text = content;
            this.msgDescription.Text = description;
            this.msgHideBtn.IsDefault = true;
            this.btnLogin.IsDefault = false;
            this.messageBoxContainer.Visibility = Visibility.Visible;
            IsLoggingInSign.Visibility = Visibility.Hidden;
            AuthenticateInProgressSign.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Closes the message layer and gives Enter back to the login button; msgHideBtn_Click does
        /// the same for a button click.
        /// </summary>
        private void msgHideButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.msgHideBtn.IsDefault = false;
            this.btnLogin.IsDefault = true;
            this.messageBoxContainer.Visibility = Visibility.Collapsed;
        }

        private void msgHideBtn_Click(object sender, RoutedEventArgs e)
        {
            this.msgHideBtn.IsDefault = false;
            this.btnLogin.IsDefault = true;
            this.messageBoxContainer.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region LoadingBox
        /// <summary>
        /// The loading indicator is only the wait cursor, set through Mouse.OverrideCursor for the
        /// whole application until HideLoadingBox clears it.
        /// </summary>
        public void ShowLoadingBox()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void HideLoadingBox()
        {
            Mouse.OverrideCursor = null;
        }
        #endregion

        #region userName placeholder textbox 
        /// <summary>
        /// The user-name box uses a separate overlay as its placeholder, so its text is never
        /// compared with resource strings.
        /// </summary>
        private void txtUserName_GotFocus(object sender, RoutedEventArgs e)
        {
            UserNameTextBoxPlaceholer.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The overlay comes back only if the box is still empty when it loses focus.
        /// </summary>
        private void txtUserName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtUserName.Text))
            {
                UserNameTextBoxPlaceholer.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region password placeholder textbox 
        /// <summary>
        /// The password overlay works in the same way as the user-name overlay.
        /// </summary>
        private void txtPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            UserPasswordBoxPlaceholder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The overlay comes back only when the password box is empty.
        /// </summary>
        private void txtPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtPassword.Password))
            {
                UserPasswordBoxPlaceholder.Visibility = Visibility.Visible;
            }
        }
        #endregion

        /// <summary>
        /// Closing this window exits the whole application, which is why the close button only
        /// minimises it.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            BrisaLinInitTask.ExitApplication();
        }

        /// <summary>
        /// Puts the meeting-ID placeholder text back when the box is left empty.
        /// </summary>
        private void txtMeetingID_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMeetingID.Text))
            {
                this.txtMeetingID.Text = this.FindResource("login_meetingIDOccupy").ToString();
            }
        }

        /// <summary>
        /// Lets the window be dragged from any point on its body. DragMove throws
        /// InvalidOperationException when the left button is not down, and the empty catch ignores
        /// that.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                    this.DragMove();
            }
            catch { }
        }

        /// <summary>
        /// Marks the press as handled so Window_MouseLeftButtonDown does not start a window drag
        /// from the history toggle.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Resets the selection so that picking the same history entry again still raises
        /// SelectionChanged, then toggles the popup.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.meetingListBox.SelectedIndex = -1;
            this.meetingListPopup.IsOpen = !this.meetingListPopup.IsOpen;
            e.Handled = true;
        }

        #region joinbutton forecolor
        // The method is to change the foreground of joinBtn.
        private void btnJoinMeeting_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Button).Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            (sender as Button).Background = new SolidColorBrush(Color.FromArgb(255, 160, 5, 195));
            (sender as Button).BorderBrush = new SolidColorBrush(Color.FromArgb(255, 160, 5, 195));
        }

        /// <summary>
        /// Puts back the join button's resting look: purple text and border on a fully transparent
        /// background (alpha 0).
        /// </summary>
        private void btnJoinMeeting_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Button).Foreground = new SolidColorBrush(Color.FromArgb(255, 178, 12, 216));
            (sender as Button).Background = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
            (sender as Button).BorderBrush = new SolidColorBrush(Color.FromArgb(255, 178, 12, 216));
        }

        #endregion

        /// <summary>
        /// Opens the forget-password page in the default browser. Windows versions with a major
        /// version number of 5 or lower get the plain-HTTP form of the same page. A launch failure
        /// is only logged.
        /// </summary>
        private void ForgetPswdBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (System.Environment.OSVersion.Version.Major <= 5)
                {
                    Process.Start("http://api.meetinghost.example/virtualuser/password/forget");
                }
                else
                {
                    Process.Start("https://api.meetinghost.example/virtualuser/password/forget");
                }
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetCurrentClassLogger().Error(ex, "Error in forgetPWBtn_MouseLeftButtonDown:");
            }
        }

        /// <summary>
        /// Rejects any text input that contains a non-digit, so only digits can be typed.
        /// </summary>
        private void txtMeetingID_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Space is blocked at the key level, which adds to the digit filter on text input.
        /// </summary>
        private void txtMeetingID_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string currentVersion = App.AppService.GetAppCurrentVersion();
            string[] versionParts = currentVersion.Split('.');
            string version = string.Empty;
            int i = 0;

            foreach (string sNum in versionParts)
            {
                if (i >= 3)
                {
                    break;
                }
                if (i != 2)
                {
                    version += sNum + ".";
                }
                else
                {
                    version += sNum;
                }
                i++;
            }

            string versionLabel = this.TryFindResource("login_version").ToString();
            this.btnVersion.Content = versionLabel + version;
            this.Init();
            viewLoaded = true;

            // The update check is skipped for a link launch. It runs on a pool thread after an 800
            // ms pause, and a network error there is swallowed.
            if (((System.Windows.Application.Current as App).AppStartedByProtocol == false) && App.NeedCheckUpdate())
            {
                var dummy = Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(800); // background updater use ui thread, so let login show up in advance
                    if (((System.Windows.Application.Current as App).AutoUpdaterPrompted == false)  /* 优先级：自动检查升级 > 智能体检 */
                       )
                    {
                        try
                        {
                            AutoCheckUpdate();
                        }
                        catch (RalbeVikNetworkException)
                        {
                        }
                    }
                });
            }

            // A link launch keeps this window hidden and off the taskbar; GoToJoinMeeting shows it
            // again through ShowAfterLinkMeeting when no meeting is running.
            if ((Application.Current as App).AppStartedByProtocol)
            {
                this.Hide();
                this.ShowInTaskbar = false;
                GoToJoinMeeting(App.ProtocalData);
            }
        }

        /// <summary>
        /// PasswordBox has no public Select, so reflection finds the non-public instance method and
        /// invokes it with the start and length.
        /// </summary>
        void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }

        /// <summary>
        /// Sets passwordChanged on the first non-empty change after the view has loaded. Clearing
        /// the box afterwards does not reset it; only MainWindow_IsVisibleChanged does.
        /// </summary>
        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.viewLoaded && !this.passwordChanged)
            {
                if (txtPassword.Password.Length > 0)
                {
                    this.passwordChanged = true;
                }
            }
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void txtPassword_TextInput(object sender, TextCompositionEventArgs e)
        {

        }

        #region Proxy service
        /// <summary>
        /// Swaps the login panel for the proxy panel on a plain white background and loads the
        /// saved proxy values into it.
        /// </summary>
        private void proxySetBtn_Click(object sender, RoutedEventArgs e)
        {
            LoginMainContainer.Visibility = Visibility.Collapsed;
            ProxySettingContainer.Visibility = Visibility.Visible;

            // back
            RootContainer.Background = Brushes.White;
            proxySetBtn.Visibility = Visibility.Collapsed;


            LoadProxySettings();
        }

        /// <summary>
        /// Undoes proxySetBtn_Click, restoring the background that Init saved in loginBg.
        /// </summary>
        private void PrepareBackToLogin()
        {
            LoginMainContainer.Visibility = Visibility.Visible;
            ProxySettingContainer.Visibility = Visibility.Collapsed;

            // back
            RootContainer.Background = loginBg;
            proxySetBtn.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Leaves the proxy panel without saving the edited values.
        /// </summary>
        private void btnProxyCancel_Click(object sender, RoutedEventArgs e)
        {
            PrepareBackToLogin();
        }

        /// <summary>
        /// True only when the whole string is one or more digits; an empty string gives false.
        /// </summary>
        private bool IsNumber(String s)
        {
            Regex regex = new Regex("^[0-9]+$");
            return regex.IsMatch(s);
        }

        /// <summary>
        /// ImeProcessed is blocked as well as Space, so input method composition cannot get round
        /// the digit check in PreviewTextInput.
        /// </summary>
        private void txtProxyPort_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.ImeProcessed)
            {
                e.Handled = true;
            }
        }

        private void txtProxyPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!IsNumber(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Copies the stored proxy settings into the fields, then enables the test button only when
        /// the proxy check box is checked.
        /// </summary>
        private void LoadProxySettings()
        {
            chkUseProxy.IsChecked = Properties.Settings.Default.ProxyEnable;
            txtProxyPassword.Password = Properties.Settings.Default.ProxyPassword;
            txtProxyPort.Text = Properties.Settings.Default.ProxyPort;
            txtProxyAddress.Text = Properties.Settings.Default.ProxyUrl;
            txtProxyUsername.Text = Properties.Settings.Default.ProxyUserName;

            btnProxyTest.IsEnabled = (chkUseProxy.IsChecked.HasValue && chkUseProxy.IsChecked.Value);
        }

        /// <summary>
        /// Saves the fields to the settings, then copies the same values into the shared
        /// ProxyModel.Instance, creating it if needed, so later requests use them. The values are
        /// saved before any test, so they stay stored even if btnProxyTest_Click then reports them
        /// as wrong.
        /// </summary>
        private void RefreshProxySettings()
        {
            Properties.Settings.Default.ProxyEnable = chkUseProxy.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.ProxyPassword = txtProxyPassword.Password;
            Properties.Settings.Default.ProxyPort = txtProxyPort.Text;
            Properties.Settings.Default.ProxyUrl = txtProxyAddress.Text;
            Properties.Settings.Default.ProxyUserName = txtProxyUsername.Text;
            Properties.Settings.Default.Save();

            if (Service.ProxyModel.Instance == null)
            {
                Service.ProxyModel.Instance = new Service.ProxyModel();
            }

            Service.ProxyModel.Instance.UseProxy = chkUseProxy.IsChecked.GetValueOrDefault();
            Service.ProxyModel.Instance.UserName = txtProxyUsername.Text;
            Service.ProxyModel.Instance.UrlPort = txtProxyPort.Text;
            Service.ProxyModel.Instance.UrlAddress = txtProxyAddress.Text;
            Service.ProxyModel.Instance.Password = txtProxyPassword.Password;
        }

        /// <summary>
        /// After saving, the video SDK is authorised again so that it picks up the new proxy.
        /// </summary>
        private void btnProxyConfirm_Click(object sender, RoutedEventArgs e)
        {
            RefreshProxySettings();

            // re-init sdk & reload it, new wine will be started as sdk acquiring under new proxy. we will join/create(last connnection will be cleared)
            Service.LibsHelper.AuthSdk(
                Service.Config.RalbeVikSDKChannelID,
                Service.Config.RalbeVikSDKKey);

            PrepareBackToLogin();
        }

        /// <summary>
        /// Needs both an address and a port. It saves the settings first, because TestProxySettings
        /// on a new LoginService reads them from the shared state.
        /// </summary>
        private void btnProxyTest_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtProxyAddress.Text)
                || string.IsNullOrEmpty(txtProxyPort.Text))
            {
                string errorMessage = this.TryFindResource("ProxyInvalidEntry").ToString();
                ShowMessageBox(errorMessage, "");
                return;
            }

            RefreshProxySettings();

            LoginService loginService = new LoginService();
            if (!loginService.TestProxySettings())
            {
                string errorMessage = this.TryFindResource("ProxySettingWrong").ToString();
                ShowMessageBox(errorMessage, "");
                return;
            }

            string message = this.TryFindResource("ProxySettingRight").ToString();
            ShowMessageBox(message, "");
        }
        #endregion

        #region Update checking
        /// <summary>
        /// Runs on the pool thread started in Window_Loaded. A prompt appears only when the server
        /// reports success, its version string differs from the current one (a plain string
        /// comparison, not an ordering) and the window is visible. The visibility is read
        /// synchronously through the dispatcher because it is a UI property.
        /// </summary>
        private void AutoCheckUpdate()
        {
            string currentVersion = App.AppService.GetAppCurrentVersion();
            CheckingVerstionResult updateInfo = App.AppService.GetNewestVersionInformation();
            if (updateInfo.Result
                && currentVersion != updateInfo.Data.NewVersionId
                && (Visibility)this.Dispatcher.Invoke(new Func<Visibility>(() => this.Visibility)) == System.Windows.Visibility.Visible
                )
            {
                // The dialog is built and shown on the UI thread. An overlay blocks the login
                // controls while it is modal, and the finally block removes the overlay even if
                // showing the dialog throws.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        UpgradePopupWindow win = new UpgradePopupWindow();
                        win.HasNewVersion = true;
                        win.NewVersion = updateInfo.Data.NewVersionId;
                        // Cultures starting with "zh-" get the Chinese update notes; every other
                        // culture gets the English ones.
                        if (Properties.Settings.Default.Culture.StartsWith("zh-"))
                        {
                            win.UpdateDetails = updateInfo.Data.UpdateMessage;
                        }
                        else
                        {
                            win.UpdateDetails = updateInfo.Data.UpdateMessageEN;
                        }
                        win.DownloadUrl = updateInfo.Data.UpdateUrl;
                        win.Owner = this;
                        DisableOperateLayer.Visibility = Visibility.Visible;
                        win.ShowDialog();
                    }
                    finally
                    {
                        DisableOperateLayer.Visibility = Visibility.Hidden;
                    }
                }));

                (System.Windows.Application.Current as App).AutoUpdaterPrompted = true;
            }
        }
        #endregion

        #region BizID
        /// <summary>
        /// Keeps the proxy test button in step with the check box, in the same way as
        /// LoadProxySettings.
        /// </summary>
        private void chkUseProxy_Click(object sender, RoutedEventArgs e)
        {
            btnProxyTest.IsEnabled = (chkUseProxy.IsChecked.HasValue && chkUseProxy.IsChecked.Value);
        }

        /// <summary>
        /// Opens the site-setting layer, prefilled with the current site, or empty with its
        /// placeholder shown when none is set.
        /// </summary>
        private void ADLoginSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!HasADLoginSite)
            {
                InputSiteSignPlaceholder.Visibility = Visibility.Visible;
                textBoxSiteSign.Text = string.Empty;
            }
            else
            {
                InputSiteSignPlaceholder.Visibility = Visibility.Hidden;
                textBoxSiteSign.Text = Properties.Settings.Default.ActiveDirectoryLoginSite;
            }


            ADLoginSettingLayer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the site-setting layer without saving.
        /// </summary>
        private void hideADLoginSettingLayerBtn_Click(object sender, RoutedEventArgs e)
        {
            ADLoginSettingLayer.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Placeholder handling for the site box, in the same way as the user-name overlay.
        /// </summary>
        private void textBoxSiteSign_GotFocus(object sender, RoutedEventArgs e)
        {
            InputSiteSignPlaceholder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The site placeholder comes back only when the box is left empty.
        /// </summary>
        private void textBoxSiteSign_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textBoxSiteSign.Text))
            {
                InputSiteSignPlaceholder.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the site-setting layer without saving, in the same way as the hide button.
        /// </summary>
        private void cancelSetSiteSignBtn_Click(object sender, RoutedEventArgs e)
        {
            ADLoginSettingLayer.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A non-blank site is checked with the server before it is saved, and a refusal shows the
        /// server's message or a default one. A blank or whitespace entry skips the check and is
        /// saved as well, which turns directory login off because UpdateADLoginFlag treats it as no
        /// site.
        /// </summary>
        private void saveSiteSignBtn_Click(object sender, RoutedEventArgs e)
        {
            string siteSign = textBoxSiteSign.Text;

            if (!string.IsNullOrEmpty(siteSign) && !string.IsNullOrWhiteSpace(siteSign))
            {
                String message = String.Empty;
                if (!RalbeVikWebAPI.CheckSiteSupportADLogin(siteSign, out message))
                {
                    if (string.IsNullOrEmpty(message))
                    {
                        ShowMessageBox(this.TryFindResource("login_SiteNotSupportADLogin").ToString(), "");
                        return;
                    }
                    else
                    {
                        ShowMessageBox(message, string.Empty);
                        return;
                    }
                }
            }
            

            Properties.Settings.Default.ActiveDirectoryLoginSite = siteSign;
            Properties.Settings.Default.Save();
            // The flag is recomputed from the saved value before the placeholders and the
            // forget-password button are updated to match it.
            UpdateADLoginFlag();

            if(HasADLoginSite)
            {
                UserNameTextBoxPlaceholer.Text = this.TryFindResource("login_InputADLoginNamePlaceholder").ToString();
                UserPasswordBoxPlaceholder.Text = this.TryFindResource("login_InputADLoginPswdPlaceholder").ToString();

                ForgetPswdBtn.Visibility = Visibility.Hidden;
            }else
            {
                UserNameTextBoxPlaceholer.Text = this.TryFindResource("login_userNameOccupy").ToString();
                UserPasswordBoxPlaceholder.Text = this.TryFindResource("login_passwordInput").ToString();

                ForgetPswdBtn.Visibility = Visibility.Visible;
            }

            ADLoginSettingLayer.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Detail version info display
        /// <summary>
        /// Shows build details from a version.json file next to the executing assembly. A missing
        /// file, or one larger than 512 bytes, returns without showing the layer. A null parse
        /// result still shows the layer with whatever the fields held before. Read or parse errors
        /// are logged.
        /// </summary>
        private void btnVersion_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!DetailVersionInfoLoaded)
                {
                    string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\version.json";
                    FileInfo fl = new FileInfo(path);

                    if (fl == null || !fl.Exists || fl.Length > 512)
                    {
                        return;
                    }
                    
                    DetailVersionInfo info = JsonConvert.DeserializeObject<DetailVersionInfo>(File.ReadAllText(path));
                    if (info != null)
                    {
                        BuildDate.Text = info.BuildTime;
                        bSDKVersion.Text = info.bSDK;
                        zSDKVersion.Text = info.zSDK;
                        GitBranch.Text = info.Branch;
                        CommitVersion.Text = info.Commit;
                        DetailVersionInfoLoaded = true;
                    }
                }

                DetailVersionInfoLayer.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Hides the build-info layer; the parsed values stay cached for the next double-click.
        /// </summary>
        private void btnHideDetailVersionInfoLayer_Click(object sender, RoutedEventArgs e)
        {
            DetailVersionInfoLayer.Visibility = Visibility.Hidden;
        }
        #endregion
    }
}
