/*
 * Wraps the native meeting SDK, reached through LibsHelper, behind one shared instance. Initialize
 * stores the language and callbacks, then Init starts the SDK, authenticates and registers the
 * callbacks, and _bInitialized records whether that chain returned zero. Most public operations
 * first call MakeSureSDKInitialized, which retries Init lazily and throws RalbeVikSDKException
 * with the error code if it still fails. Each operation then forwards to LibsHelper and, depending
 * on the method, either throws on a nonzero code or returns it. ReleaseSDK clears the flag and
 * language, so the next guarded operation initializes again from scratch.
 */
namespace SydaTia.Service
{
	using NLog;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Runtime.InteropServices;

	public class Meeting : IDisposable
	{
		protected static Logger logger = LogManager.GetCurrentClassLogger();
		private string _language;
		/// <summary>
		/// True only after Init returned 0 or SetAuthSdkSuccess was called. MakeSureSDKInitialized
		/// reads it to decide whether to run Init again.
		/// </summary>
		private bool _bInitialized;

		/// <summary>
		/// The callbacks are kept in fields so that every later Init, including a lazy retry, can
		/// register them again with LibsHelper.
		/// </summary>
		private LibsHelper.MeetingStatusChangedCallback _MeetingStatusChangedCallback;
		private LibsHelper.CallbackDelegateAuthenticationReturn _authReturn;
		private LibsHelper.CallbackDelegateOnRecording2MP4Done _onRecordDone;
		private LibsHelper.CallbackDelegateRecording2MP4Processing _recordConvertProcessing;

		/// <summary>
		/// Created eagerly. The public constructor still allows other instances, but they all drive
		/// the same static LibsHelper calls.
		/// </summary>
		private static Meeting _instance = new Meeting();

		public Meeting()
		{

		}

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
		/// 将SDK标记为已初始化，正常情况下不应调用
		/// </summary>
		public void SetAuthSdkSuccess()
		{
			// Setting only the flag makes MakeSureSDKInitialized skip Init, so neither SDK
			// initialization nor callback registration happens on this path.
			_bInitialized = true;
		}

		public void SetAuthReturnCallback(LibsHelper.CallbackDelegateAuthenticationReturn authReturn)
		{
			// A null argument keeps the callback stored earlier, which is then registered again.
			if (authReturn != null)
			{
				_authReturn = authReturn;
			}
			if (_authReturn != null)
			{
				LibsHelper.SetAuthenticationReturn(_authReturn);
			}
		}

		public void Initialize(string language,
			LibsHelper.MeetingStatusChangedCallback meetingStatusFunc,
			LibsHelper.CallbackDelegateAuthenticationReturn authReturn = null,
			LibsHelper.CallbackDelegateOnRecording2MP4Done recordDone = null,
			LibsHelper.CallbackDelegateRecording2MP4Processing recordConvertProcessing = null)
		{
			_language = language;

			// A null argument leaves the earlier stored callback in place, so a second Initialize
			// can change the language without losing callbacks.
			if(meetingStatusFunc != null)
			{
				this._MeetingStatusChangedCallback = meetingStatusFunc;
			}

			if( authReturn != null )
			{
				this._authReturn = authReturn;
			}

			if( recordDone != null)
			{
				this._onRecordDone = recordDone;
			}

			if( recordConvertProcessing != null )
			{
				this._recordConvertProcessing = recordConvertProcessing;
			}

			// Init returns the authentication error code when initialization succeeded but AuthSdk
			// failed, so either failure leaves the flag false.
			this._bInitialized = this.Init(this._language) == 0;
		}
		
		/// <summary>
		/// init library
		/// </summary>
		/// <param name="language">zh-cn/en-us/zh-tw</param>
		/// <returns>result</returns>
		private int Init(string language)
		{
			// Unknown or null language codes fall through to English but keep the default product
			// name. Only "en-us" switches both the language and the name.
			int nLanguage = 0;
			string productName = "播螺会议";
			switch (language)
			{
				case "zh-cn":
					nLanguage = (int)LanguageID.LANGUAGE_Chinese_Simplified;
					break;

				case "zh-tw":
					nLanguage = (int)LanguageID.LANGUAGE_Chinese_Traditional;
					break;

				case "en-us":
					nLanguage = (int)LanguageID.LANGUAGE_English;
					productName = "Allatia";
					break;

				default:
					nLanguage = (int)LanguageID.LANGUAGE_English;
					break;
			}

			uint taskbarIconId = MeetingLogoLibrary.GetLogoIconID();

			int errorCode = LibsHelper.InitializeSDK(MeetingLogoLibrary.GetLogoModuleHandle(),
				(int)taskbarIconId, (int)taskbarIconId, productName, Config.SupportUrl, nLanguage);

			// If initialization fails, the method returns before authentication, so no callbacks
			// are registered.
			if (errorCode != 0)
			{
				logger.Error("Failed to init SDK:" + errorCode);
				return errorCode;
			}

			if (_authReturn != null)
			{
				LibsHelper.SetAuthenticationReturn(_authReturn);
			}

			errorCode = LibsHelper.AuthSdk(Config.RalbeVikSDKChannelID, Config.RalbeVikSDKKey);

			// An authentication failure is only logged here. The callbacks are still registered,
			// and the code is returned to the caller.
			if (errorCode != 0)
			{
				logger.Error("Failed to auth SDK：" + errorCode);
			}

			// This callback is registered even when null, unlike the optional callbacks below.
			LibsHelper.SetOnMeetingStatusChangedFunc(_MeetingStatusChangedCallback);

			if (_onRecordDone != null)
			{
				LibsHelper.SetOnRecording2MP4Done(this._onRecordDone);
			}

			if (_recordConvertProcessing != null)
			{
				LibsHelper.SetOnRecording2MP4ProcessingFunc(this._recordConvertProcessing);
			}

			return errorCode;
		}

		private void MakeSureSDKInitialized()
		{
			// The value stays 0 when the SDK is already initialized, so the exception below
			// carries an Init error code only when this call retried.
			int initSDKResult = 0;
			if (!_bInitialized)
			{
				initSDKResult = Init(_language);
				_bInitialized = initSDKResult == 0;
			}

			if (!_bInitialized)
			{
				throw new RalbeVikSDKException(initSDKResult.ToString());
			}

			// Both UI toggles are reapplied on every guarded call, so a later guarded call turns
			// the invite button back on after EnableInviteButtonOnMeetingUI(false).
			LibsHelper.EnableInviteButtonOnMeetingUI(true);

			LibsHelper.SetVisibilityOfViewWebcastInfoButtons(true);
		}

        public bool StartMeeting(string userId, string username, string token, string meetingNo,string cuid)
        {
            MakeSureSDKInitialized();
            
            // A nonzero result throws, so this method either returns true or throws.
            int result = LibsHelper.StartMeeting(userId, username, token, meetingNo, cuid, null);
            
            if (result != 0)
            {
                logger.Error("failed to start meeting, error = " + result);
                throw new RalbeVikSDKException(result.ToString());
            }

            return result == 0;
        }

		public bool JoinMeeting(string userName, string meetingNo, string uid, string token, string password = null, string webinarToken = null, LibsHelper.CallbackDelegateOnMeetingStatusEnd callback = null)
		{
			MakeSureSDKInitialized();

			// The end-of-meeting callback is registered before joining, so it is in place for this
			// join.
			if (callback != null)
			{
				LibsHelper.SetMeetingStatusEndFunc(callback);
			}

            int result = LibsHelper.JoinMeeting(userName, meetingNo, uid, token, password, webinarToken);

			if (result != 0)
			{
				logger.Error("加入会议失败：" + result);
				throw new RalbeVikSDKException(result.ToString());
			}

			return result == 0;
		}

		public void SetFixedRecordingPath()
		{
			// The folder sits under the current user's roaming application data. A failure to set
			// the path is logged, not thrown, and this method does not check initialization.
			string recordPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Allatia", "RecordFiles");
			
			if (!Directory.Exists(recordPath))
			{
				Directory.CreateDirectory(recordPath);
			}

            if (!LibsHelper.SetRecordingPath(recordPath))
            {
                logger.Error("设置录制视频路径失败");
            }
		}

		public void ShowSettingDlg(IntPtr hParent, int top, int left, bool bShow)
		{
			MakeSureSDKInitialized();

			int result = LibsHelper.ShowSettingDlg(hParent, top, left, bShow);

			if (result != 0)
			{
				logger.Error("显示设置界面失败");
				throw new RalbeVikSDKException(result.ToString());
			}
		}

		public void SendMeetingParingCode(ulong meetingNum, string paringCode)
		{
			MakeSureSDKInitialized();

            int nResult = LibsHelper.SendMeetingParingCode(meetingNum, paringCode);

            if (nResult != 0)
            {
                logger.Error("发送配对码失败：" + nResult);
                throw new RalbeVikSDKException(nResult.ToString());
            }
		}

		/// <summary>
		/// 这个方法返回的字符串是邮件模板
		/// </summary>
		/// <returns></returns>
		public string GetInviteEmailTeamplate()
		{
			MakeSureSDKInitialized();

			// The SDK returns a native string pointer, and PtrToStringAuto builds a managed string
			// from it.
			return Marshal.PtrToStringAuto(LibsHelper.GetInviteEmailTeamplate());
		}

		public string GetInviteEmailTitle()
		{
			MakeSureSDKInitialized();

			return Marshal.PtrToStringAuto(LibsHelper.GetInviteEmailTitle());
		}

		public int InviteCallOutUser(string countryCode, string phoneNumber, string name)
		{
			// Any pending call-out is cancelled first and that result is ignored. This method and
			// CancelCallOut skip the initialization check and report failure by return code
			// instead of throwing.
			LibsHelper.CancelCallOut();

			var result = LibsHelper.InviteCallOutUser(countryCode, phoneNumber, name);
			if (result != 0)
			{
				logger.Error("InviteCallOutUser failed, error=" + result);
			}

			return result;
		}

		public int CancelCallOut()
		{
			var result = LibsHelper.CancelCallOut();
			if (result != 0)
			{
				logger.Error("CancelCallOut failed, error=" + result);
			}

			return result;
		}

		public int CallMe(string countryCode, string phoneNumber)
		{
			MakeSureSDKInitialized();

			int result = LibsHelper.CallMe(countryCode, phoneNumber);

			if (result != 0)
			{
				logger.Error("CallMe失败：" + result);
				throw new RalbeVikSDKException(result.ToString());
			}

			return result;
		}

		public void Hangup()
		{
			MakeSureSDKInitialized();

			int result = LibsHelper.Hangup();

			if (result != 0)
			{
				logger.Error("Hangup失败：" + result);
				throw new RalbeVikSDKException(result.ToString());
			}
		}

		/// <summary>
		/// Unlike CallMe and Hangup, the H.323 calls log a nonzero code and return it rather than
		/// throwing.
		/// </summary>
		public int CallOutH323(string name, string ip, string e164num, int type)
		{
			MakeSureSDKInitialized();
			int result = LibsHelper.CallOutH323(name, ip, e164num, type);
			if (result != 0)
			{
				logger.Error("failed to call out H323, error: " +
					result.ToString(CultureInfo.InvariantCulture));
			}
			return result;
		}

		public int CancelCallOutH323()
		{
			MakeSureSDKInitialized();
			int result = LibsHelper.CancelCallOutH323();
			if (result != 0)
			{
				logger.Error("failed to cancel call out H323, error: " +
					result.ToString(CultureInfo.InvariantCulture));
			}
			return result;
		}

		public List<string> GetH323Address()
		{
			MakeSureSDKInitialized();

			string h323Address = Marshal.PtrToStringAuto(LibsHelper.GetH323Address());
			List<string> result = new List<string>();
			// Splits the semicolon-separated list and drops empty entries, so "a;;b;" yields
			// ["a","b"]. A null or empty string yields an empty list.
			if (!string.IsNullOrEmpty(h323Address))
			{
				string[] adresses = h323Address.Split(';');
				foreach (string ip in adresses)
				{
					if (!string.IsNullOrEmpty(ip))
					{
						result.Add(ip);
					}
				}
			}

			return result;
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

		public void Dispose()
		{
			try
			{
				// Exceptions are logged and swallowed. Unlike ReleaseSDK, this leaves the
				// initialized flag set.
				LibsHelper.ReleaseSdk();
			}
			catch
			{
				logger.Error("释放sdk资源失败");
			}
		}

		/// <summary>
		/// 释放资源
		/// </summary>
		public void ReleaseSDK()
		{
			try
			{
				// Clearing the flag and language means the next guarded call reruns Init, and with
				// an empty language Init selects English.
				this._bInitialized = false;
				this._language = string.Empty;
				LibsHelper.ReleaseSdk();
			}
			catch
			{
				logger.Error("释放sdk资源失败");
			}
		}

		public int GetMeetingStatus()
		{
			// There is no initialization check, so this can be called in any state.
			return LibsHelper.GetMeetingStatus();
		}
	}
}
