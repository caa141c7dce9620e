/*
 * Answers HTTP requests one at a time on a background thread. For each request it reads the whole
 * body, records the path, query and body under a lock, and asks the handler for a status and
 * bytes. It then writes the reply with an exact length. Disposing closes the listener, which makes
 * the blocked GetContext throw and ends the loop quietly.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace SydaTia.Tests
{
    /// <summary>
    /// An HTTP server on the address the tests' APIBaseUrl names; each request is answered by the
    /// test's handler with a status and a body, and kept for the test to read.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        /// <summary>
        /// Must match the test config's APIBaseUrl so the program's requests land here;
        /// HttpListener prefixes need the trailing slash.
        /// </summary>
        public const string Address = "http://127.0.0.1:39180/";

        private readonly HttpListener listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string, Tuple<int, byte[]>> handler;
        private readonly Thread thread;

        /// <summary>
        /// Each entry is the path and query, followed by a space and the body when there is one.
        /// </summary>
        public readonly List<string> Requests = new List<string>();

        public TestServer(Func<HttpListenerRequest, string, Tuple<int, byte[]>> handler)
        {
            this.handler = handler;
            listener.Prefixes.Add(Address);
            listener.Start();
            // Background, so a thread still blocked in GetContext cannot keep the test process
            // alive.
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public static Tuple<int, byte[]> Json(int status, string json)
        {
            return Tuple.Create(status, Encoding.UTF8.GetBytes(json));
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                    lock (Requests)
                    {
                        Requests.Add(context.Request.Url.PathAndQuery + (body.Length > 0 ? " " + body : ""));
                    }
                    Tuple<int, byte[]> answer = handler(context.Request, body);
                    context.Response.StatusCode = answer.Item1;
                    // Setting the length before writing sends a fixed Content-Length rather than
                    // chunked encoding.
                    context.Response.ContentLength64 = answer.Item2.Length;
                    context.Response.OutputStream.Write(answer.Item2, 0, answer.Item2.Length);
                    context.Response.Close();
                }
            }
            catch (HttpListenerException)
            {
                // Stopped.
            }
            catch (ObjectDisposedException)
            {
                // Stopped.
            }
        }

        public void Dispose()
        {
            // Frees the address, so the next test can start its own server on it.
            listener.Close();
        }
    }
}
