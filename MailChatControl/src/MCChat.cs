/*
 * Declares the enums for contact and message types and the plain data classes for a group and a
 * chat. An MCChat wraps one MCChatInfo. That info is created along with the chat, so Info is not
 * null until something sets it to null.
 */
using System.Collections.Generic;

namespace MailChatControl
{
    /// <summary>
    /// 联系人（会话）类型
    /// </summary>
    public enum MCContactType
    {
        /// <summary>
        /// The underlying values follow declaration order from 0 (个人 is 0, 系统 is 2), so inserting
        /// or reordering members changes the number of every later one.
        /// </summary>
        个人,
        群,
        系统
    }

    /// <summary>
    /// 消息类型
    /// </summary>
    public enum MCMessageType
    {
        /// <summary>
        /// The values count up from 0 in declaration order: 文本 is 0 and 邮件 is 13. A member added
        /// anywhere except the end shifts the numbers of all members after it.
        /// </summary>
        文本,
        DOC,
        PPT,
        XLS,
        PDF,
        TXT,
        图片,
        压缩包,
        音乐,
        视频,
        其它,
        链接,
        所有,
        邮件
    }

    /// <summary>
    /// 群
    /// </summary>
    public class MCGroup
    {
        public string gid { get; set; }

        public string name { get; set; }

        public string owner { get; set; }

        /// <summary>
        /// Left unset, this list is null, not empty, so readers must check before iterating.
        /// </summary>
        public List<string> members { get; set; }

        public List<string> admins { get; set; }

        public string notice { get; set; }
    }

    /// <summary>
    /// 会话
    /// </summary>
    public class MCChat
    {
        /// <summary>
        /// It is created eagerly, so Info.id and similar members can be set on a fresh chat without
        /// a null check.
        /// </summary>
        public MCChatInfo Info { get; set; } = new MCChatInfo();
    }

    /// <summary>
    /// 会话信息
    /// </summary>
    public class MCChatInfo
    {
        public MCContactType mccType { get; set; }

        /// <summary>
        /// 会话ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 单聊对方的邮箱
        /// </summary>
        public string peer { get; set; }
    }
}
