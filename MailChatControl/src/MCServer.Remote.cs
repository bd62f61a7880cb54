/*
 * Sends HTTP requests to the server and turns the replies into text or JSON. The shorter
 * GetRemoteJson overloads fill in a 10-second timeout and locale parameters, then all pass to the
 * five-argument version. That version copies the parameters, adds the locale values and calls
 * RequestRemoteText, which form-encodes the parameters into the URL for GET or into the body for
 * POST. PostRemoteJson maps network, timeout and JSON errors to a null result, and the multipart
 * upload streams a file while reporting progress into an HttpRequestOut. ForRunReturnCheckJson
 * runs a request through ForRunReturnCheck and wraps the reply in an MCServerResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatControl
{
    /// <summary>
    /// 服务器接口（HTTP请求）
    /// </summary>
    public partial class MCServer
    {
        /// <summary>
        /// 默认请求超时（秒）
        /// </summary>
        private const int DEFAULT_TIMEOUT = 10;

        #region HTTP请求

        /// <summary>
        /// 请求接口，返回JSON（带语言参数）
        /// </summary>
        /// <param name="blnIsGet">true：GET，参数在URL中；false：POST表单</param>
        private JObject GetRemoteJson(string strURL, bool blnIsGet, Dictionary<string, string> dicParameter)
        {
            return GetRemoteJson(strURL, DEFAULT_TIMEOUT, blnIsGet, true, dicParameter);
        }

        /// <summary>
        /// 请求接口，返回JSON（带语言参数）
        /// </summary>
        /// <param name="inTimeout">超时（秒），超时抛出TimeoutException</param>
        /// <param name="blnIsGet">true：GET，参数在URL中；false：POST表单</param>
        private JObject GetRemoteJson(string strURL, int inTimeout, bool blnIsGet, Dictionary<string, string> dicParameter)
        {
            return GetRemoteJson(strURL, inTimeout, blnIsGet, true, dicParameter);
        }

        /// <summary>
        /// 请求接口，返回JSON
        /// </summary>
        /// <param name="blnIsGet">true：GET，参数在URL中；false：POST表单</param>
        /// <param name="blnIsLocale">是否带语言参数</param>
        private JObject GetRemoteJson(string strURL, bool blnIsGet, bool blnIsLocale, Dictionary<string, string> dicParameter)
        {
            return GetRemoteJson(strURL, DEFAULT_TIMEOUT, blnIsGet, blnIsLocale, dicParameter);
        }

        /// <summary>
        /// Every other GetRemoteJson overload ends here. Network errors, TimeoutException and JSON
        /// parse errors all propagate to the caller.
        /// </summary>
        private JObject GetRemoteJson(string strURL, int inTimeout, bool blnIsGet, bool blnIsLocale, Dictionary<string, string> dicParameter)
        {
            // The copy keeps the added locale entries out of the caller's dictionary. Passing a
            // null dictionary throws ArgumentNullException here.
            var dicSend = new Dictionary<string, string>(dicParameter);
            if (blnIsLocale)
            {
                foreach (var kvLocale in GetLocaleParameter())
                {
                    // Put overwrites existing keys, so a locale value replaces a caller parameter
                    // of the same name.
                    dicSend.Put(kvLocale.Key, kvLocale.Value);
                }
            }

            // A reply that is not a JSON object throws from JObject.Parse; nothing is caught at
            // this level.
            return JObject.Parse(RequestRemoteText(strURL, inTimeout, blnIsGet, dicSend));
        }

        /// <summary>
        /// POST表单，返回JSON；请求失败时返回null
        /// </summary>
        private JObject PostRemoteJson(string strURL, Dictionary<string, string> dicParameter)
        {
            // Only the three listed exception types become null. Any other exception, such as one
            // from a null dictionary, still propagates. No locale parameters are added on this
            // path.
            try
            {
                return JObject.Parse(RequestRemoteText(strURL, DEFAULT_TIMEOUT, false, dicParameter));
            }
            catch (Exception e) when (e is WebException || e is TimeoutException || e is JsonReaderException)
            {
                return null;
            }
        }

        /// <summary>
        /// 以multipart/form-data上传文件（字段名file）及参数，返回应答文本
        /// </summary>
        private string PostRemoteURLDataByStream(string strURL, string strFilePath, bool blnIsReport, Dictionary<string, string> dicParameter)
        {
            return PostRemoteURLDataByStream(strURL, strFilePath, blnIsReport, dicParameter, null);
        }

        /// <summary>
        /// 以multipart/form-data上传文件（字段名file）及参数，返回应答文本
        /// </summary>
        /// <param name="blnIsReport">是否把上传进度写到hroOut</param>
        /// <param name="hroOut">上传进度</param>
        private string PostRemoteURLDataByStream(string strURL, string strFilePath, bool blnIsReport, Dictionary<string, string> dicParameter, HttpRequestOut hroOut)
        {
            // The boundary is built from the current tick count in hexadecimal, so it changes with
            // the clock from call to call.
            string strBoundary = "----MCBoundary" + DateTime.Now.Ticks.ToString("x");
            var sbHead = new StringBuilder();
            foreach (var kvParameter in dicParameter)
            {
                sbHead.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", strBoundary, kvParameter.Key, kvParameter.Value);
            }
            // The file part comes last. Its headers end the head block, and the raw file bytes are
            // written right after it.
            sbHead.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", strBoundary, Path.GetFileName(strFilePath));
            byte[] bytHead = Encoding.UTF8.GetBytes(sbHead.ToString());
            // The tail closes the file part and ends the multipart body.
            byte[] bytTail = Encoding.UTF8.GetBytes("\r\n--" + strBoundary + "--\r\n");

            using (var fsFile = File.OpenRead(strFilePath))
            {
                var hwrRequest = (HttpWebRequest)WebRequest.Create(strURL);
                hwrRequest.Method = "POST";
                hwrRequest.ContentType = "multipart/form-data; boundary=" + strBoundary;
                // The declared length must equal exactly the bytes written. For example, a
                // 200-byte head, a 1,000-byte file and a 40-byte tail give 1,240. Changing what is
                // written without changing this breaks the request.
                hwrRequest.ContentLength = bytHead.Length + fsFile.Length + bytTail.Length;
                // With buffering off, the body is streamed straight to the connection instead of
                // being held in memory. That is why the exact length has to be known in advance.
                hwrRequest.AllowWriteStreamBuffering = false;
                if (blnIsReport && null != hroOut)
                {
                    // The progress total includes the multipart head and tail, not only the file
                    // size.
                    hroOut.TotalBytes = hwrRequest.ContentLength;
                    hroOut.SentBytes = 0;
                }

                using (var stmRequest = hwrRequest.GetRequestStream())
                {
                    stmRequest.Write(bytHead, 0, bytHead.Length);
                    byte[] bytBuffer = new byte[64 * 1024];
                    int inRead;
                    while ((inRead = fsFile.Read(bytBuffer, 0, bytBuffer.Length)) > 0)
                    {
                        stmRequest.Write(bytBuffer, 0, inRead);
                        if (blnIsReport && null != hroOut)
                        {
                            // The progress count covers the head plus the file read so far,
                            // without the tail. With the numbers above, it reaches 1,200 of 1,240
                            // when the loop ends.
                            hroOut.SentBytes = bytHead.Length + fsFile.Position;
                        }
                    }
                    stmRequest.Write(bytTail, 0, bytTail.Length);
                }
                if (blnIsReport && null != hroOut)
                {
                    // Progress is set to the full total only after the tail has been written and
                    // the stream closed, and before the response is read.
                    hroOut.SentBytes = hroOut.TotalBytes;
                }

                // No timeouts are set on this request, so HttpWebRequest's default timeouts apply.
                return ReadResponseText(hwrRequest);
            }
        }

        /// <summary>
        /// 下载文件到strSavePath
        /// </summary>
        /// <returns>是否成功</returns>
        private bool DownloadFile(string strURL, string strSavePath)
        {
            try
            {
                using (var wcClient = new WebClient())
                {
                    wcClient.DownloadFile(strURL, strSavePath);
                }
                return true;
            }
            catch (Exception e) when (e is WebException || e is ArgumentNullException)
            {
                return false;
            }
        }

        /// <summary>
        /// 发送请求并返回应答文本
        /// </summary>
        private string RequestRemoteText(string strURL, int inTimeout, bool blnIsGet, Dictionary<string, string> dicParameter)
        {
            // Keys and values are escaped with Uri.EscapeDataString, and a null value is sent as
            // empty. For example, {a: "x y", b: null} gives "a=x%20y&b=". The same string is the
            // POST body.
            string strQuery = string.Join("&", dicParameter.Select(x => Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value ?? string.Empty)));
            if (blnIsGet && strQuery.Length > 0)
            {
                // Parameters are appended after any query already in the URL. For example,
                // "…/p?x=1" becomes "…/p?x=1&a=b".
                strURL += (strURL.Contains("?") ? "&" : "?") + strQuery;
            }

            var hwrRequest = (HttpWebRequest)WebRequest.Create(strURL);
            // Seconds are converted to milliseconds. Timeout limits getting the request stream and
            // the response, while ReadWriteTimeout limits each read and write on the streams.
            hwrRequest.Timeout = inTimeout * 1000;
            hwrRequest.ReadWriteTimeout = inTimeout * 1000;
            try
            {
                // A GET keeps HttpWebRequest's default method and sends no body.
                if (!blnIsGet)
                {
                    byte[] bytBody = Encoding.UTF8.GetBytes(strQuery);
                    hwrRequest.Method = "POST";
                    hwrRequest.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                    hwrRequest.ContentLength = bytBody.Length;
                    using (var stmRequest = hwrRequest.GetRequestStream())
                    {
                        stmRequest.Write(bytBody, 0, bytBody.Length);
                    }
                }
                return ReadResponseText(hwrRequest);
            }
            catch (WebException e) when (WebExceptionStatus.Timeout == e.Status)
            {
                // Only a timeout is converted, with the full URL (including the GET query) as its
                // message. Other WebExceptions, including those that GetResponse raises for HTTP
                // error statuses, propagate unchanged.
                throw new TimeoutException(strURL, e);
            }
        }

        private string ReadResponseText(HttpWebRequest hwrRequest)
        {
            using (var hwrResponse = hwrRequest.GetResponse())
            using (var srReader = new StreamReader(hwrResponse.GetResponseStream(), Encoding.UTF8))
            {
                // The body is always decoded as UTF-8, whatever charset the response declares.
                return srReader.ReadToEnd();
            }
        }

        #endregion HTTP请求

        /// <summary>
        /// 同ForRunReturnCheck，重试到有应答为止（funFunction返回JObject或应答文本）
        /// </summary>
        /// <returns>Message为应答的JSON文本；没有应答时为"error"，Error为失败原因</returns>
        private MCServerResult ForRunReturnCheckJson<T>(FuncDelegate<T> funFunction)
        {
            // The lambda below shares this object, so Error keeps the message of the most recent
            // failed attempt.
            var mcsrResult = new MCServerResult();
            // Exceptions become default(T), so a failed attempt looks like a missing reply to the
            // non-null check. Whether to try again is then left to ForRunReturnCheck.
            T tReply = ForRunReturnCheck(() =>
            {
                try
                {
                    return funFunction();
                }
                catch (Exception e)
                {
                    mcsrResult.Error = e.Message;
                    return default(T);
                }
            }, (x) => null != x);

            // If no reply came back, Message is "error". Error holds the last exception's message,
            // or null if the function only returned null.
            if (null == tReply)
            {
                mcsrResult.Message = "error";
                return mcsrResult;
            }

            // Error is cleared because any earlier failed attempt no longer applies once a reply
            // has arrived.
            mcsrResult.Error = null;
            // A JObject is stored as compact JSON; any other reply, such as a string, is stored
            // through its ToString.
            mcsrResult.Message = (tReply as JObject)?.ToString(Formatting.None) ?? tReply.ToString();
            // The stored text is parsed again here, outside the retry. A text reply that is not a
            // JSON object therefore throws from this line.
            mcsrResult.mcsrAsyncResult = ParseResult(JObject.Parse(mcsrResult.Message));
            return mcsrResult;
        }

        /// <summary>
        /// 本机是否为Windows服务器版（其它系统为false）
        /// </summary>
        private bool IsServer()
        {
            // Platforms other than Windows NT return false without querying WMI.
            if (PlatformID.Win32NT != Environment.OSVersion.Platform)
            {
                return false;
            }

            // Any operating-system instance whose ProductType is not 1 counts, so both 2 and 3
            // give true. An empty query result gives false.
            using (var mosSearcher = new ManagementObjectSearcher("SELECT ProductType FROM Win32_OperatingSystem"))
            {
                // ProductType：1 工作站，2 域控制器，3 服务器
                return mosSearcher.Get().Cast<ManagementObject>().Any(x => 1 != Convert.ToInt32(x["ProductType"]));
            }
        }
    }
}
