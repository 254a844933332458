/*
 * Plain data classes with no behaviour that describe an upload task: a list of files, the user
 * with id, key and document id, and content with page names, a token and an app id.
 */
using System.Collections.Generic;

namespace Lychee.API
{
    /// <summary>
    /// 上传任务：文件与其页面、用户和文档
    /// </summary>
    public class UploadParam
    {
        public List<string> Files { get; set; }

        public UploadUser User { get; set; }

        public UploadContent Content { get; set; }
    }

    public class UploadUser
    {
        public string Id { get; set; }

        public string Key { get; set; }

        public string DocID { get; set; }
    }

    public class UploadContent
    {
        public List<UploadPage> Pages { get; set; }

        public string Token { get; set; }

        public string AppID { get; set; }
    }

    public class UploadPage
    {
        public string Name { get; set; }
    }
}
