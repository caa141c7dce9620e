/*
 * Tests the application's non-WPF code through the app extern alias, with app:: naming the program
 * assembly's types. The covered areas are the version check and installer download, request
 * encoding, how failures map to exceptions, the shared meeting engine, avatar compression, the AES
 * password helper and the token hash. The network tests start a TestServer on the test config's
 * base address and then read back what each request carried. The meeting tests release the
 * process-wide engine before and after use, so each one starts from an uninitialized engine.
 */
extern alias app;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using AccountService = app::SydaTia.ServiceLogic.AccountService;
using AppBaseService = app::SydaTia.Service;
using AppMeeting = app::SydaTia.Service.Meeting;
using AppService = app::SydaTia.ServiceLogic.AppService;
using BaseTokenDataModel = app::SydaTia.Models.Request.BaseTokenDataModel;
using BrisaLinInitTask = app::SydaTia.BrisaLinInitTask;
using ProxyModel = app::SydaTia.Service.ProxyModel;
using SimpleResult = app::SydaTia.Models.Response.SimpleResult;

namespace SydaTia.Tests
{
    /// <summary>
    /// The application's code that runs without WPF.
    /// </summary>
    public class ApplicationTests
    {
        /// <summary>
        /// Keeps every value Download reports, in order, so the test can check where the reports
        /// ended.
        /// </summary>
        private class ProgressLog : IProgress<double>
        {
            public readonly List<double> Values = new List<double>();

            public void Report(double value)
            {
                Values.Add(value);
            }
        }

        [Fact]
        public void AppService_ChecksTheNewestVersion_AndANegativeAnswerIsNull()
        {
            // The handler lambda captures this local, so changing it below changes the running
            // server's next answer without restarting it.
            string status = "100";
            using (var server = new TestServer((request, body) => TestServer.Json(200,
                "{\"status\":\"" + status + "\",\"result\":true,\"data\":{\"newVersionId\":\"2.0.0\",\"updateUrl\":\"http://127.0.0.1:39180/files/setup.exe\"}}")))
            {
                var appService = new AppService();
                // The same 1.0.0 must appear as the version query in the single recorded request
                // below.
                Assert.Equal("1.0.0", appService.GetAppCurrentVersion());
                var update = appService.GetNewestVersionInformation();
                Assert.True(update.Result);
                Assert.Equal("2.0.0", update.Data.NewVersionId);
                // A GET has no body, so the recorded entry is only the path and query, and Single
                // also proves just one request was made.
                Assert.Equal("/clientapi/checkVersion?version=1.0.0", server.Requests.Single());

                // Status 101 still comes with result true, yet the service returns null, so it
                // decides on the status field.
                status = "101";
                Assert.Null(appService.GetNewestVersionInformation());
            }
        }

        [Fact]
        public void AppService_DownloadsTheInstallerWithProgress()
        {
            // There are 300000 bytes, each the low byte of its index, so any dropped or reordered
            // block fails the whole-array comparison.
            byte[] installer = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
            // Every request gets the installer whatever its path, so the URL only needs to reach
            // this server.
            using (new TestServer((request, body) => Tuple.Create(200, installer)))
            {
                var progress = new ProgressLog();
                new AppService().Download("http://127.0.0.1:39180/files/setup.exe", progress, CancellationToken.None);
                // The download lands in Installer.exe under BrisaLinInitTask.AppPath, not in a
                // file the caller names.
                Assert.Equal(installer, File.ReadAllBytes(Path.Combine(BrisaLinInitTask.AppPath, "Installer.exe")));
                // The last report must be exactly 100, which shows progress is reported as a
                // percentage rather than a fraction.
                Assert.Equal(100, progress.Values.Last());
            }
        }

        [Fact]
        public void BaseService_SendsCamelCaseFieldsWithDatesAndLists()
        {
            using (var server = new TestServer((request, body) => TestServer.Json(200, "{\"status\":\"100\"}")))
            using (var service = new AppBaseService.BaseService<SimpleResult>("appapi/sendSMS"))
            {
                // Mixed-case names, a DateTime and a list in one anonymous object show all three
                // conversions at once.
                var result = service.PostData(new { MeetingNumber = "123", StartTime = new DateTime(2026, 12, 14, 9, 5, 0), Phones = new List<string> { "1", "2" } });
                Assert.True(result.HandleResult());
                // The form body has camel-cased names, the date written year-month-day
                // hour:minute:second with the space as + and colons as %3A, and the list joined by
                // a comma sent as %2C.
                Assert.Equal("/appapi/sendSMS meetingNumber=123&startTime=2026-12-14+09%3A05%3A00&phones=1%2C2", server.Requests.Single());
            }
        }

        [Fact]
        public void BaseService_MapsFailuresToTheProgramsExceptions()
        {
            // No server is listening yet, so the failed connection must surface as
            // RalbeVikNetworkException.
            Assert.Throws<SydaTia.Service.RalbeVikNetworkException>(() => Get());

            using (new TestServer((request, body) => TestServer.Json(500, "oops")))
            {
                // A 500 maps to the internal server exception even though its body is not JSON.
                Assert.Throws<AppBaseService.RalbeVikInternalServerException>(() => Get());
            }

            // ProxyModel.Instance is static and affects every later request in the process, hence
            // the finally that clears it; the proxy points at the test server, so its 407 arrives
            // as a proxy's answer.
            ProxyModel.Instance = new ProxyModel { UseProxy = true, UrlAddress = "127.0.0.1", UrlPort = "39180" };
            try
            {
                using (new TestServer((request, body) => TestServer.Json(407, "")))
                {
                    Assert.Throws<SydaTia.Service.RalbeVikProxyServerException>(() => Get());
                }
            }
            finally
            {
                ProxyModel.Instance = null;
            }
        }

        /// <summary>
        /// Builds and disposes a fresh service on each call, and the using still disposes it when
        /// GetData throws.
        /// </summary>
        private static SimpleResult Get()
        {
            using (var service = new AppBaseService.BaseService<SimpleResult>("clientapi/checkVersion"))
            {
                return service.GetData(null);
            }
        }

        [Fact]
        public void Meeting_CallOutAndCancelAreNotGuarded_AndReturnTheEngineCode()
        {
            var meeting = AppMeeting.SharedInstance;
            // Released first, so both calls below hit an uninitialized engine and return its code
            // 7 rather than throwing.
            meeting.ReleaseSDK();
            Assert.Equal(7, meeting.InviteCallOutUser("86", "13800000000", "Carol"));
            Assert.Equal(7, meeting.CancelCallOut());

            meeting.Initialize("zh-cn", null);
            try
            {
                meeting.StartMeeting("u1", "Alice", "token", "123456", "");
                Assert.Equal(0, meeting.InviteCallOutUser("86", "13800000000", "Carol"));
                Assert.Equal(0, meeting.CancelCallOut());
                // A second cancel with nothing running returns 2 instead of throwing.
                Assert.Equal(2, meeting.CancelCallOut());
            }
            finally
            {
                meeting.ReleaseSDK();
            }
        }

        [Fact]
        public void Meeting_SetAuthReturnCallback_RegistersTheCallbackGiven()
        {
            var meeting = AppMeeting.SharedInstance;
            var results = new List<int>();
            meeting.ReleaseSDK();
            // Registered before Initialize, yet it receives the single 0 that Initialize produces,
            // so the callback is kept for a later Initialize.
            meeting.SetAuthReturnCallback(result => results.Add(result));
            meeting.Initialize("zh-cn", null);
            try
            {
                Assert.Equal(new[] { 0 }, results);
            }
            finally
            {
                meeting.ReleaseSDK();
            }
        }

        [Fact]
        public async Task AccountService_CompressesAPictureThatStaysLargeDownToQualityZeroAndStops()
        {
            // Noise stays over 256 KB as JPEG even at quality 0.
            const int side = 4400;
            // A 4400×4400 24-bit BMP of noise is about 58 MB, and seed 1 makes the picture
            // identical on every run.
            string picture = Path.Combine(Path.GetTempPath(), "large-picture.bmp");
            using (var bitmap = new Bitmap(side, side, PixelFormat.Format24bppRgb))
            {
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, side, side), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                // At 4400×3 = 13200, each row is already a multiple of 4, so Stride is 13200 and
                // the buffer holds 58,080,000 bytes.
                var noise = new byte[data.Stride * side];
                new Random(1).NextBytes(noise);
                Marshal.Copy(noise, 0, data.Scan0, noise.Length);
                bitmap.UnlockBits(data);
                bitmap.Save(picture, ImageFormat.Bmp);
            }
            try
            {
                // Running it on the pool and racing it against a one-minute delay makes a
                // compression loop that never stops fail the test instead of hanging it.
                var compress = Task.Run(() => new AccountService().CompressImageToAvalialeSize(picture));
                Assert.Same(compress, await Task.WhenAny(compress, Task.Delay(TimeSpan.FromMinutes(1))));
                string compressed = await compress;
                Assert.StartsWith(Path.Combine(BrisaLinInitTask.AppPath, "avatar"), compressed);
                // The result stays above 256 KB but is at most a tenth of the BMP, roughly 5.8 MB,
                // so compression ran down to its floor and then stopped.
                Assert.InRange(new FileInfo(compressed).Length, 1024 * 256, new FileInfo(picture).Length / 10);
            }
            finally
            {
                File.Delete(picture);
            }
        }

        /// <summary>
        /// Called by reflection: the class is internal, and Mono cannot grant the tests its
        /// internals (it would load WPF to read the program's attributes).
        /// </summary>
        private static string Crypto(string method, string text)
        {
            // Found by full name on the program's assembly, reached through one of its public
            // types; GetMethod sees only public members, and Invoke with a null target needs them
            // static.
            Type crypto = typeof(BaseTokenDataModel).Assembly.GetType("SydaTia.PasswordCryptoAES");
            return (string)crypto.GetMethod(method).Invoke(null, new object[] { text });
        }

        [Fact]
        public void PasswordCryptoAES_RoundTrips_AndEmptyInputGivesNull()
        {
            // Text with a space and CJK characters checks that the string survives byte encoding
            // both ways.
            string encrypted = Crypto("Encrypt", "p@ss 密码");
            Assert.NotEqual("p@ss 密码", encrypted);
            Assert.Equal("p@ss 密码", Crypto("Decrypt", encrypted));
            // Empty or null input gives null, while text that is not Base64 decrypts to an empty
            // string, so callers meet both results.
            Assert.Null(Crypto("Encrypt", ""));
            Assert.Null(Crypto("Decrypt", null));
            Assert.Equal(string.Empty, Crypto("Decrypt", "not base64!"));
        }

        [Fact]
        public void BaseTokenDataModel_TokenIsTheHashOfTheHashedPasswordAndTimeStamp()
        {
            // This is the known MD5 hex digest of "abc", so MD5Hash yields 32 lowercase hex
            // characters.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", BaseTokenDataModel.MD5Hash("abc"));
            string hashed = BaseTokenDataModel.MD5Hash("secret");
            var model = new BaseTokenDataModel("alice@example.test", hashed);
            // The constructor takes an already hashed password, and Token is MD5 of that hash
            // followed by the model's own TimeStamp.
            Assert.Equal(BaseTokenDataModel.MD5Hash(hashed + model.TimeStamp), model.Token);
        }
    }
}
