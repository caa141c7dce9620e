/*
 * Wraps the native meeting SDK reached through LibsHelper behind a shared instance. Initialize
 * stores the language and callbacks and runs Init, which starts, authenticates and wires up the
 * SDK. Each SDK operation first calls MakeSureSDKInitialized, which reruns Init while not yet
 * initialized and throws RalbeVikSDKException if that fails. Several operations also throw on a
 * nonzero SDK code, while others only log or return it. ReleaseSDK clears state so the next
 * operation initializes again.
 */
using SydaTia.Models;
using SydaTia.Service;
using NLog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SydaTia.Service
{
    public class Meeting : IDisposable
    {
        protected static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static, so it is shared by all instances and overwritten from Config on every Init.
        /// </summary>
        protected static SDKKey AppKey;

        private string _language;
        /// <summary>
        /// True only after Init returned 0 or SetAuthSdkSuccess was called.
        /// </summary>
        private bool _bInitialized = false;

        /// <summary>
        /// Holding the delegates in fields keeps them reachable while native code may still call
        /// them.
        /// </summary>
        private LibsHelper.MeetingStatusChangedCallback _MeetingStatusChangedCallback;
        private LibsHelper.CallbackDelegateAuthenticationReturn _authReturn;
        private LibsHelper.CallbackDelegateOnRecording2MP4Done _onRecordDone;
        private LibsHelper.CallbackDelegateRecording2MP4Processing _recordConvertProcessing;

        public Meeting()
        { }

        private static Meeting _instance = new Meeting();
        public static Meeting SharedInstance
        {
            get
            {
                return _instance;
            }
        }

        public bool Initialized
        {
            get
            {
                return _bInitialized;
            }
        }

        /// <summary>
        /// Marks the SDK ready without running Init, so MakeSureSDKInitialized will skip Init from
        /// then on.
        /// </summary>
        public void SetAuthSdkSuccess()
        {
            _bInitialized = true;
        }

        /// <summary>
        /// A null argument keeps the delegate stored earlier and registers it again; nothing is
        /// registered if none was ever stored.
        /// </summary>
        public void SetAuthReturnCallback(LibsHelper.CallbackDelegateAuthenticationReturn authReturn)
        {
            if (authReturn != null)
            {
                _authReturn = authReturn;
            }
            if (_authReturn != null)
            {
                LibsHelper.SetAuthenticationReturn(_authReturn);
            }
        }

        /// <summary>
        /// Null arguments keep previously stored callbacks, so a later call can replace only some
        /// of them.
        /// </summary>
        public void Initialize(string language, LibsHelper.MeetingStatusChangedCallback meetingStatusFunc, LibsHelper.CallbackDelegateAuthenticationReturn authReturn = null, LibsHelper.CallbackDelegateOnRecording2MP4Done recordDone = null, LibsHelper.CallbackDelegateRecording2MP4Processing recordConvertProcessing = null)
        {
            _language = language;
            if (meetingStatusFunc != null)
            {
                _MeetingStatusChangedCallback = meetingStatusFunc;
            }
            if (authReturn != null)
            {
                _authReturn = authReturn;
            }
            if (recordDone != null)
            {
                _onRecordDone = recordDone;
            }
            if (recordConvertProcessing != null)
            {
                _recordConvertProcessing = recordConvertProcessing;
            }
            _bInitialized = Init(_language) == 0;
        }

        /// <summary>
        /// Returns the first failing code: an InitializeSDK failure returns at once, while an
        /// AuthSdk failure is logged, callbacks are still registered, and its code is returned.
        /// </summary>
        private int Init(string language)
        {
            var config = Config.GetInstance();
            AppKey = config.SDKKey;
            int langId = (int)LanguageID.LANGUAGE_English;
            // Only "en-us" changes the app name; for example "fr-fr" falls to default and gets
            // English text with this default name.
            var appName = "播螺会议";
            switch (language)
            {
                case "zh-cn":
                    langId = (int)LanguageID.LANGUAGE_Chinese_Simplified;
                    break;
                case "zh-tw":
                    langId = (int)LanguageID.LANGUAGE_Chinese_Traditional;
                    break;
                case "en-us":
                    langId = (int)LanguageID.LANGUAGE_English;
                    appName = "Broadconch";
                    break;
                default:
                    langId = (int)LanguageID.LANGUAGE_English;
                    break;
            }
            // The same icon ID fills both icon parameters.
            var iconId = MeetingLogoLibrary.GetLogoIconID();
            var ret = LibsHelper.InitializeSDK(MeetingLogoLibrary.GetLogoModuleHandle(), (int)iconId, (int)iconId, appName, config.SupportUrl, langId);
            if (ret != 0)
            {
                logger.Error(string.Format("Failed to init SDK:{0}", ret));
                return ret;
            }
            // Registered before AuthSdk, so the callback is in place when authentication reports
            // its result.
            if (_authReturn != null)
            {
                LibsHelper.SetAuthenticationReturn(_authReturn);
            }
            ret = LibsHelper.AuthSdk(AppKey.ChannelID, AppKey.AppKey);
            if (ret != 0)
            {
                logger.Error(string.Format("Failed to auth SDK：{0}", ret));
            }
            // Registered even when no status callback was ever supplied.
            LibsHelper.SetOnMeetingStatusChangedFunc(_MeetingStatusChangedCallback);
            if (_onRecordDone != null)
            {
                LibsHelper.SetOnRecording2MP4Done(_onRecordDone);
            }
            if (_recordConvertProcessing != null)
            {
                LibsHelper.SetOnRecording2MP4ProcessingFunc(_recordConvertProcessing);
            }
            return ret;
        }

        /// <summary>
        /// When Init fails, its code becomes the message: Init returning 5 throws "5". Because
        /// every guarded call then turns the invite button on, EnableInviteButtonOnMeetingUI(false)
        /// holds only until the next guarded call.
        /// </summary>
        private void MakeSureSDKInitialized()
        {
            int ret = 0;
            if (!_bInitialized)
            {
                ret = Init(_language);
                _bInitialized = ret == 0;
            }

            if (!_bInitialized)
            {
                throw new RalbeVikSDKException(ret.ToString());
            }
            LibsHelper.EnableInviteButtonOnMeetingUI(true);
            // !!!保证启动/加入会议成功才能设置查看网络研讨会信息
            LibsHelper.SetVisibilityOfViewWebcastInfoButtons(true);
        }

        public bool StartMeeting(string userId, string username, string token, string meetingNo, string cuid)
        {
            MakeSureSDKInitialized();

            // The sixth argument is passed as null.
            int ret = LibsHelper.StartMeeting(userId, username, token, meetingNo, cuid, null);
            if (ret != 0)
            {
                logger.Error("failed to start meeting, error = " + ret.ToString());
                throw new RalbeVikSDKException(ret.ToString());
            }

            // Can only be true here, since any nonzero code has already thrown.
            return ret == 0;
        }

        public bool JoinMeeting(string userName, string meetingNo, string uid, string token, string password = null, string webinarToken = null, LibsHelper.CallbackDelegateOnMeetingStatusEnd callback = null)
        {
            MakeSureSDKInitialized();

            // Without a new callback, any earlier end callback stays registered.
            if (callback != null)
            {
                LibsHelper.SetMeetingStatusEndFunc(callback);
            }

            int ret = LibsHelper.JoinMeeting(userName, meetingNo, uid, token, password, webinarToken);
            if (ret != 0)
            {
                logger.Error("加入会议失败：" + ret.ToString());
                throw new RalbeVikSDKException(ret.ToString());
            }

            return ret == 0;
        }

        /// <summary>
        /// Uses the roaming AppData folder, creating Broadconch\RecordFiles if needed; unlike the
        /// other operations it skips MakeSureSDKInitialized, and a rejected path is only logged.
        /// </summary>
        public void SetFixedRecordingPath()
        {
            // 设置固定会议录像路径
            var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Broadconch", "RecordFiles");
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            if (!LibsHelper.SetRecordingPath(path))
            {
                logger.Error("设置录制视频路径失败");
            }
        }

        public void ShowSettingDlg(IntPtr hParent, int top, int left, bool bShow)
        {
            MakeSureSDKInitialized();
            int ret = LibsHelper.ShowSettingDlg(hParent, top, left, bShow);
            if (ret != 0)
            {
                logger.Error("显示设置界面失败");
                throw new RalbeVikSDKException(ret.ToString());
            }
        }

        public void SendMeetingParingCode(ulong meetingNum, string paringCode)
        {
            MakeSureSDKInitialized();
            var ret = LibsHelper.SendMeetingParingCode(meetingNum, paringCode);
            if (ret != 0)
            {
                logger.Error("发送配对码失败：" + ret.ToString());
                throw new RalbeVikSDKException(ret.ToString());
            }
        }

        public string GetInviteEmailTeamplate()
        {
            MakeSureSDKInitialized();
            // A zero pointer from the SDK becomes null here.
            return Marshal.PtrToStringAuto(LibsHelper.GetInviteEmailTeamplate());
        }

        public string GetInviteEmailTitle()
        {
            MakeSureSDKInitialized();
            return Marshal.PtrToStringAuto(LibsHelper.GetInviteEmailTitle());
        }

        public void InviteCallOutUser(string countryCode, string phoneNumber, string name)
        {
            MakeSureSDKInitialized();
            // 一次只拨一个呼出，进行新的拨打时先cancel当前拨打
            LibsHelper.CancelCallOut();
            // Failure is only logged, not thrown, so the caller gets no signal.
            int ret = LibsHelper.InviteCallOutUser(countryCode, phoneNumber, name);
            if (ret != 0)
            {
                logger.Error("InviteCallOutUser失败：" + ret.ToString());
            }
        }

        public void CancelCallOut()
        {
            MakeSureSDKInitialized();
            int ret = LibsHelper.CancelCallOut();
            if (ret != 0)
            {
                logger.Error("CancelCallOut失败：" + ret.ToString());
                throw new RalbeVikSDKException(ret.ToString());
            }
        }

        public void CallMe(string countryCode, string phoneNumber)
        {
            MakeSureSDKInitialized();
            int ret = LibsHelper.CallMe(countryCode, phoneNumber);
            if (ret != 0)
            {
                logger.Error("CallMe失败：" + ret.ToString());
                throw new RalbeVikSDKException(ret.ToString());
            }
        }

        public void Hangup()
        {
            MakeSureSDKInitialized();
            int ret = LibsHelper.Hangup();
            if (ret != 0)
            {
                logger.Error("Hangup失败：" + ret.ToString());
                throw new RalbeVikSDKException(ret.ToString());
            }
        }

        /// <summary>
        /// Returns the SDK code instead of throwing, so callers must check for nonzero themselves.
        /// </summary>
        public int CallOutH323(string name, string ip, string e164num, int type) 
        {
            MakeSureSDKInitialized();

            var ret = LibsHelper.CallOutH323(name, ip, e164num, type);
            if (ret != 0)
            {
                logger.Error("failed to call out H323, error: " + ret.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            return ret;
        }

        public int CancelCallOutH323()
        {
            MakeSureSDKInitialized();

            var ret = LibsHelper.CancelCallOutH323();
            if (ret != 0)
            {
                logger.Error("failed to cancel call out H323, error: " + ret.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            return ret;
        }

        /// <summary>
        /// Splits the semicolon-separated list and drops empty entries: "a;b;" gives a and b, and a
        /// null or empty string gives an empty list.
        /// </summary>
        public List<string> GetH323Address()
        {
            MakeSureSDKInitialized();

            string ipaddrs = Marshal.PtrToStringAuto(LibsHelper.GetH323Address());
            List<string> ips = new List<string>();
            if (!string.IsNullOrEmpty(ipaddrs))
            {
                foreach (var item in ipaddrs.Split(';'))
                {
                    if (string.IsNullOrEmpty(item))
                    {
                        continue;
                    }
                    ips.Add(item);
                }
            }

            return ips;
        }

        public string GetH323Password()
        {
            MakeSureSDKInitialized();
            return Marshal.PtrToStringAuto(LibsHelper.GetH323Password());
        }

        public void EnableInviteButtonOnMeetingUI(bool enable)
        {
            MakeSureSDKInitialized();
            LibsHelper.EnableInviteButtonOnMeetingUI(enable);
        }

        /// <summary>
        /// Unlike ReleaseSDK it leaves _bInitialized set, so later calls on this instance skip
        /// Init; any exception from the release is logged and swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                LibsHelper.ReleaseSdk();
            }
            catch
            {
                logger.Error("释放sdk资源失败");
            }
        }

        /// <summary>
        /// Clearing the flag makes the next guarded call rerun Init; the empty language then takes
        /// the default case, with English and the default app name.
        /// </summary>
        public void ReleaseSDK()
        {
            try
            {
                _bInitialized = false;
                _language = string.Empty;
                LibsHelper.ReleaseSdk();
            }
            catch
            {
                logger.Error("释放sdk资源失败");
            }
        }

        /// <summary>
        /// Calls the SDK directly, with no initialization check.
        /// </summary>
        public int GetMeetingStatus()
        {
            return LibsHelper.GetMeetingStatus();
        }
    }
}
