using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SydaTia
{
    public static class RalbeVikUtil
    {
        /// <summary>
        /// Head picture addresses are kept without their scheme; this gives the address to load.
        /// </summary>
        public static string GetRealHeadUrl(string headUrl)
        {
            if (string.IsNullOrEmpty(headUrl))
            {
                return string.Empty;
            }
            if (headUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || headUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return headUrl;
            }
            return "http://" + headUrl;
        }

        /// <summary>
        /// The first date and time in the invitation text ("yyyy-MM-dd HH:mm" or with '/') is
        /// replaced by the meeting's start in local time, followed by the time zone when asked.
        /// </summary>
        public static string FormatMeetingContentByLocalTime(string content, DateTime start, bool withTimeZone)
        {
            if (string.IsNullOrEmpty(content))
            {
                return content;
            }
            string localTime = start.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            if (withTimeZone)
            {
                localTime += " " + TimeZoneInfo.Local.DisplayName;
            }
            var dateTime = new Regex(@"\d{4}[-/]\d{1,2}[-/]\d{1,2} \d{1,2}:\d{2}(:\d{2})?");
            return dateTime.Replace(content, localTime.Replace("$", "$$"), 1);
        }
    }
}
