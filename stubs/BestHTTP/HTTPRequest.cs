// Stands in for the HTTP client library's request. Send hands the transfer to System.Net.Http;
// the state change and the callback are posted to the engine loop, so they happen on its thread.
// A failed connection gives the callback a null response.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public class HTTPRequest
    {
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };

        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        private readonly OnRequestFinishedDelegate callback;

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; private set; }
        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            this.callback = callback;
            State = HTTPRequestStates.Initial;
        }

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        /// <summary>
        /// Starts the transfer once; a second Send of the same request does nothing.
        /// </summary>
        public HTTPRequest Send()
        {
            if (State != HTTPRequestStates.Initial)
                return this;

            State = HTTPRequestStates.Processing;
            Task.Run(Transfer);
            return this;
        }

        private async Task Transfer()
        {
            HTTPResponse response = null;
            try
            {
                using (HttpRequestMessage message = new HttpRequestMessage(MethodType == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, Uri))
                {
                    if (MethodType == HTTPMethods.Post)
                        message.Content = new FormUrlEncodedContent(fields);

                    using (HttpResponseMessage reply = await client.SendAsync(message))
                    {
                        response = new HTTPResponse((int)reply.StatusCode, await reply.Content.ReadAsStringAsync());
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("HTTPRequest " + Uri + " failed: " + e.Message);
            }

            EngineLoop.Post(() =>
            {
                Response = response;
                State = response != null ? HTTPRequestStates.Finished : HTTPRequestStates.Error;
                if (callback != null)
                    callback(this, response);
            });
        }
    }
}
