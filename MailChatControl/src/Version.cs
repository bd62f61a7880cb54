namespace MailChatControl
{
    /// <summary>
    /// 客户端版本
    /// </summary>
    public static class Version
    {
        /// <summary>
        /// 版本号（程序集版本）
        /// </summary>
        public static readonly string VERSION = typeof(Version).Assembly.GetName().Version.ToString();

        /// <summary>
        /// 客户端类型
        /// </summary>
        public const string AGENT = "pc";
    }
}
