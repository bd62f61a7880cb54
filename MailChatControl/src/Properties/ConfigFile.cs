/*
 * Keeps client settings in memory. One static Setting instance holds a Request group and an Option
 * group. Each group is a set of boolean switches keyed by its own nested enum, and the request
 * group also carries the mail locale. Switches that were never set read as false, so no
 * initialisation is needed.
 */
using System.Collections.Generic;
using System.Globalization;

namespace MailChatControl.Properties
{
    /// <summary>
    /// 客户端设置（保存在内存中）
    /// </summary>
    public class ConfigFile
    {
        /// <summary>
        /// 当前设置
        /// </summary>
        public static ConfigFile Setting { get; } = new ConfigFile();

        /// <summary>
        /// 请求相关设置
        /// </summary>
        public SettingRequest Request { get; } = new SettingRequest();

        /// <summary>
        /// 选项设置
        /// </summary>
        public SettingOption Option { get; } = new SettingOption();
    }

    /// <summary>
    /// 开关设置（未设置的项为false）
    /// </summary>
    public class SettingSwitches<TOpt>
    {
        /// <summary>
        /// Only switches that were explicitly assigned have an entry; every other key reads as
        /// false.
        /// </summary>
        private readonly Dictionary<TOpt, bool> dicSwitches = new Dictionary<TOpt, bool>();

        public bool this[TOpt opt]
        {
            get
            {
                bool blnValue;
                // A missing key and a stored false both give false. For example, reading
                // Option[Opt.mac_addr] before anything is assigned gives false.
                return dicSwitches.TryGetValue(opt, out blnValue) && blnValue;
            }
            set
            {
                // The setter adds or overwrites an entry. Assigning false keeps an entry that
                // reads the same as an unset one.
                dicSwitches[opt] = value;
            }
        }
    }

    /// <summary>
    /// 请求相关设置
    /// </summary>
    public class SettingRequest : SettingSwitches<SettingRequest.Opt>
    {
        /// <summary>
        /// Nesting the enum gives each settings class its own key type, so a request switch cannot
        /// be used to index the option settings.
        /// </summary>
        public enum Opt
        {
            /// <summary>
            /// 使用OA授权
            /// </summary>
            oa_access
        }

        /// <summary>
        /// 邮件语言（默认为系统界面语言）
        /// </summary>
        public string MailLocale { get; set; } = CultureInfo.CurrentUICulture.Name;
    }

    /// <summary>
    /// 选项设置
    /// </summary>
    public class SettingOption : SettingSwitches<SettingOption.Opt>
    {
        /// <summary>
        /// These keys belong only to SettingOption and are kept apart from the request switches.
        /// </summary>
        public enum Opt
        {
            /// <summary>
            /// 设备标识只用MAC地址
            /// </summary>
            mac_addr
        }
    }
}
