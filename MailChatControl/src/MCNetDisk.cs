/*
 * Builds a typed result from a net-disk server reply and defines the shapes of a net-disk entry
 * and of upload information. The constructor reads code, error, message and result straight from
 * the reply's JSON. It uses the Get extensions in Tools, so a missing error or message becomes
 * null and a missing result becomes an empty list.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatControl
{
    /// <summary>
    /// 网盘目录结果
    /// </summary>
    public class MCNetDiskResult : MCServerResult<List<MCNetDiskFile>>
    {
        /// <summary>
        /// 由服务器应答生成
        /// </summary>
        public MCNetDiskResult(JObject joResult)
        {
            // The reply must contain code: Get<int> calls ToObject on the token, so a missing code
            // throws NullReferenceException.
            Code = joResult["code"].Get<int>();
            Error = joResult.Get("error");
            Message = joResult.Get("message");
            // A reply without a result key gives an empty list, not null, so callers can iterate
            // straight away.
            Result = (null == joResult["result"]) ? new List<MCNetDiskFile>() : joResult["result"].Get<List<MCNetDiskFile>>();
        }
    }

    /// <summary>
    /// 网盘文件（或目录）
    /// </summary>
    public class MCNetDiskFile
    {
        public string name { get; set; }

        /// <summary>
        /// 路径，例如：a/b/c.txt
        /// </summary>
        public string path { get; set; }

        public bool is_dir { get; set; }

        public long size { get; set; }

        public string md5num { get; set; }
    }

    /// <summary>
    /// 网盘文件上传信息
    /// </summary>
    public class MCNetDiskUploadResult
    {
        public string path { get; set; }

        public string md5num { get; set; }

        /// <summary>
        /// 网盘中是否已有相同MD5的文件
        /// </summary>
        public bool exist { get; set; }
    }
}
