/*
 * Checks the values Config reads from the test config's appSettings, the network helpers against
 * this machine's interfaces and loopback, the proxy address format, and the JSON defaults
 * Bootstrap sets.
 */
using System.Linq;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using SydaTia.Service;
using Xunit;

namespace SydaTia.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void Config_ReadsAppSettings()
        {
            var config = Config.GetInstance();
            Assert.Equal("test-channel", config.SDKKey.ChannelID);
            Assert.Equal("test-key", config.SDKKey.AppKey);
            Assert.Equal("http://127.0.0.1/support", config.SupportUrl);
            Assert.Equal("1.0.0", config.Version);
        }

        [Fact]
        public void Config_APIBaseUrl_GetsHttpOnlyForABareHost()
        {
            var config = Config.GetInstance();
            Assert.Equal("http://127.0.0.1:39180", config.APIBaseUrl);
            AppSettings.RunWith("APIBaseUrl", "https://api.example.test", () => Assert.Equal("https://api.example.test", Config.GetInstance().APIBaseUrl));
            AppSettings.RunWith("APIBaseUrl", "", () => Assert.Equal("", Config.GetInstance().APIBaseUrl));
        }

        [Fact]
        public void InternetCheck_ReportsTheConnectedState()
        {
            // The expected answer is computed the same way: connected when any non-loopback
            // interface is not down.
            bool up = NetworkInterface.GetAllNetworkInterfaces().Any(nic =>
                nic.OperationalStatus != OperationalStatus.Down && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            Assert.Equal(up, InternetCheck.IsConnectInternet());
        }

        [Fact]
        public void InternetCheck_PingAnswersWhetherTheHostReplies()
        {
            Assert.True(InternetCheck.PingIpOrDomainName("127.0.0.1"));
            // The .invalid domain never resolves, so a failed lookup must give false rather than
            // throw.
            Assert.False(InternetCheck.PingIpOrDomainName("no-such-host.invalid"));
        }

        [Fact]
        public void ProxyModel_Address_IsEmptyWithoutAHost()
        {
            Assert.Equal("http://proxy.local:3128", new ProxyModel { UrlAddress = "proxy.local", UrlPort = "3128" }.Address);
            Assert.Equal(string.Empty, new ProxyModel { UrlPort = "3128" }.Address);
        }

        [Fact]
        public void Bootstrap_MakesJsonCamelCaseAndIndented()
        {
            Bootstrap.Initialize();
            string json = JsonConvert.SerializeObject(new ProxyModel { UrlAddress = "proxy.local", UseProxy = true });
            // Camel-case names plus a newline and two-space indent before a property show both
            // global Json.NET defaults.
            Assert.Contains("\n  \"urlAddress\": \"proxy.local\"", json);
            Assert.Contains("\"useProxy\": true", json);
        }
    }
}
