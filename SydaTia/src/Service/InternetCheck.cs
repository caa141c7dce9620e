/*
 * Judges network reach in two ways: WinINet's connected-state flag, which only reads the machine's
 * own state, and an ICMP echo to a host that must answer within 120 ms; any failure gives false.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;

namespace SydaTia.Service
{
    public class InternetCheck
    {
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(int Description, int ReservedValue);

        /// <summary>
        /// 是否能够连接到网络
        /// </summary>
        /// <returns>
        /// true or false
        /// </returns>
        public static bool IsConnectInternet()
        {
            // Both arguments are zero, so no connection flags are read back.
            return InternetGetConnectedState(0, 0);
        }

        /// <summary>
        /// Ping IP or DomainName
        /// </summary>
        /// <param name="strIpOrDName">The string of  Ip or Domain Name</param>
        /// <returns>true or false</returns>
        public static bool PingIpOrDomainName(string strIpOrDName)
        {
            try
            {
                Ping objPingSender = new Ping();
                PingOptions objPinOptions = new PingOptions();
                objPinOptions.DontFragment = true;
                byte[] buffer = Encoding.UTF8.GetBytes("");
                int intTimeout = 120;
                // Send throws on a name that cannot be resolved, among other failures, and the
                // catch below turns that into false.
                PingReply objPinReply = objPingSender.Send(strIpOrDName, intTimeout, buffer, objPinOptions);
                objPingSender.Dispose();

                string strInfo = objPinReply.Status.ToString();
                // Only IPStatus.Success counts, so a timeout after 120 ms or an unreachable host
                // gives false.
                if (strInfo == "Success")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }


        }

    }
}
