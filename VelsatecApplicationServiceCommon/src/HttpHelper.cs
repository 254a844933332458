/*
 * Fetches a URL's body as UTF-8 text with a blocking GET; network and HTTP errors throw
 * WebException.
 */
using System.Net;
using System.Text;

namespace Velsatec.Application.Service.Common
{
    public static class HttpHelper
    {
        public static string HttpGet(string url)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(url);
            }
        }
    }
}
