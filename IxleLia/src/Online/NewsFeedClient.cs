/*
 * Wraps the news server's HTTP endpoints: it builds the browsable feed address for a theme and a
 * set of channels, fetches the unread count, and looks up a private channel by VIP code. Each
 * request gets a fresh HttpClient rooted at ServerUrl and throws on a non-success status before
 * the body is read.
 */
using IxleLia.Framework.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace IxleLia.Online
{
    public class NewsfeedClient
    {
        public string ServerUrl { get; }

        public NewsfeedClient(string serverUrl)
        {
            ServerUrl = serverUrl;
        }

        public string GetNewsFeedUrl(IReadOnlyList<string> channels, string theme)
        {
            // Channels are joined with commas and inserted as given, so channels ["a","b"] with
            // theme "dark" give ServerUrl + "/news?theme=dark&channels=a,b".
            return ServerUrl.TrimEnd('/') + "/news?theme=" + theme + "&channels=" + String.Join(",", channels);
        }

        public async Task<int> GetUnreadCount(IReadOnlyList<string> channels)
        {
            HttpClient client = GetClient();
            HttpResponseMessage result = await client.GetAsync("api/news/unreadcount?channels=" + String.Join(",", channels));
            result.EnsureSuccessStatusCode();


            // The anonymous instance supplies only the shape to read into; its UnreadCount of 0 is
            // a template.
            var response = await result.Content.ReadAsAnonymousAsync(new { UnreadCount = 0 });

            return response.UnreadCount;
        }

        public async Task<string> GetPrivateChannelByVip(string vipCode)
        {
            HttpClient client = GetClient();
            HttpResponseMessage result = await client.GetAsync("api/news/channels/searchbyvipcode?vipCode=" + vipCode);
            result.EnsureSuccessStatusCode();

            var response = await result.Content.ReadAsAnonymousAsync(new { channelName = default(string) });
            return response.channelName;
        }

        private HttpClient GetClient()
        {
            // Relative request paths such as "api/news/unreadcount" resolve against this base, so
            // it ends in a slash: otherwise the last segment of the ServerUrl's path would be lost.
            return new HttpClient
            {
                BaseAddress = new Uri(ServerUrl.TrimEnd('/') + "/"),
            };
        }
    }
}
