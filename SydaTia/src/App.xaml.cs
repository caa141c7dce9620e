/*
 * Starts the program and keeps its shared state in statics. OnStartup loads the culture's strings
 * and the proxy, reads a meeting link from the command line, sets up the meeting engine with four
 * callbacks and shows the login window. The engine's callbacks do three things: they store the
 * authentication result, end the meeting process when the status says ended, and drive the
 * recording conversion window on the UI thread. JoinMeeting and StartMeeting call PrepareMeeting
 * first, and ReleaseMeeting undoes it, which keeps InMeetingProcess, CurrentMeetingNumber and the
 * registered buttons in step. The head picture and the exclusive room are loaded lazily on first
 * read, and unhandled UI exceptions become localized messages in the active window.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NLog;
using SydaTia.Models.Response;
using SydaTia.Properties;
using SydaTia.Service;
using SydaTia.ServiceLogic;
using SydaTia.ViewModels;

namespace SydaTia
{
    /// <summary>
    /// The start of the program: loads the settings and strings, sets up the meeting engine and
    /// shows the login window. Its statics hold the signed-in account and the meeting in progress.
    /// </summary>
    public partial class App : Application
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The engine's status code of a meeting that has ended.
        /// </summary>
        private const int MeetingStatusEnded = 3;

        /// <summary>
        /// Not an engine code: authentication has been asked for and its result has not come back.
        /// </summary>
        private const int SDKAuthInProgress = 7;

        #region Account
        public static string UserName;
        public static string Password;
        public static string NickName;
        public static string SiteURL;
        public static string MyDepartmentId;
        public static string PrivateMeetingNumber;
        public static string HeadPictureUrl;
        public static string IMAppKey;
        public static string IMAccount;
        public static string IMToken;
        public static AccountType AccountType;
        public static int PrivateMeetingRoomCapacity;
        public static int MeetingMaxCapacity;
        public static bool SupportLiveStreaming;
        public static bool SupportIM;
        public static bool IMLoginSuccess;
        public static bool OriginalAutoStartStatus;
        public static bool OriginalRememberedMe;
        public static bool PasswordNotChanged;
        public static BitmapImage HeadPicutureBitmapImage;
        #endregion

        #region Engine and meeting state
        /// <summary>
        /// Starts at SDKAuthInProgress, and 0 means the engine authenticated: JoinMeetingControl
        /// refuses to join on any other value. OnStartup sets AUTHRET_NONE's value when set-up
        /// fails without a result.
        /// </summary>
        public static int SDKAuthResult = SDKAuthInProgress;
        /// <summary>
        /// Raised by OnAuthenticationReturn only after SDKAuthResult is stored, so a handler that
        /// reads SDKAuthResult sees the new code.
        /// </summary>
        public static event LibsHelper.CallbackDelegateAuthenticationReturn VideoSdkAuthResultHandler;
        /// <summary>
        /// Set by PrepareMeeting and cleared by ReleaseMeeting; JoinMeetingControl refuses a join
        /// while it is true.
        /// </summary>
        public static bool InMeetingProcess;

        /// <summary>
        /// The number of the meeting being joined or started, or null.
        /// </summary>
        public static string CurrentMeetingNumber { get; private set; }

        /// <summary>
        /// Raised with the file's path when the engine has converted a recording.
        /// </summary>
        public static event Action<string> RecordingFileConverted;
        #endregion

        #region Windows and buttons
        public static MainWindow TheVCMainWindow;
        public static LoginWindow LoginWindow;
        public static CustomerServiceChatWindow ServiceChatWindow;
        /// <summary>
        /// Registered by the windows that own these buttons; SetMeetingButtonsEnabled skips any
        /// that are still null.
        /// </summary>
        public static Button ExclusiveUserQuickStartBtn;
        public static Button JoinBtnInLoginWindow;
        public static Button ReturnLoginBtn;
        /// <summary>
        /// Made on the first progress callback and reused after that; when conversion ends it is
        /// hidden, not closed.
        /// </summary>
        private static RecordingFileConvertProgressWindow convertProgressWindow;
        #endregion

        public static ProtocalModel ProtocalData;

        #region Services
        public static ConferenceService ConferenceService = new ConferenceService();
        public static AccountService AccountService = new AccountService();
        public static AppService AppService = new AppService();
        public static LoginService LoginService = new LoginService();
        public static RecordService RecordService = new RecordService();
        #endregion

        private bool appStartedByProtocol;

        /// <summary>
        /// True when the program was started by a meeting link on its command line.
        /// </summary>
        public bool AppStartedByProtocol
        {
            get { return appStartedByProtocol; }
        }

        public bool AutoUpdaterPrompted { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Bootstrap.Initialize();
            LoadSettings();

            // Null when no argument holds a readable link, which leaves AppStartedByProtocol
            // false.
            ProtocalData = ReadProtocolLink(e.Args);
            appStartedByProtocol = ProtocalData != null;

            // Reset before Initialize so that any result the engine reports during Initialize
            // overwrites it, and the check below can tell whether no result came.
            SDKAuthResult = SDKAuthInProgress;
            Meeting.SharedInstance.Initialize(Settings.Default.Culture, OnMeetingStatusChanged, OnAuthenticationReturn,
                OnRecordingConverted, OnRecordingConvertProgress);
            if (!Meeting.SharedInstance.Initialized && SDKAuthResult == SDKAuthInProgress)
            {
                // Set-up failed before authentication was asked for, so no result will come.
                SDKAuthResult = (int)AuthResult.AUTHRET_NONE;
            }
            Meeting.SharedInstance.SetFixedRecordingPath();

            new LoginWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Meeting.SharedInstance.ReleaseSDK();
            base.OnExit(e);
        }

        /// <summary>
        /// Picks the strings of the culture in the settings and hands the stored proxy to the
        /// services.
        /// </summary>
        private void LoadSettings()
        {
            // Any culture setting beginning with zh, such as zh-TW, gives zh-cn; every other one,
            // such as fr-FR, gives en-us, so only two string dictionaries are ever loaded.
            string culture = Settings.Default.Culture.Trim().ToLowerInvariant().StartsWith("zh") ? "zh-cn" : "en-us";
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            // The merged dictionary supplies the keys that FindResource looks up, including those
            // in the exception handler below, so it is loaded before the first window is shown.
            Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri(string.Format("pack://application:,,,/Resources/Strings.{0}.xaml", culture))
            });

            ProxyModel.Instance = new ProxyModel
            {
                UseProxy = Settings.Default.ProxyEnable,
                UrlAddress = Settings.Default.ProxyUrl,
                UrlPort = Settings.Default.ProxyPort,
                UserName = Settings.Default.ProxyUserName,
                Password = Settings.Default.ProxyPassword
            };
        }

        /// <summary>
        /// A meeting link is scheme://{json}, the JSON URL-encoded, with ProtocalModel's fields.
        /// </summary>
        private static ProtocalModel ReadProtocolLink(string[] args)
        {
            // Only the first argument containing :// is read, and all other arguments are ignored.
            string link = args.FirstOrDefault(arg => arg.Contains("://"));
            if (link == null)
            {
                return null;
            }
            try
            {
                // Everything after the first :// is unescaped, then surrounding spaces and
                // trailing slashes are cut: %7B%22a%22%3A1%7D/ becomes {"a":1}.
                string json = Uri.UnescapeDataString(link.Substring(link.IndexOf("://") + 3)).Trim().TrimEnd('/');
                var serializer = new DataContractJsonSerializer(typeof(ProtocalModel));
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    // The as cast gives null if the result is not a ProtocalModel; malformed JSON
                    // throws and lands in the catch.
                    return serializer.ReadObject(stream) as ProtocalModel;
                }
            }
            catch (Exception ex)
            {
                // A bad link is logged and treated as no link, so the program starts as if it had
                // been opened normally.
                logger.Error(ex, "unreadable meeting link: " + link);
                return null;
            }
        }

        #region Engine callbacks
        private static void OnAuthenticationReturn(int result)
        {
            SDKAuthResult = result;
            // Copying the delegate first means a subscriber that unsubscribes on another thread
            // cannot leave a null between the check and the call.
            var handler = VideoSdkAuthResultHandler;
            if (handler != null)
            {
                handler(result);
            }
        }

        private static void OnMeetingStatusChanged(int status, int reason)
        {
            logger.Info(string.Format("meeting status {0}, reason {1}", status, reason));
            // Only the ended status releases the meeting process; every other status is just
            // logged.
            if (status == MeetingStatusEnded)
            {
                ReleaseMeeting();
            }
        }

        private static void OnRecordingConvertProgress(int percentageOfProgress)
        {
            // The window is touched only on the UI thread, through BeginInvoke, whatever thread
            // the engine calls from.
            Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (convertProgressWindow == null)
                {
                    convertProgressWindow = new RecordingFileConvertProgressWindow();
                }
                convertProgressWindow.SetConvertProgress(percentageOfProgress);
                // Show on a window that is already visible does nothing, so only the first
                // progress step actually opens it.
                convertProgressWindow.Show();
            }));
        }

        private static void OnRecordingConverted(bool success, int result, IntPtr path)
        {
            // The native path is turned into a string at once, on the callback's thread, so the
            // queued action carries a managed string instead of the pointer.
            string file = Marshal.PtrToStringAuto(path);
            logger.Info(string.Format("recording converted: {0}, code {1}, {2}", success, result, file));
            Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Null when conversion ended without any progress report.
                if (convertProgressWindow != null)
                {
                    convertProgressWindow.Hide();
                }
                var handler = RecordingFileConverted;
                // The window is hidden whatever the outcome, but RecordingFileConverted is raised
                // only on success.
                if (success && handler != null)
                {
                    handler(file);
                }
            }));
        }
        #endregion

        #region Meeting process
        public static void PrepareMeeting(string meetingNo)
        {
            logger.Info("preparing meeting " + meetingNo);
            // InMeetingProcess and the disabled buttons block a second join or start until
            // ReleaseMeeting runs.
            InMeetingProcess = true;
            CurrentMeetingNumber = meetingNo;
            SetMeetingButtonsEnabled(false);
        }

        public static void PrepareStartMeeting(string meetingNo)
        {
            logger.Info("preparing to start meeting " + meetingNo);
            PrepareMeeting(meetingNo);
        }

        public static void ReleaseMeeting()
        {
            InMeetingProcess = false;
            CurrentMeetingNumber = null;
            SetMeetingButtonsEnabled(true);
            // Queued on the UI thread; the null check covers a release that happens before a login
            // window is registered.
            Current.Dispatcher.BeginInvoke(new Action(() => LoginWindow?.ShowAfterLinkMeeting()));
        }

        private static void SetMeetingButtonsEnabled(bool enabled)
        {
            // Skipping null buttons lets this run before every window has registered its button.
            Action update = () =>
            {
                foreach (var button in new[] { JoinBtnInLoginWindow, ReturnLoginBtn, ExclusiveUserQuickStartBtn })
                {
                    if (button != null)
                    {
                        button.IsEnabled = enabled;
                    }
                }
            };
            // Runs at once when already on the UI thread and is queued otherwise, because
            // ReleaseMeeting is also reached from the engine's status callback.
            if (Current.Dispatcher.CheckAccess())
            {
                update();
            }
            else
            {
                Current.Dispatcher.BeginInvoke(update);
            }
        }

        public static bool JoinMeeting(string userName, string meetingNo, string uid, string token, string password,
            string webinarToken, LibsHelper.CallbackDelegateOnMeetingStatusEnd callback)
        {
            // PrepareMeeting runs before the engine call so the buttons are already disabled while
            // the engine works.
            PrepareMeeting(meetingNo);
            try
            {
                bool joined = Meeting.SharedInstance.JoinMeeting(userName, meetingNo, uid, token, password, webinarToken, callback);
                if (joined)
                {
                    // Only a join the engine accepts enters the join history.
                    ConferenceService.AddHistoryConferenceID(meetingNo, userName);
                }
                // On false, the meeting process stays marked and the caller has to release it, as
                // JoinMeetingControl does.
                return joined;
            }
            catch (Exception)
            {
                // An exception from the engine ends the process and re-enables the buttons before
                // it is rethrown to the caller.
                ReleaseMeeting();
                throw;
            }
        }

        public static bool StartMeeting(string uid, string userName, string token, string meetingNo, string cuid)
        {
            PrepareStartMeeting(meetingNo);
            try
            {
                // Unlike JoinMeeting, a start records no history; a false result likewise leaves
                // the release to the caller.
                return Meeting.SharedInstance.StartMeeting(uid, userName, token, meetingNo, cuid);
            }
            catch (Exception)
            {
                ReleaseMeeting();
                throw;
            }
        }
        #endregion

        /// <summary>
        /// "Don't remind me" holds for two weeks from the day it was ticked.
        /// </summary>
        public static bool NeedCheckUpdate()
        {
            // With the box unticked, an update check is always due.
            if (!Settings.Default.NoPromptInTwoWeeks)
            {
                return true;
            }
            DateTime lastCheck;
            // A missing or malformed yyyy-MM-dd date counts as due.
            if (!DateTime.TryParseExact(Settings.Default.LastCheckUpdateTime, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out lastCheck))
            {
                return true;
            }
            // The comparison is by calendar day: if the box was ticked on day D, this returns
            // false through D+13 and true from D+14 on.
            return DateTime.Now.Date >= lastCheck.AddDays(14);
        }

        #region Head picture
        /// <summary>
        /// Holds the HeadPictureUrl last loaded, not the resolved address, so CreateAvatarImage can
        /// compare it directly with HeadPictureUrl.
        /// </summary>
        private static string headPictureLoadedFrom;

        /// <summary>
        /// Loads the head picture of the account signed in, unless it is loaded already.
        /// </summary>
        public static void CreateAvatarImage()
        {
            if (string.IsNullOrEmpty(HeadPictureUrl))
            {
                HeadPicutureBitmapImage = null;
                headPictureLoadedFrom = null;
            }
            else if (HeadPictureUrl != headPictureLoadedFrom)
            {
                RefreshHeadPicture(RalbeVikUtil.GetRealHeadUrl(HeadPictureUrl));
            }
        }

        public static void RefreshHeadPicture(string url)
        {
            try
            {
                using (var client = new WebClient())
                using (var stream = new MemoryStream(client.DownloadData(url)))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the whole stream during EndInit, which is what lets the using
                    // blocks dispose the stream right after.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    // A frozen image can be read from threads other than the one that made it.
                    image.Freeze();
                    HeadPicutureBitmapImage = image;
                }
            }
            catch (Exception ex)
            {
                // A failed download leaves no picture, but the address is still marked as loaded
                // below, so CreateAvatarImage does not try it again until HeadPictureUrl changes.
                logger.Error(ex, "failed to load the head picture " + url);
                HeadPicutureBitmapImage = null;
            }
            // HeadPictureUrl is recorded even when url came from elsewhere, so a direct call also
            // marks the account's current picture as loaded.
            headPictureLoadedFrom = HeadPictureUrl;
        }
        #endregion

        #region Exclusive user's room
        private static readonly object privateMeetingLock = new object();
        private static ConfigDataModel privateMeeting;
        private static MeetingRoom privateMeetingRoom;

        /// <summary>
        /// The settings of the exclusive user's own meeting, read from the meeting cloud on first
        /// use; set it to null to have it read again.
        /// </summary>
        public static ConfigDataModel PrivateMeeting
        {
            get
            {
                lock (privateMeetingLock)
                {
                    // Only exclusive accounts with a room number are looked up; a null answer is
                    // not cached, so the next read asks the server again.
                    if (privateMeeting == null && AccountType == AccountType.Exclusive && !string.IsNullOrEmpty(PrivateMeetingNumber))
                    {
                        privateMeeting = ConferenceService.GetConfBymeetingNumber(PrivateMeetingNumber);
                    }
                    return privateMeeting;
                }
            }
            set
            {
                lock (privateMeetingLock)
                {
                    privateMeeting = value;
                }
            }
        }

        public static MeetingRoom PrivateMeetingRoom
        {
            get
            {
                lock (privateMeetingLock)
                {
                    // PrivateMeeting takes the same lock inside this one, and C# locks are
                    // reentrant on one thread, so this does not deadlock. The room is cached
                    // separately, so it must also be set to null before a new PrivateMeeting can
                    // change it.
                    if (privateMeetingRoom == null && PrivateMeeting != null)
                    {
                        privateMeetingRoom = new MeetingRoom
                        {
                            MeetingNumber = PrivateMeetingNumber,
                            Name = PrivateMeeting.MeetingName,
                            Capacity = PrivateMeetingRoomCapacity
                        };
                    }
                    return privateMeetingRoom;
                }
            }
            set
            {
                lock (privateMeetingLock)
                {
                    privateMeetingRoom = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// The handlers throw the program's exceptions; they are shown in the active window's
        /// message box and the program goes on.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            logger.Error(e.Exception);
            // Marked handled so the program keeps running after the message is shown.
            e.Handled = true;

            string message;
            string description = "";
            Exception exception = e.Exception;
            if (exception is RalbeVikUIBizException)
            {
                // UI exceptions carry text that is ready to show as it is.
                message = exception.Message;
            }
            else if (exception is RalbeVikSerivceBizException)
            {
                // A service message is tried as a resource key first, and the raw text is used
                // when no resource has that key.
                message = (TryFindResource(exception.Message) ?? exception.Message).ToString();
            }
            else if (exception is RalbeVikNetworkException)
            {
                message = FindResource("common_connectionFailed").ToString();
            }
            else if (exception is RalbeVikProxyServerException)
            {
                message = FindResource("ProxySettingWrong").ToString();
            }
            else if (exception is RalbeVikInternalServerException)
            {
                message = FindResource("common_InternalServerError").ToString();
            }
            else if (exception is RalbeVikSDKException)
            {
                message = FindResource("common_failed").ToString();
                // The SDK's code comes in the exception's message and is placed in the
                // description, under the generic failure text.
                description = string.Format(FindResource("common_SDKErrorCode").ToString(), exception.Message);
            }
            else
            {
                message = FindResource("common_failed").ToString();
            }

            // MainWindow here is Application.MainWindow, the fallback when no window is active;
            // the type checks below spell out SydaTia.MainWindow to mean the program's window
            // class.
            Window active = Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? MainWindow;
            if (active is SydaTia.MainWindow)
            {
                (active as SydaTia.MainWindow).ShowMessageBox(message, description);
            }
            else if (active is SydaTia.LoginWindow)
            {
                (active as SydaTia.LoginWindow).ShowMessageBox(message, description);
            }
            else
            {
                // Any other window, or none, gets the plain message box, and the description is
                // not shown.
                AppMessageBox.Show(message, MessageBoxButton.OK);
            }
        }
    }
}
