/*
 * Holds a mail account's settings and its server login token, plus the static Mail holder for the
 * account now signed in. Mail.Info starts as an empty MCMail whose token is an empty string.
 * UpdateData replaces the whole account with the one it is given, and a null argument leaves the
 * previous account in place.
 */
namespace MailChatControl
{
    /// <summary>
    /// 邮箱帐号
    /// </summary>
    public class MCMail
    {
        public string mail { get; set; }

        public string pwd { get; set; }

        public bool isautocheckmail { get; set; }

        public string smtpServer { get; set; }

        public int smtpPort { get; set; }

        public string smtpUID { get; set; }

        /// <summary>
        /// Created eagerly, so Mail.Info.user_info.token can be read before sign-in and gives an
        /// empty string.
        /// </summary>
        public MCUserInfo user_info { get; set; } = new MCUserInfo();
    }

    /// <summary>
    /// 帐号的登录信息
    /// </summary>
    public class MCUserInfo
    {
        /// <summary>
        /// 服务器接口的登录凭证
        /// </summary>
        public string token { get; set; } = string.Empty;
    }

    /// <summary>
    /// 当前登录的邮箱
    /// </summary>
    public static class Mail
    {
        /// <summary>
        /// 当前登录的帐号（登录前为空帐号）
        /// </summary>
        public static MCMail Info { get; private set; } = new MCMail();

        /// <summary>
        /// 保存从服务器取到的帐号（含登录凭证）
        /// </summary>
        public static void UpdateData(MCMail mcmMail)
        {
            // Null is ignored, so Info never becomes null once it has been initialised.
            if (null != mcmMail)
            {
                Info = mcmMail;
            }
        }
    }
}
