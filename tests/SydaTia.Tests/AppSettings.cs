using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SydaTia.Tests
{
    /// <summary>
    /// Runs code in an application domain of its own whose config file is the test assembly's with
    /// one appSettings key changed, as a program started with that setting sees it.
    /// </summary>
    internal static class AppSettings
    {
        public static void RunWith(string key, string value, CrossAppDomainDelegate action)
        {
            var setup = AppDomain.CurrentDomain.SetupInformation;
            var config = XDocument.Load(setup.ConfigurationFile);
            config.Descendants("add").Single(add => (string)add.Attribute("key") == key).SetAttributeValue("value", value);
            var file = Path.GetTempFileName();
            config.Save(file);
            var domain = AppDomain.CreateDomain(key, null, new AppDomainSetup { ApplicationBase = setup.ApplicationBase, ConfigurationFile = file });
            try
            {
                domain.DoCallBack(action);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(file);
            }
        }
    }
}
