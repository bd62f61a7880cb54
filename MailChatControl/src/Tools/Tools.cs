/*
 * Holds shared helpers: generic delegate types, the HttpRequestOut progress holder that uploads
 * fill in, and a Logger that writes errors to Trace. MacAddrs lists the adapter hardware
 * addresses. The extension methods give add-or-replace writes and tolerant reads over string
 * dictionaries and Newtonsoft JSON objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Linq;

namespace Tools
{
    /// <summary>
    /// 无参数、返回T的方法
    /// </summary>
    public delegate T FuncDelegate<T>();

    /// <summary>
    /// 参数为T、返回TResult的方法
    /// </summary>
    public delegate TResult FuncDelegate<TResult, T>(T t);

    /// <summary>
    /// 上传进度（上传时填写）
    /// </summary>
    public class HttpRequestOut
    {
        /// <summary>
        /// 要发送的总字节数
        /// </summary>
        public long TotalBytes { get; set; }

        /// <summary>
        /// 已发送的字节数
        /// </summary>
        public long SentBytes { get; set; }
    }

    /// <summary>
    /// 日志（写到System.Diagnostics.Trace）
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// There is one shared instance; Logger keeps no state of its own.
        /// </summary>
        public static Logger Instance { get; } = new Logger();

        public void Error(Exception e)
        {
            // The full exception text, including any inner exceptions and stack trace, goes to the
            // configured trace listeners.
            Trace.TraceError(e.ToString());
        }
    }

    /// <summary>
    /// 工具方法
    /// </summary>
    public static class MCTools
    {
        /// <summary>
        /// 本机所有网卡的MAC地址（以逗号分隔）
        /// </summary>
        public static string MacAddrs()
        {
            // PhysicalAddress.ToString gives hex digits without separators, such as
            // "001122AABBCC". Adapters with no address, such as loopback, give an empty string and
            // are filtered out.
            var listMac = NetworkInterface.GetAllNetworkInterfaces()
                .Select(x => x.GetPhysicalAddress().ToString())
                .Where(x => !string.IsNullOrEmpty(x));
            // The order follows GetAllNetworkInterfaces; with no usable adapter, the result is an
            // empty string.
            return string.Join(",", listMac);
        }
    }

    /// <summary>
    /// 扩展方法
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// 添加或替换
        /// </summary>
        public static void Put(this Dictionary<string, string> dicValues, string strKey, string strValue)
        {
            // The indexer overwrites an existing key, whereas Add would throw on a duplicate.
            dicValues[strKey] = strValue;
        }

        /// <summary>
        /// 添加或替换
        /// </summary>
        public static void Put(this JObject joValues, string strKey, JToken jtValue)
        {
            // This replaces a property that already exists instead of failing.
            joValues[strKey] = jtValue;
        }

        /// <summary>
        /// 取值的文本（没有时为null）
        /// </summary>
        public static string Get(this JObject joValues, string strKey)
        {
            // A null object or a missing key gives null. A string value gives its text without
            // quotes, while an object or array gives indented JSON.
            return joValues?[strKey]?.ToString();
        }

        /// <summary>
        /// 转换为T
        /// </summary>
        public static T Get<T>(this JToken jtValue)
        {
            // There is no null check: a null token throws NullReferenceException, since ToObject
            // is an instance call.
            return jtValue.ToObject<T>();
        }
    }
}
