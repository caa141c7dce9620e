/*
 * Stand-in for bVideoSDK.dll, the native video meeting engine, which cannot be had here.
 * It exports every function that LibsHelper imports, with the same signatures: strings come in
 * as UTF-16, text goes out as UTF-8 (what Marshal.PtrToStringAuto reads under Mono on Linux),
 * BOOLs are 4 bytes. It shows no meeting window and sends no media; it keeps the engine's state
 * and reports it through the registered callbacks.
 *
 * Meeting status codes reported to the status callback and by GetMeetingStatus:
 * 0 idle, 1 connecting, 2 in meeting, 3 ended.
 */
#include <dirent.h>
#include <ifaddrs.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <net/if.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;
typedef uint16_t WCHAR;

enum {
    SDKERR_SUCCESS = 0, SDKERR_WRONG_USEAGE = 2, SDKERR_INVALID_PARAMETER = 3,
    SDKERR_UNINITIALIZE = 7, SDKERR_UNAUTHENTICATION = 8, SDKERR_HAVE_MEETING = 15
};
enum { AUTHRET_SUCCESS = 0, AUTHRET_KEYORSECRETEMPTY = 1 };
enum { STATUS_IDLE = 0, STATUS_CONNECTING = 1, STATUS_INMEETING = 2, STATUS_ENDED = 3 };
enum { PHONE_NONE = 0, PHONE_CALLING = 1, PHONE_RINGING = 2, PHONE_CANCELING = 6, PHONE_CANCELED = 7 };
enum { H323_RING = 2 };
enum { PARING_SUCCESS = 1, PARING_MEETING_NOT_EXIST = 2 };
enum { LANGUAGE_ENGLISH = 1, LANGUAGE_CHINESE_SIMPLIFIED = 2, LANGUAGE_CHINESE_TRADITIONAL = 3 };

typedef void (*IntCallback)(int);
typedef void (*BoolCallback)(BOOL);
typedef void (*StatusCallback)(int, int);
typedef void (*UIntCallback)(uint32_t);
typedef void (*VoidCallback)(void);
typedef void (*RecordDoneCallback)(BOOL, int, void *);
typedef void (*ProxyUserCallback)(void **, void **);

static struct {
    int initialized, authenticated, language;
    char brand[256], support_url[512], recording_path[4096];
    int status, is_host, phone_status, call_me, h323_calling;
    char meeting_no[64], user_name[256], password[128];
    uint32_t my_id, next_id;
    BOOL invite_button, webcast_buttons, auto_join_voip, setting_dlg;
    int call_status_list_button, increase_button;
    IntCallback on_auth, on_callout_status, on_paring;
    BoolCallback on_end;
    StatusCallback on_status, on_invite_status;
    UIntCallback on_host_changed;
    VoidCallback on_invite_clicked, on_call_status_list, on_increase_clicked;
    RecordDoneCallback on_record_done;
    IntCallback on_record_processing;
    ProxyUserCallback on_proxy_user;
} sdk;

static char text_out[4096];

/* UTF-16 to UTF-8 into a caller's buffer; a null string gives an empty one. */
static const char *utf8(const WCHAR *in, char *out, size_t size)
{
    size_t n = 0;
    while (in && *in && n + 5 < size) {
        uint32_t c = *in++;
        if (c >= 0xD800 && c < 0xDC00 && *in >= 0xDC00 && *in < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*in++ - 0xDC00);
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | c >> 6);
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | c >> 12);
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | c >> 18);
            out[n++] = (char)(0x80 | (c >> 12 & 0x3F));
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
    return out;
}

static int empty(const WCHAR *s) { return s == NULL || *s == 0; }

static void set_status(int status)
{
    sdk.status = status;
    if (sdk.on_status)
        sdk.on_status(status, 0);
}

static void set_phone_status(int status)
{
    sdk.phone_status = status;
    if (sdk.on_invite_status)
        sdk.on_invite_status(status, 0);
}

static int enter_meeting(const WCHAR *user, const WCHAR *meeting_no, const WCHAR *password, int host)
{
    if (!sdk.initialized)
        return SDKERR_UNINITIALIZE;
    if (!sdk.authenticated)
        return SDKERR_UNAUTHENTICATION;
    if (empty(meeting_no))
        return SDKERR_INVALID_PARAMETER;
    if (sdk.status == STATUS_CONNECTING || sdk.status == STATUS_INMEETING)
        return SDKERR_HAVE_MEETING;
    utf8(meeting_no, sdk.meeting_no, sizeof sdk.meeting_no);
    utf8(user, sdk.user_name, sizeof sdk.user_name);
    utf8(password, sdk.password, sizeof sdk.password);
    sdk.my_id = ++sdk.next_id;
    sdk.is_host = host;
    set_status(STATUS_CONNECTING);
    set_status(STATUS_INMEETING);
    if (host && sdk.on_host_changed)
        sdk.on_host_changed(sdk.my_id);
    return SDKERR_SUCCESS;
}

static int in_meeting(void)
{
    if (!sdk.initialized)
        return SDKERR_UNINITIALIZE;
    return sdk.status == STATUS_INMEETING ? SDKERR_SUCCESS : SDKERR_WRONG_USEAGE;
}

int InitializeSDK(void *hInstance, int uiWindowIconBigID, int uiWindowIconSmallID, const WCHAR *strBrandName,
                  const WCHAR *strSupportUrl, int emLanguageID)
{
    (void)hInstance; (void)uiWindowIconBigID; (void)uiWindowIconSmallID;
    if (emLanguageID < LANGUAGE_ENGLISH || emLanguageID > LANGUAGE_CHINESE_TRADITIONAL)
        return SDKERR_INVALID_PARAMETER;
    sdk.language = emLanguageID;
    utf8(strBrandName, sdk.brand, sizeof sdk.brand);
    utf8(strSupportUrl, sdk.support_url, sizeof sdk.support_url);
    sdk.initialized = 1;
    return SDKERR_SUCCESS;
}

int AuthSdk(const WCHAR *strChannelId, const WCHAR *strKey)
{
    if (!sdk.initialized)
        return SDKERR_UNINITIALIZE;
    int result = empty(strChannelId) || empty(strKey) ? AUTHRET_KEYORSECRETEMPTY : AUTHRET_SUCCESS;
    sdk.authenticated = result == AUTHRET_SUCCESS;
    if (sdk.on_auth)
        sdk.on_auth(result);
    return result;
}

int StartMeeting(const WCHAR *strUserId, const WCHAR *strUserName, const WCHAR *strUserToken,
                 const WCHAR *strMeetingNo, const WCHAR *strCUID, const WCHAR *strZAK)
{
    (void)strUserId; (void)strUserToken; (void)strCUID; (void)strZAK;
    return enter_meeting(strUserName, strMeetingNo, NULL, 1);
}

int JoinMeeting(const WCHAR *strUserName, const WCHAR *strMeetingNo, const WCHAR *strUId, const WCHAR *strCUID,
                const WCHAR *strMeetingPsw, const WCHAR *strWebinarToken)
{
    (void)strUId; (void)strCUID; (void)strWebinarToken;
    return enter_meeting(strUserName, strMeetingNo, strMeetingPsw, 0);
}

int GetMeetingStatus(void)
{
    return sdk.initialized ? sdk.status : SDKERR_UNINITIALIZE;
}

BOOL SetRecordingPath(const WCHAR *szPath)
{
    char path[sizeof sdk.recording_path];
    if (!sdk.initialized || empty(szPath))
        return 0;
    DIR *dir = opendir(utf8(szPath, path, sizeof path));
    if (dir == NULL)
        return 0;
    closedir(dir);
    strcpy(sdk.recording_path, path);
    return 1;
}

int ShowSettingDlg(void *hParent, int top, int left, BOOL bShow)
{
    (void)hParent; (void)top; (void)left;
    if (!sdk.initialized)
        return SDKERR_UNINITIALIZE;
    sdk.setting_dlg = bShow;
    return SDKERR_SUCCESS;
}

int SendMeetingParingCode(uint64_t meetingNum, const WCHAR *paringCode)
{
    int ret = in_meeting();
    if (ret != SDKERR_SUCCESS)
        return ret;
    if (empty(paringCode))
        return SDKERR_INVALID_PARAMETER;
    int result = strtoull(sdk.meeting_no, NULL, 10) == meetingNum ? PARING_SUCCESS : PARING_MEETING_NOT_EXIST;
    if (sdk.on_paring)
        sdk.on_paring(result);
    return SDKERR_SUCCESS;
}

const char *GetInviteEmailTitle(void)
{
    if (!sdk.initialized)
        return NULL;
    if (sdk.status != STATUS_INMEETING)
        return "";
    snprintf(text_out, sizeof text_out, sdk.language == LANGUAGE_ENGLISH ? "%s meeting invitation: %s"
             : "%s邀请：%s", sdk.brand, sdk.meeting_no);
    return text_out;
}

const char *GetInviteEmailTeamplate(void)
{
    if (!sdk.initialized)
        return NULL;
    if (sdk.status != STATUS_INMEETING)
        return "";
    snprintf(text_out, sizeof text_out, sdk.language == LANGUAGE_ENGLISH
             ? "%s invites you to a %s meeting.\r\nMeeting number: %s\r\nPassword: %s\r\nHelp: %s\r\n"
             : "%s 邀请您参加%s。\r\n会议号：%s\r\n密码：%s\r\n帮助：%s\r\n",
             sdk.user_name, sdk.brand, sdk.meeting_no, sdk.password, sdk.support_url);
    return text_out;
}

int InviteCallOutUser(const WCHAR *countryCode, const WCHAR *phoneNumber, const WCHAR *name)
{
    (void)countryCode; (void)name;
    int ret = in_meeting();
    if (ret != SDKERR_SUCCESS)
        return ret;
    if (empty(phoneNumber))
        return SDKERR_INVALID_PARAMETER;
    if (sdk.phone_status == PHONE_CALLING || sdk.phone_status == PHONE_RINGING)
        return SDKERR_WRONG_USEAGE;
    set_phone_status(PHONE_CALLING);
    set_phone_status(PHONE_RINGING);
    return SDKERR_SUCCESS;
}

int CancelCallOut(void)
{
    if (!sdk.initialized)
        return SDKERR_UNINITIALIZE;
    if (sdk.phone_status != PHONE_CALLING && sdk.phone_status != PHONE_RINGING)
        return SDKERR_WRONG_USEAGE;
    set_phone_status(PHONE_CANCELING);
    set_phone_status(PHONE_CANCELED);
    return SDKERR_SUCCESS;
}

int CallMe(const WCHAR *countryCode, const WCHAR *phoneNumber)
{
    (void)countryCode;
    int ret = in_meeting();
    if (ret != SDKERR_SUCCESS)
        return ret;
    if (empty(phoneNumber))
        return SDKERR_INVALID_PARAMETER;
    if (sdk.call_me)
        return SDKERR_WRONG_USEAGE;
    sdk.call_me = 1;
    return SDKERR_SUCCESS;
}

int Hangup(void)
{
    if (!sdk.initialized)
        return SDKERR_UNINITIALIZE;
    if (!sdk.call_me)
        return SDKERR_WRONG_USEAGE;
    sdk.call_me = 0;
    return SDKERR_SUCCESS;
}

int CallOutH323(const WCHAR *name, const WCHAR *ip, const WCHAR *e164num, int type)
{
    (void)name;
    int ret = in_meeting();
    if (ret != SDKERR_SUCCESS)
        return ret;
    if ((empty(ip) && empty(e164num)) || type < 1 || type > 2)
        return SDKERR_INVALID_PARAMETER;
    if (sdk.h323_calling)
        return SDKERR_WRONG_USEAGE;
    sdk.h323_calling = 1;
    if (sdk.on_callout_status)
        sdk.on_callout_status(H323_RING);
    return SDKERR_SUCCESS;
}

int CancelCallOutH323(void)
{
    if (!sdk.initialized)
        return SDKERR_UNINITIALIZE;
    if (!sdk.h323_calling)
        return SDKERR_WRONG_USEAGE;
    sdk.h323_calling = 0;
    return SDKERR_SUCCESS;
}

const char *GetH323Address(void)
{
    struct ifaddrs *list, *item;
    char ip[INET_ADDRSTRLEN];
    if (!sdk.initialized)
        return NULL;
    text_out[0] = 0;
    if (getifaddrs(&list) != 0)
        return text_out;
    for (item = list; item; item = item->ifa_next) {
        if (!item->ifa_addr || item->ifa_addr->sa_family != AF_INET || (item->ifa_flags & IFF_LOOPBACK))
            continue;
        inet_ntop(AF_INET, &((struct sockaddr_in *)item->ifa_addr)->sin_addr, ip, sizeof ip);
        if (strlen(text_out) + strlen(ip) + 2 < sizeof text_out) {
            strcat(text_out, ip);
            strcat(text_out, ";");
        }
    }
    freeifaddrs(list);
    return text_out;
}

const char *GetH323Password(void)
{
    if (!sdk.initialized)
        return NULL;
    return sdk.status == STATUS_INMEETING ? sdk.password : "";
}

void ReleaseSdk(void)
{
    if (sdk.status == STATUS_CONNECTING || sdk.status == STATUS_INMEETING) {
        set_status(STATUS_ENDED);
        if (sdk.on_end)
            sdk.on_end(1);
    }
    memset(&sdk, 0, sizeof sdk);
}

unsigned int MessageBoxWnd(const WCHAR *strTitle, const WCHAR *strText)
{
    char title[256], text[1024];
    if (!sdk.initialized)
        return SDKERR_UNINITIALIZE;
    fprintf(stderr, "[%s] %s\n", utf8(strTitle, title, sizeof title), utf8(strText, text, sizeof text));
    return 1; /* IDOK */
}

int GetParticipantCount(void) { return sdk.status == STATUS_INMEETING ? 1 : 0; }
uint32_t GetMyID(void) { return sdk.status == STATUS_INMEETING ? sdk.my_id : 0; }
BOOL IsHost(uint32_t userID) { return sdk.status == STATUS_INMEETING && sdk.is_host && userID == sdk.my_id; }

void EnableInviteButtonOnMeetingUI(BOOL bEnable) { if (sdk.initialized) sdk.invite_button = bEnable; }
void SetVisibilityOfViewWebcastInfoButtons(BOOL bDisplay) { if (sdk.initialized) sdk.webcast_buttons = bDisplay; }
void SetAutoJoinVOIP(BOOL bAutoJoin) { if (sdk.initialized) sdk.auto_join_voip = bAutoJoin; }
void SetCallStatusListButtonVisibility(int bShow) { if (sdk.initialized) sdk.call_status_list_button = bShow; }
void SetIncreaseDurationAndCapacityButtonVisibility(int bShow) { if (sdk.initialized) sdk.increase_button = bShow; }

void SetAuthenticationReturn(IntCallback pFunc) { sdk.on_auth = pFunc; }
void SetMeetingStatusEndFunc(BoolCallback pFunc) { sdk.on_end = pFunc; }
void SetOnMeetingStatusChangedFunc(StatusCallback callback) { sdk.on_status = callback; }
void SetOnRecording2MP4Done(RecordDoneCallback pFunc) { sdk.on_record_done = pFunc; }
void SetOnRecording2MP4ProcessingFunc(IntCallback callback) { sdk.on_record_processing = callback; }
void SetProxyUserFunc(ProxyUserCallback pFunc) { sdk.on_proxy_user = pFunc; }
void SetOnInviteBtnClickedFunc(VoidCallback pFunc) { sdk.on_invite_clicked = pFunc; }
void SetParingH323ResultFunc(IntCallback pFunc) { sdk.on_paring = pFunc; }
void SetCalloutStatusNotifyFunc(IntCallback pFunc) { sdk.on_callout_status = pFunc; }
void SetInviteCallOutUserStatus(StatusCallback pFunc) { sdk.on_invite_status = pFunc; }
void SetShowCallStatusListCallback(VoidCallback callback) { sdk.on_call_status_list = callback; }
void SetMeetingHostChangedCallback(UIntCallback callback) { sdk.on_host_changed = callback; }
void SetIncreaseDurationAndCapacityButtonClickCallback(VoidCallback callback) { sdk.on_increase_clicked = callback; }
