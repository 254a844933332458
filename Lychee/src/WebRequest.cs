/*
 * Server reply with a code and message; IsOk treats code 0 as success.
 */
namespace Lychee.API
{
    /// <summary>
    /// 服务器的回复
    /// </summary>
    public class WebRequest
    {
        public int code { get; set; }

        public string msg { get; set; }
    }
}
