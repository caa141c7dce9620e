/*
 * Offers two connectivity probes: a wininet query of the machine's connection state, and an ICMP
 * ping to a given host or IP. Both return a plain boolean, and the ping path turns any exception,
 * such as an unresolvable name, into false.
 */
using System;
using System.Text;
using System.Runtime.InteropServices; //dll引入

namespace SydaTia.Service
{
    public class InternetCheck
    {
        /// <summary>
        /// Both arguments are passed as 0, so only the boolean result is used.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        //Internet是否可用
        private static extern bool InternetGetConnectedState(int Description, int ReservedValue); //这个就是dllAPI
        public static bool IsConnectInternet() //这个是调用API的函数，这里用的很简单就是将API的bool值，返回。 
        {
            return InternetGetConnectedState(0, 0);
        }
        // ping ip或者域名测试网络是否连通
        public static bool PingIpOrDomainName(string strIpOrDName)
        {
            try
            {
                System.Net.NetworkInformation.Ping objPingSender = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingOptions objPinOptions = new System.Net.NetworkInformation.PingOptions();
                objPinOptions.DontFragment = true;
                // An empty payload, so the echo request carries no data bytes.
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes("");
                // Milliseconds; a host that answers slower than 120 ms counts as unreachable.
                int intTimeout = 120;
                System.Net.NetworkInformation.PingReply objPinReply = objPingSender.Send(strIpOrDName, intTimeout, buffer, objPinOptions);
                objPingSender.Dispose();
                string strInfo = objPinReply.Status.ToString();
                // Compares the status name as text, so only IPStatus.Success counts as connected.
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
