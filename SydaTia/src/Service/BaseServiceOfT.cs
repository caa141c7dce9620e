/*
 * Sends one HTTP request to the meeting cloud and turns the answer into T or into one of the
 * program's exceptions. Fields flattens a model into text parameters, which GetData places in the
 * query string, PostData in a form body and UploadFile in a multipart body next to a file. Each of
 * them passes the request to Send, which maps transport failures and HTTP statuses to exceptions,
 * and then to Read, which parses the JSON and disposes the response. Download uses Send alone and
 * streams the body to a file. Each instance owns its own HttpClient, which Dispose releases, as
 * the callers' using blocks do.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace SydaTia.Service
{
    /// <summary>
    /// One call of the meeting cloud at Config.APIBaseUrl plus the path it is made with. The
    /// model's fields go as camelCase parameters, the answer is JSON read into T. Failures are the
    /// program's exceptions: no connection, a refusing proxy, or a server error (HTTP 5xx).
    /// </summary>
    public class BaseService<T> : IDisposable
    {
        /// <summary>
        /// Shared by every T; it names parameters in camelCase, so MeetingNumber is sent as
        /// meetingNumber.
        /// </summary>
        private static readonly JsonSerializer FieldSerializer = new JsonSerializer
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        private readonly string url;
        private readonly bool throughProxy;
        private readonly HttpClient client;

        public BaseService(string relativeUrl)
        {
            url = Config.APIBaseUrl.TrimEnd('/') + "/" + relativeUrl.TrimStart('/');
            var handler = new HttpClientHandler();
            ProxyModel proxy = ProxyModel.Instance;
            // A proxy is used only when it is switched on and has an address; credentials are
            // added only when a user name is set.
            if (proxy != null && proxy.UseProxy && !string.IsNullOrEmpty(proxy.Address))
            {
                handler.UseProxy = true;
                handler.Proxy = new WebProxy(proxy.Address);
                if (!string.IsNullOrEmpty(proxy.UserName))
                {
                    handler.Proxy.Credentials = new NetworkCredential(proxy.UserName, proxy.Password);
                }
                // Remembered so that Send reports any connection failure as a proxy failure while
                // a proxy is in use.
                throughProxy = true;
            }
            // A request running longer than 30 seconds is cancelled, and Send reports it as a
            // network failure.
            client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
        }

        public T GetData(object model)
        {
            // Each name and value is escaped, e.g. "a b" becomes "a%20b"; a model with no non-null
            // fields adds no "?" at all.
            string query = string.Join("&", Fields(model).Select(field => Uri.EscapeDataString(field.Key) + "=" + Uri.EscapeDataString(field.Value)));
            return Read(Send(token => client.GetAsync(query.Length == 0 ? url : url + "?" + query, token), CancellationToken.None));
        }

        public T PostData(object model)
        {
            using (var content = new FormUrlEncodedContent(Fields(model)))
            {
                // The form content is disposed only after Read has finished with the answer.
                return Read(Send(token => client.PostAsync(url, content, token), CancellationToken.None));
            }
        }

        public T UploadFile(string field, FileStream file, object model)
        {
            using (var content = new MultipartFormDataContent())
            {
                foreach (var modelField in Fields(model))
                {
                    content.Add(new StringContent(modelField.Value), modelField.Key);
                }
                // The file goes under the given field name with only its file name, not its folder
                // path.
                content.Add(new StreamContent(file), field, Path.GetFileName(file.Name));
                return Read(Send(token => client.PostAsync(url, content, token), CancellationToken.None));
            }
        }

        /// <summary>
        /// Streams the address (absolute, or relative to this service's) into the file, reporting
        /// the percentage done when the size is known.
        /// </summary>
        public void Download(string address, IProgress<double> progress, FileStream destination, CancellationToken cancellation)
        {
            // An absolute address replaces the base; a relative one replaces the last segment, so
            // "file.zip" against ".../appapi/getVersion" gives ".../appapi/file.zip".
            var source = new Uri(new Uri(url), address);
            // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed
            // rather than buffered in memory first.
            using (HttpResponseMessage response = Send(token => client.GetAsync(source, HttpCompletionOption.ResponseHeadersRead, token), cancellation))
            using (Stream stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
            {
                long? total = response.Content.Headers.ContentLength;
                long done = 0;
                var buffer = new byte[81920];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Checked after each read, so cancelling stops before the next chunk is
                    // written and leaves a partial file behind.
                    cancellation.ThrowIfCancellationRequested();
                    destination.Write(buffer, 0, read);
                    done += read;
                    // Nothing is reported when the length header is missing or zero; otherwise,
                    // for example, 81920 of 204800 bytes reports 40.
                    if (progress != null && total > 0)
                    {
                        progress.Report(done * 100.0 / total.Value);
                    }
                }
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }

        private HttpResponseMessage Send(Func<CancellationToken, Task<HttpResponseMessage>> request, CancellationToken cancellation)
        {
            HttpResponseMessage response;
            try
            {
                response = request(cancellation).GetAwaiter().GetResult();
            }
            catch (HttpRequestException ex)
            {
                var webException = ex.InnerException as WebException;
                // With a proxy on, every failure to reach the server is blamed on the proxy;
                // without one, only a proxy name that can't be resolved is.
                if (throughProxy || (webException != null && webException.Status == WebExceptionStatus.ProxyNameResolutionFailure))
                {
                    throw new RalbeVikProxyServerException();
                }
                throw new RalbeVikNetworkException();
            }
            catch (TaskCanceledException) when (!cancellation.IsCancellationRequested)
            {
                // The time-out ran out.
                throw new RalbeVikNetworkException();
            }

            // Checked before the 5xx test: a 407 becomes a proxy failure, 5xx a server failure,
            // and any other non-2xx status, such as 404, a network failure. Each rejected response
            // is disposed before the throw.
            if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                response.Dispose();
                throw new RalbeVikProxyServerException();
            }
            if ((int)response.StatusCode >= 500)
            {
                response.Dispose();
                throw new RalbeVikInternalServerException();
            }
            if (!response.IsSuccessStatusCode)
            {
                response.Dispose();
                throw new RalbeVikNetworkException();
            }
            return response;
        }

        private static T Read(HttpResponseMessage response)
        {
            using (response)
            {
                string answer = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                try
                {
                    return JsonConvert.DeserializeObject<T>(answer);
                }
                catch (JsonException)
                {
                    // Something answered that is not the meeting cloud.
                    throw new RalbeVikNetworkException();
                }
            }
        }

        /// <summary>
        /// The model's fields as text: dates as yyyy-MM-dd HH:mm:ss, lists joined by ',', nulls left
        /// out.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> Fields(object model)
        {
            // A null model yields no fields, so GetData sends the bare address.
            if (model == null)
            {
                yield break;
            }
            foreach (JProperty property in JObject.FromObject(model, FieldSerializer).Properties())
            {
                JToken value = property.Value;
                string text;
                if (value.Type == JTokenType.Null)
                {
                    // Null properties are left out entirely rather than sent empty.
                    continue;
                }
                else if (value.Type == JTokenType.Date)
                {
                    text = value.Value<DateTime>().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                else if (value.Type == JTokenType.Array)
                {
                    // Each item is taken as text, so a list holding "a" and "b" goes as "a,b".
                    text = string.Join(",", value.Values<string>());
                }
                else if (value.Type == JTokenType.Boolean)
                {
                    // Written in lower case, whereas Convert.ToString would give "True".
                    text = value.Value<bool>() ? "true" : "false";
                }
                else if (value is JValue)
                {
                    // Numbers, enums included, are written with the invariant culture, so 1.5
                    // never becomes "1,5".
                    text = Convert.ToString(((JValue)value).Value, CultureInfo.InvariantCulture);
                }
                else
                {
                    // Nested objects are sent as compact JSON text.
                    text = value.ToString(Formatting.None);
                }
                yield return new KeyValuePair<string, string>(property.Name, text);
            }
        }
    }
}
