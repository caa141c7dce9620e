/*
 * Static settings that the rest of the program reads directly: the SDK channel and key, the
 * support chat page, the language, and the meeting cloud's address and version, the last two read
 * from the application's config file on every access.
 */
using System;

namespace SydaTia.Service
{
    public class Config
    {

		public static string RalbeVikSDKChannelID = "YOUR_SDK_CHANNEL_ID";
		public static string RalbeVikSDKKey = "YOUR_SDK_KEY";
		public static string SupportUrl = "https://www.allatia.example";
        /// <summary>
        /// 0:english    1:chinese
        /// </summary>
        public static int LanguageId = 0;

        public static string APIBaseUrl
        {
	        get
	        {
		        // A run or a test points the program at another server with appSettings APIBaseUrl.
		        string configured = System.Configuration.ConfigurationManager.AppSettings["APIBaseUrl"];
		        if (!string.IsNullOrEmpty(configured))
		        {
			        return configured.StartsWith("http") ? configured : "http://" + configured;
		        }

		        string scheme = "https";
		        string strAPI = "api.meetingcloud.example";

		        string apiAddress = String.Format("{0}://{1}", scheme, strAPI);

		        return apiAddress;
	        }

        }

        public static string Version
        {
            // Null when appSettings has no Version key.
            get { return System.Configuration.ConfigurationManager.AppSettings["Version"]; }
        }
    }
}
