/*
 * Holds plain data for the meeting SDK: the channel and app key pair used for authentication, and
 * internal enums naming authentication, H.323 call-out, pairing and device-type codes.
 */
namespace SydaTia.Service
{
	/// <summary>
	/// A struct, so each copy is independent; Config builds a fresh one on each read.
	/// </summary>
	public struct SDKKey
	{
		public string ChannelID { get; set; }
        public string AppKey { get; set; }
	}

    internal enum AuthResult
    {
        AUTHRET_SUCCESS = 0,											//认证成功
        AUTHRET_KEYORSECRETEMPTY = 1,									//需要认证的appKey 或 secretkey 为空
        AUTHRET_KEYORSECRETWRONG = 2,									//需要认证的appKey 或 secretkey错误
        AUTHRET_ACCOUNTNOTSUPPORT = 3,									//不支持sdk的企业
        AUTHRET_ACCOUNTNOTENABLESDK = 4,									//该客户没有启动开放sdk功能
        AUTHRET_UNKNOWN = 5,											//未知的错误
        AUTHRET_NONE = 6
    }

    /// <summary>
    /// Members after Unknown take implicit values 1 to 4 by declaration order, so inserting a
    /// member shifts every later code.
    /// </summary>
    internal enum H323CalloutStatus
    {
        H323Callout_Unknown = 0,
        // 呼超成功
        H323Callout_Success,
        // 设备正在呼叫
        H323Callout_Ring,
        // 呼叫超时。对端长时间不响应，默认30秒
        H323Callout_Timeout,
        // 呼叫失败，具体原因和呼叫地址和设备的协议类型有关。常见情况有：
        // 1、对端不支持SIP。此时对端发送的失败原因是415
        // 2、对方忙
        // 3、对方拒绝呼超
        H323Callout_Failed
    }

    /// <summary>
    /// Implicit values run 1 to 5 by order, so reordering changes the numbers.
    /// </summary>
    internal enum H323ParingResult
    {
        H323Paring_Unknown = 0,
        // 配对成功
        H323Paring_Success,
        // 配对失败。会议不存在
        H323Paring_Meeting_Not_Exist,
        // 配对失败。配对码不存在
        H323Paring_Paringcode_Not_Exist,
        // 配对失败。当前无权限
        H323Paring_No_Privilege,
        // 配对失败。其它原因。
        H323Paring_Other_Error
    }

    internal enum H323_Device_Type
    {
        H323_DeviceType_Unknown = 0,
        H323_DeviceType_H323 = 1,
        H323_DeviceType_SIP = 2,
    }
}
