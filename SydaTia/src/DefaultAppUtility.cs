using System;
using Microsoft.Win32;
using NLog;

namespace SydaTia
{
    /// <summary>
    /// Asks Windows which programs the user has chosen for a task.
    /// </summary>
    public static class DefaultAppUtility
    {
        private const string MailClientKey = @"Software\Clients\Mail";

        /// <summary>
        /// The default mail program is the default value of Software\Clients\Mail, the user's
        /// choice before the machine's.
        /// </summary>
        public static bool IsOutlookTheDefaultEmailClient()
        {
            try
            {
                string client = ReadDefaultValue(Registry.CurrentUser) ?? ReadDefaultValue(Registry.LocalMachine);
                return client != null && client.IndexOf("Outlook", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "cannot read the default mail program");
                return false;
            }
        }

        private static string ReadDefaultValue(RegistryKey root)
        {
            using (RegistryKey key = root.OpenSubKey(MailClientKey))
            {
                string value = key == null ? null : key.GetValue(string.Empty) as string;
                return string.IsNullOrEmpty(value) ? null : value;
            }
        }
    }
}
