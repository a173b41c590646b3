// Stand-in for Unity's WWW (UnityEngine): a real HTTP GET in the background (HttpClient), polled by the scripts.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// <c>new WWW(url)</c> starts the download at once. <see cref="isDone"/> turns true when it has finished, well or
    /// not; then <see cref="error"/> is null on success and says what went wrong otherwise (a failed connection, a
    /// timeout, or a status other than 2xx such as "404 Not Found"), and <see cref="text"/>/<see cref="bytes"/> hold the body.
    /// </summary>
    public class WWW : IDisposable
    {
        /// <summary>How long a request may take before it fails with a timeout error.</summary>
        internal static TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);

        private static readonly HttpClient s_client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly string m_url;
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        private readonly Task m_task;
        private volatile bool m_done;
        private volatile string m_error;
        private byte[] m_bytes = new byte[0];
        private readonly float m_startGameTime;
        private readonly System.Diagnostics.Stopwatch m_realTime = System.Diagnostics.Stopwatch.StartNew();

        public WWW(string url)
        {
            m_url = url;
            m_startGameTime = Time.time;
            m_task = Task.Run(() => Download());
        }

        public string url { get { return m_url; } }

        /// <summary>True once the download has finished. The game clock is simulated and runs frames faster than
        /// real time; so that a script's time limit in game seconds still means real seconds for the download,
        /// asking while it runs waits until as much real time has passed since the start as game time has.</summary>
        public bool isDone
        {
            get
            {
                if (!m_done)
                    CatchUp();
                return m_done;
            }
        }

        public float progress { get { return m_done ? 1f : 0f; } }

        /// <summary>Null while downloading and on success (set together with isDone).</summary>
        public string error { get { return m_done ? m_error : null; } }

        /// <summary>The body as UTF-8 text ("" until done).</summary>
        public string text
        {
            get
            {
                if (!m_done)
                    return "";
                byte[] b = m_bytes;
                int start = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, start, b.Length - start);
            }
        }

        /// <summary>The body (empty until done).</summary>
        public byte[] bytes { get { return m_done ? m_bytes : new byte[0]; } }

        public void Dispose()
        {
            try
            {
                m_cancel.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>Blocks until the download has finished (for tests and tools).</summary>
        internal bool WaitUntilDone(TimeSpan limit)
        {
            try
            {
                m_task.Wait(limit);
            }
            catch (AggregateException)
            {
            }
            return m_done;
        }

        private void CatchUp()
        {
            double ahead = (Time.time - m_startGameTime) - m_realTime.Elapsed.TotalSeconds;
            if (ahead <= 0)
                return;
            try
            {
                m_task.Wait(TimeSpan.FromSeconds(Math.Min(ahead, RequestTimeout.TotalSeconds)));
            }
            catch (AggregateException)
            {
            }
        }

        private async Task Download()
        {
            string failure = null;
            byte[] body = new byte[0];
            try
            {
                Uri uri;
                if (string.IsNullOrEmpty(m_url) || !Uri.TryCreate(m_url, UriKind.Absolute, out uri))
                {
                    failure = "Invalid URL: " + m_url;
                }
                else if (uri.IsFile)
                {
                    body = File.ReadAllBytes(uri.LocalPath);
                }
                else
                {
                    using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(m_cancel.Token))
                    {
                        timeout.CancelAfter(RequestTimeout);
                        try
                        {
                            using (HttpResponseMessage response = await s_client.GetAsync(uri, timeout.Token).ConfigureAwait(false))
                            {
                                body = await response.Content.ReadAsByteArrayAsync(timeout.Token).ConfigureAwait(false);
                                if (!response.IsSuccessStatusCode)
                                    failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                            }
                        }
                        catch (OperationCanceledException) when (!m_cancel.IsCancellationRequested)
                        {
                            failure = "Request timed out";
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                failure = "Request aborted";
            }
            catch (HttpRequestException e)
            {
                failure = e.Message;
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            m_bytes = body;
            m_error = failure;
            m_done = true;
        }
    }
}
