/*
 * Exposes appSettings values through the IVersionConfig contract and a lazily created shared
 * instance, reading each setting again on every property access instead of keeping it in a field.
 */
using System;
using System.Configuration;
using SydaTia.Models;

namespace SydaTia.Service
{
    public class Config : IVersionConfig
    {
        private static Config config = null;

        public static Config GetInstance()
        {
            if (config == null)
            {
                config = new Config();
            }
            return config;
        }

        /// <summary>
        /// Returns 0 when the key is absent, empty or not an integer, so 0 also means missing: "12"
        /// gives 12, "12a" gives 0.
        /// </summary>
        private int GetConfigInt(string propertyName = null)
        {
            string value = ConfigurationManager.AppSettings[propertyName];
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            int number;
            if (int.TryParse(value, out number))
            {
                return number;
            }
            return 0;
        }

        /// <summary>
        /// Builds a new key pair from the ChannelID and SDKKey settings on each read; a part is
        /// null when its setting is absent.
        /// </summary>
        public SDKKey SDKKey
        {
            get
            {
                string channelID = ConfigurationManager.AppSettings["ChannelID"];
                string appKey = ConfigurationManager.AppSettings["SDKKey"];
                return new SDKKey { ChannelID = channelID, AppKey = appKey };
            }
        }

        public string SupportUrl
        {
            get
            {
                return ConfigurationManager.AppSettings["SupportUrl"];
            }
        }

        /// <summary>
        /// Fixed at 0; no setting is consulted.
        /// </summary>
        public int LanguageId
        {
            get
            {
                return 0;
            }
        }

        public string APIBaseUrl
        {
            get
            {
                string baseUrl = ConfigurationManager.AppSettings["APIBaseUrl"];
                if (string.IsNullOrEmpty(baseUrl))
                {
                    return "";
                }

                if (baseUrl.StartsWith("http"))
                {
                    return baseUrl;
                }
                return string.Format("http://{0}", baseUrl);
            }
        }

        public string Version
        {
            get
            {
                return ConfigurationManager.AppSettings["Version"];
            }
        }
    }
}
