using System;
using SydaTia.Models.Response;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.Serialization.Json;
using SydaTia.Service;
using System.Windows.Controls;
using System.Timers;

namespace SydaTia
{
    /// <summary>
    /// Plain settable property bag with no validation: every string stays null until assigned, and
    /// ProtocolType is 0 unless set.
    /// </summary>
    public class ProtocalModel
    {
        /// <summary>
        /// 会议号
        /// </summary>
        public String ConfNo { get; set; }


        /// <summary>
        /// 会议ID
        /// </summary>
        public String SID { get; set; }

        /// <summary>
        /// 会议座席
        /// </summary>
        public String UID { get; set; }

        
        /// <summary>
        /// 会议用户名
        /// </summary>
        public String UName { get; set; }

        /// <summary>
        /// 令牌
        /// </summary>
        public String Token { get; set; }

        /// <summary>
        /// 会议密码
        /// </summary>
        public String Password { get; set; }

        /// <summary>
        /// 类型
        /// 0:web,1:gateway
        /// </summary>
        public int ProtocolType { get; set; }

        /// <summary>
        /// 站点验证签名
        /// </summary>
        public String SiteSign { get; set; }

        /// <summary>
        /// 站点验证时间戳
        /// </summary>
        public String TimeStamp { get; set; }

        /// <summary>
        /// 活动协作
        /// </summary>
        public String WebinarToken { get; set; }
        

    }
}
