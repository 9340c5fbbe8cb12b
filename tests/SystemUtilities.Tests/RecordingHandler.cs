using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SystemUtilities.Tests
{
    /// <summary>
    /// Takes the place of the network for the event managers: it keeps every post and answers
    /// with "reply to " and the path, or throws when there is no server.
    /// </summary>
    internal class RecordingHandler : HttpMessageHandler
    {
        private readonly bool serverUp;

        public RecordingHandler(bool serverUp = true)
        {
            this.serverUp = serverUp;
        }

        public List<KeyValuePair<Uri, string>> Posts { get; } = new List<KeyValuePair<Uri, string>>();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!serverUp)
            {
                throw new HttpRequestException("no server");
            }

            Posts.Add(new KeyValuePair<Uri, string>(request.RequestUri, await request.Content.ReadAsStringAsync()));
            return new HttpResponseMessage { Content = new StringContent("reply to " + request.RequestUri.AbsolutePath) };
        }
    }
}
