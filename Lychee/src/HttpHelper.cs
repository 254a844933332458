/*
 * Turns a name/value collection into a URL-encoded query string, and tests a parsed server reply
 * for success.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Net;

namespace Lychee.API
{
    public static class HttpHelper
    {
        public static string ToUrl(NameValueCollection collection)
        {
            return string.Join("&", collection.AllKeys.Select(key =>
                WebUtility.UrlEncode(key) + "=" + WebUtility.UrlEncode(collection[key])));
        }

        public static bool IsOk(WebRequest request)
        {
            // A null reply counts as failure; only code 0 means success.
            return request != null && request.code == 0;
        }
    }
}
