/*
 * Declares the managed bindings to the native bVideoSDK.dll library: integer enums with fixed
 * values, Cdecl delegate types that native code can call back into, and static extern entry
 * points. Commands for authentication, meetings, phone and H.323 call-outs, and recording mostly
 * return a plain int or a raw pointer. Callers register delegates through the Set methods so
 * native code can call managed handlers. Nothing is loaded when the class is touched; each import
 * is bound on its first call.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SydaTia.Service
{
    /// <summary>
    /// Members carry explicit values, so casting an int code gives 0 as SDKERR_SUCCESS and 16 as
    /// SDKERR_AUTH_FAILED; a cast never fails, so a code outside 0 to 16 stays an unnamed value
    /// instead of throwing.
    /// </summary>
    enum SDKError : int
    {
        SDKERR_SUCCESS = 0,
        SDKERR_NO_IMPL = 1,
        SDKERR_WRONG_USEAGE = 2,
        SDKERR_INVALID_PARAMETER = 3,
        SDKERR_MODULE_LOAD_FAILED = 4,
        SDKERR_MEMORY_FAILED = 5,
        SDKERR_SERVICE_FAILED = 6,
        SDKERR_UNINITIALIZE = 7,
        SDKERR_UNAUTHENTICATION = 8,
        SDKERR_NORECORDINGINPROCESS = 9,
        SDKERR_TRANSCODER_NOFOUND = 10,
        SDKERR_VIDEO_NOTREADY = 11,
        SDKERR_NO_PERMISSION = 12,
        SDKERR_UNKNOWN = 13,
        SDKERR_OTHER_SDK_INSTANCE_RUNNING = 14,
        SDKERR_HAVE_MEETING = 15,
        SDKERR_AUTH_FAILED = 16
    }

    /// <summary>
    /// Only the explicit numbers reach native code once a member is cast to int, so reordering
    /// members is harmless but renumbering changes what is sent.
    /// </summary>
    enum LanguageID : int
    {
        LANGUAGE_Unknow = 0,
        LANGUAGE_English = 1,
        LANGUAGE_Chinese_Simplified = 2,
        LANGUAGE_Chinese_Traditional = 3,
    }

    /// <summary>
    /// An int cast to this enum keeps its number even when unlisted, so a switch over these
    /// statuses needs a default branch for values above 9.
    /// </summary>
    enum PhoneStatus : int
    {
        PhoneStatus_None = 0,
        PhoneStatus_Calling = 1,       //call suc, connecting
        PhoneStatus_Ringing = 2,       //user receive the call, and ringing
        PhoneStatus_Accepted = 3,      //user accept the call
        PhoneStatus_Success = 4,       //call out wrok as expected and user on the call
        PhoneStatus_Failed = 5,        //call or connecting or ringing failed
        PhoneStatus_Canceling = 6,     //user cancel the invite, sent cancel cmd to phone server
        PhoneStatus_Canceled = 7,      //user cancel the invite suc
        PhoneStatus_Cancel_Failed = 8, //user cancel the invite failed
        PhoneStatus_Timeout = 9,      //invitation time out
    }

    /// <summary>
    /// Like PhoneStatus, a raw int cast here is not range-checked; 0 means no reason, and 1 to 8
    /// are the named cases.
    /// </summary>
    enum PhoneFailedReason : int
    {
        PhoneFailedReason_None = 0,
        PhoneFailedReason_Busy = 1,               //user busy, 
        PhoneFailedReason_Not_Available = 2,      //e.g. user's phone is close
        PhoneFailedReason_User_Hangup = 3,        //user hangup the phone
        PhoneFailedReason_Other_Fail = 4,         //Other reason cause fail
        PhoneFailedReason_No_Answer = 5,          //call timeout, no one answer the phone
        PhoneFailedReason_Block_No_Host = 6,      //Block by server, because no host in meeting
        PhoneFailedReason_Block_High_Rate = 7,    //Block by server, call from this country/region is frequent and exceed the rate limit
        PhoneFailedReason_Block_Too_Frequent = 8, //Block by server, too frequent
    }

    /// <summary>
    /// Each extern binds to bVideoSDK.dll on first use: a missing DLL raises DllNotFoundException
    /// and a missing export EntryPointNotFoundException at that call, not at startup. The class is
    /// public, but several imports are internal, so only this assembly can call them directly.
    /// </summary>
    public static class LibsHelper
    {
        //used to communacate with sdk
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallbackDelegateAuthenticationReturn(int nRet);

        /// <summary>
        /// Every delegate type here is Cdecl so the function pointer made by the marshaler matches
        /// the native caller. An instance handed to a Set method must stay referenced in managed
        /// code for as long as native code may call it; the marshaler keeps it alive only during
        /// the registering call, after which the garbage collector may reclaim it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallbackDelegateOnMeetingStatusEnd(bool bIsNormalEnd);

        /// <summary>
        /// szPath arrives as a raw native pointer; the handler must convert or copy it during the
        /// callback rather than keep the pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallbackDelegateOnRecording2MP4Done(bool bsuccess, int iResult, IntPtr szPath);

        /// <summary>
        /// The handler must assign both out pointers before returning; they are written back to the
        /// native caller, so the memory they point to has to stay valid after the handler returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallbackDelegateOnSetProxyUserPwd(out IntPtr strProxyUser, out IntPtr strProxyPsw);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallbackDelegateRecording2MP4Processing(int PercentageOfProgress);

        /// <summary>
        /// The ID is unsigned, like GetMyID's result and IsHost's parameter, so these values
        /// compare without sign conversion.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MeetingHostChangedCallback(uint newHostID);

        /// <summary>
        /// Both values arrive as raw ints, the same type GetMeetingStatus returns; any mapping to
        /// names is left to the handler.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MeetingStatusChangedCallback(int status, int reason);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnCalloutStatusNotify(int calloutStatus);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnInviteButtonClicked();

        /// <summary>
        /// Two raw ints; casting them to an enum is left to the handler.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnInviteCalloutUserStatus(int phoneStatus, int failedReason);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnParingH323Result(int parsingResult);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VideoSDKButtonClickCallback();

        /// <summary>
        /// CharSet.Unicode marshals each string as a null-terminated UTF-16 pointer, and a null
        /// string goes across as a null pointer.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int AuthSdk(string strChannelId, string strKey);

        /// <summary>
        /// The null defaults mean omitted arguments reach native code as null pointers; only the
        /// user name and meeting number must be given.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern int JoinMeeting(string strUserName, string strMeetingNo, string strUId = null, string strCUID = null, string strMeetingPsw = null, string strWebinarToken = null);

        /// <summary>
        /// All six parameters are strings, so the compiler cannot catch swapped positional
        /// arguments; named arguments keep the order safe.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern int StartMeeting(string strUserId, string strUserName, string strUserToken, string strMeetingNo, string strCUID = null, string strZAK = null);

        /// <summary>
        /// With no MarshalAs, the bool result is read as a 4-byte Win32 BOOL, where any nonzero
        /// value means true.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern bool SetRecordingPath(string szPath);

        /// <summary>
        /// hParent is a window handle, and IntPtr.Zero passes a null parent; bShow is marshaled as
        /// a 4-byte BOOL.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern int ShowSettingDlg(IntPtr hParent, int top, int left, bool bShow);

        /// <summary>
        /// The result is a raw pointer rather than a string, so the marshaler neither copies nor
        /// frees it; callers must check for IntPtr.Zero and convert it themselves.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern IntPtr GetInviteEmailTeamplate();

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern IntPtr GetInviteEmailTitle();

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern int InviteCallOutUser(string countryCode, string phoneNumber, string name);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern int CancelCallOut();

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern int CallMe(string countryCode, string phoneNumber);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern int Hangup();

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetAuthenticationReturn(CallbackDelegateAuthenticationReturn pFunc);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetMeetingStatusEndFunc(CallbackDelegateOnMeetingStatusEnd pFunc);

        /// <summary>
        /// No CharSet is set, which has no effect here because the only argument is a delegate, not
        /// a string.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnMeetingStatusChangedFunc(MeetingStatusChangedCallback callback);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetOnRecording2MP4Done(CallbackDelegateOnRecording2MP4Done pFunc);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnRecording2MP4ProcessingFunc(CallbackDelegateRecording2MP4Processing callback);

        /// <summary>
        /// meetingNum is a 64-bit unsigned number, so a meeting number held as text must be parsed
        /// to ulong before the call.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern int SendMeetingParingCode(ulong meetingNum, string paringCode);

        /// <summary>
        /// The language parameter is a plain int, so a LanguageID member must be cast, for example
        /// (int)LanguageID.LANGUAGE_English passes 1.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern int InitializeSDK(IntPtr hInstance, int uiWindowIconBigID, int uiWindowIconSmallID, string strBrandName, string strSupportUrl, int emLanguageID);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern int CallOutH323(string name, string ip, string e164num, int type);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern int CancelCallOutH323();

        /// <summary>
        /// Like the invite email getters, this returns an unowned raw pointer that the caller reads
        /// and null-checks itself.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern IntPtr GetH323Address();

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern void ReleaseSdk();

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetProxyUserFunc(CallbackDelegateOnSetProxyUserPwd pFunc);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void EnableInviteButtonOnMeetingUI(bool bEnable);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetOnInviteBtnClickedFunc(OnInviteButtonClicked pFunc);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetParingH323ResultFunc(OnParingH323Result pFunc);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetCalloutStatusNotifyFunc(OnCalloutStatusNotify pFunc);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern IntPtr GetH323Password();

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetInviteCallOutUserStatus(OnInviteCalloutUserStatus pFunc);

        /// <summary>
        /// The result comes back as an unsigned 32-bit value, unlike the int results of the other
        /// commands.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern uint MessageBoxWnd(string strTitle, string strText);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int GetMeetingStatus();

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetVisibilityOfViewWebcastInfoButtons(bool bDisplay);

        /// <summary>
        /// From here on ExactSpelling is set, so the runtime binds only the export with exactly
        /// this name and never probes an A- or W-suffixed variant.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void SetAutoJoinVOIP(bool bAutoJoin);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern int GetParticipantCount();

        /// <summary>
        /// bShow is an int, not a bool, so the value crosses unchanged with no BOOL conversion.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void SetCallStatusListButtonVisibility(int bShow);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void SetShowCallStatusListCallback(VideoSDKButtonClickCallback callback);

        /// <summary>
        /// The bool result uses the same 4-byte BOOL marshaling as SetRecordingPath.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern bool IsHost(uint userID);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern uint GetMyID();

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void SetMeetingHostChangedCallback(MeetingHostChangedCallback callback);

        /// <summary>
        /// Takes an int flag like SetCallStatusListButtonVisibility, and its click handler uses the
        /// shared parameterless callback type.
        /// </summary>
        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void SetIncreaseDurationAndCapacityButtonVisibility(int bShow);

        [DllImport(@"bVideoSDK.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        public static extern void SetIncreaseDurationAndCapacityButtonClickCallback(VideoSDKButtonClickCallback callback);
    }
}
