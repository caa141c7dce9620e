/*
 * Typed access to the user-scoped settings: each property reads or writes one named entry of the
 * ApplicationSettingsBase indexer and casts it back, and its attribute gives the value in force
 * until one is stored. All code shares the single Default instance. Login, update-prompt, proxy
 * and language choices are kept here.
 */
using System.Configuration;

namespace SydaTia.Properties
{
    /// <summary>
    /// The user's settings, kept per user by the .NET settings provider; the defaults are in
    /// App.config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized; it is created once, with the class.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutoLogin
        {
            // The indexer key must match the property name exactly, since an unknown key throws,
            // and the cast expects the stored value to be a bool.
            get { return (bool)this["AutoLogin"]; }
            set { this["AutoLogin"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool NoPromptInTwoWeeks
        {
            get { return (bool)this["NoPromptInTwoWeeks"]; }
            set { this["NoPromptInTwoWeeks"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ProxyEnable
        {
            get { return (bool)this["ProxyEnable"]; }
            set { this["ProxyEnable"] = value; }
        }

        /// <summary>
        /// The remembered password, hashed (or encrypted for an AD site), never in plain text.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string StoredPwd
        {
            get { return (string)this["StoredPwd"]; }
            set { this["StoredPwd"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string StoredUserName
        {
            get { return (string)this["StoredUserName"]; }
            set { this["StoredUserName"] = value; }
        }

        /// <summary>
        /// The day "don't remind me" was ticked, as yyyy-MM-dd.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastCheckUpdateTime
        {
            get { return (string)this["LastCheckUpdateTime"]; }
            set { this["LastCheckUpdateTime"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActiveDirectoryLoginSite
        {
            get { return (string)this["ActiveDirectoryLoginSite"]; }
            set { this["ActiveDirectoryLoginSite"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyPassword
        {
            get { return (string)this["ProxyPassword"]; }
            set { this["ProxyPassword"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyPort
        {
            // The port is kept as the text typed, not as a number; the empty default means no port
            // was given.
            get { return (string)this["ProxyPort"]; }
            set { this["ProxyPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyUrl
        {
            get { return (string)this["ProxyUrl"]; }
            set { this["ProxyUrl"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyUserName
        {
            get { return (string)this["ProxyUserName"]; }
            set { this["ProxyUserName"] = value; }
        }

        /// <summary>
        /// "zh-cn" or "en-us": the language of the strings and of the meeting engine.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("zh-cn")]
        public string Culture
        {
            // Any other text is stored as given; "zh-cn" applies until the user picks a language.
            get { return (string)this["Culture"]; }
            set { this["Culture"] = value; }
        }
    }
}
