/*
 * Serves fixed responses over HTTP on one prefix so tests can stand in for a remote server. The
 * constructor starts the listener and a background loop that answers requests one at a time,
 * looking up each request's URL path in a thread-safe dictionary that Set fills and recording the
 * path in Requests. Tests call Set before the code under test makes its requests, then poll with
 * WaitFor and read Requests afterwards. Dispose closes the listener, which makes the pending
 * GetContextAsync throw and ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// An HttpListener that serves what a test sets, by path, and records each path requested.
    /// A path with nothing set gives 404.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, (int Status, byte[] Body)> _responses = new ConcurrentDictionary<string, (int, byte[])>();

        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public TestServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            // The loop is started without being awaited; requests are handled one after another,
            // so one slow response delays the next.
            Task.Run(ServeAsync);
        }

        public void Set(string path, string body, int status = 200) => Set(path, Encoding.UTF8.GetBytes(body), status);

        /// <summary>
        /// A later Set on the same path replaces the earlier response.
        /// </summary>
        public void Set(string path, byte[] body, int status = 200) => _responses[path] = (status, body);

        private async Task ServeAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // Any exception here, including the one raised once Dispose has closed the
                    // listener, ends the loop for good.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // AbsolutePath leaves out the query string, so "/a?x=1" finds the response set for
                // "/a".
                string path = context.Request.Url.AbsolutePath;
                Requests.Enqueue(path);
                var response = _responses.TryGetValue(path, out var set) ? set : (Status: 404, Body: Array.Empty<byte>());
                context.Response.StatusCode = response.Status;
                context.Response.ContentLength64 = response.Body.Length;
                context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Waits up to the timeout for the condition, checking every 50 ms.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, double seconds = 5)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                // The condition is checked before the deadline, so a condition that already holds
                // returns true even with a timeout of zero; with the default 5 seconds the
                // condition is tried about 100 times.
                if (DateTime.UtcNow > deadline) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose() => _listener.Close();
    }
}
