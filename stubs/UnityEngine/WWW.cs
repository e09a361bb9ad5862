// Stands in for the engine's simple web download: a GET request that a coroutine waits on.
// The result becomes visible on the engine loop's thread.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        /// <summary>
        /// Requests here give up after 30 seconds, whereas Unity's WWW has no timeout of its own.
        /// </summary>
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };

        public string url { get; private set; }
        public string text { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public WWW(string url)
        {
            this.url = url;
            Task.Run(Download);
        }

        private async Task Download()
        {
            string body = null;
            string failure = null;
            try
            {
                using (HttpResponseMessage reply = await client.GetAsync(url))
                {
                    body = await reply.Content.ReadAsStringAsync();
                    if (!reply.IsSuccessStatusCode)
                        failure = (int)reply.StatusCode + " " + reply.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
            }

            EngineLoop.Post(() =>
            {
                text = body ?? string.Empty;
                error = failure;
                isDone = true;
            });
        }
    }
}
