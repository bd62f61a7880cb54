/*
 * Maps each server operation to one HTTP request and turns the JSON reply into a result object.
 * Each public method follows the same path: it builds a string dictionary of parameters, usually
 * starting from GetUserInfoParameter, which reads the logged-in token from Mail.Info. It then
 * sends the request through GetRemoteJson, PostRemoteJson or PostRemoteURLDataByStream inside
 * ForRunReturnCheck, and finally passes the reply to a ParseResult overload. The endpoint strings
 * are static fields, each built once from API_SERVER when the type is first used. Some chat calls
 * use ForRunReturnCheckJson instead and handle a Message of "error" before parsing any JSON.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Management;
using System.Windows;
using MailChatControl.Properties;
using MailKit;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatControl
{
    /// <summary>
    /// 服务器接口
    /// </summary>
    public partial class MCServer
    {
        /// <summary>
        /// 福建测试服务器
        /// </summary>
        private static string TEST_API_SERVER = "http://test.wx.api.edm.zenratra.net";

        /// <summary>
        /// 当前服务器
        /// </summary>
        private static string CURRENT_SERVER
        {
            // Each read returns API_SERVER, but the endpoint fields below read this only once,
            // while the type initializes. Static initializers in one file run in textual order.
            // API_SERVER is declared above the endpoint fields, so it already holds the host when
            // they concatenate. If it were moved below them, it would still be null at that moment
            // and the paths would lose their host. Assigning API_SERVER later at run time leaves
            // every endpoint string as it was.
            get
            {
                return API_SERVER;
            }
        }

        /// <summary>
        /// 正式服务器
        /// </summary>
        public static string API_SERVER = "https://wx.api.edm.zenratra.net";

        #region API列表

        /// <summary>
        /// 验证域用户
        /// </summary>
        private static string USER_VERIFY_EIS = CURRENT_SERVER + "/edm2/user_verify_eis";

        /// <summary>
        /// 延时验证域用户
        /// </summary>
        private static string ASYNC_USER_VERIFY_EIS = CURRENT_SERVER + "/edm2/async_user_verify_eis";

        /// <summary>
        /// 检查延时域用户验证结果
        /// </summary>
        private static string ASYNC_RESULT = CURRENT_SERVER + "/edm2/async_result";

        /// <summary>
        /// 检测域名是否备案
        /// </summary>
        private static string USER_OFFICE_BEIAN = CURRENT_SERVER + "/edm2/user_office_beian";

        /// <summary>
        /// 用户登录
        /// </summary>
        private static string USER_AUTH = CURRENT_SERVER + "/edm2/user_auth";

        /// <summary>
        /// 用户获取所有邮件
        /// </summary>
        private static string USER_EMAILS = CURRENT_SERVER + "/edm2/user_emails";

        /// <summary>
        /// 用户获取快速消息频道
        /// </summary>
        private static string USER_TOPICS = CURRENT_SERVER + "/edm2/user_topics";

        /// <summary>
        /// 用户退出登录
        /// </summary>
        private static string USER_LOGOUT = CURRENT_SERVER + "/edm2/user_logout";

        /// <summary>
        /// 用户注册
        /// </summary>
        private static string USER_REGISTER = CURRENT_SERVER + "/edm2/user_register";

        /// <summary>
        /// 用户验证用户名
        /// </summary>
        private static string USER_VALID_USERNAME = CURRENT_SERVER + "/edm2/user_valid_username";

        /// <summary>
        /// 用户验证新设备
        /// </summary>
        private static string USER_NEW_DEVICE = CURRENT_SERVER + "/edm2/user_new_device";

        /// <summary>
        /// 用户添加邮箱账户
        /// </summary>
        private static string USER_ADD_MAIL = CURRENT_SERVER + "/edm2/user_add_email";

        /// <summary>
        /// 获取用户邮箱状态
        /// </summary>
        private static string USER_GET_MAIL_STATUS = CURRENT_SERVER + "/edm2/user_get_mail_status";

        /// <summary>
        /// 用户删除邮箱帐号
        /// </summary>
        private static string USER_DEL_MAIL = CURRENT_SERVER + "/edm2/user_del_email";

        /// <summary>
        /// 通讯录信息
        /// </summary>
        private static string USER_EIS = CURRENT_SERVER + "/edm2/user_eis";

        /// <summary>
        /// 通讯录信息（异步获取）
        /// </summary>
        private static string USER_ASYNC_EIS = CURRENT_SERVER + "/edm2/user_async_eis";

        /// <summary>
        /// 通讯录信息（异步获取个人通讯录组织架构）
        /// </summary>
        private static string USER_ASYNC_PERSONAL_CONTACT = CURRENT_SERVER + "/edm2/user_async_personal_contact";

        /// <summary>
        /// 重发登录认证
        /// </summary>
        private static string USER_RESEND_AUTH = CURRENT_SERVER + "/edm2/user_resend_auth";

        /// <summary>
        /// 检查用户是否已添加的邮箱
        /// </summary>
        private static string USER_MAIL_STATUS = CURRENT_SERVER + "/edm2/user_mail_status";

        /// <summary>
        /// 用户设置头像
        /// </summary>
        private static string USER_SET_AVATAR = CURRENT_SERVER + "/edm2/user_set_avatar";

        /// <summary>
        /// 获取用户在域服务器的信息
        /// </summary>
        private static string USER_GET_USER = CURRENT_SERVER + "/edm2/user_get_user";

        private static string USER_SET_USER = CURRENT_SERVER + "";

        /// <summary>
        /// 邮件-验证会话邮箱帐号是否存在
        /// </summary>
        private static string MAIL_AUTHENTICATION = CURRENT_SERVER + "/edm2/mail_authentication";

        /// <summary>
        /// 邮件-验证会话邮箱帐号是否存在
        /// </summary>
        private static string MAIL_AUTHENTICATION_JSON = CURRENT_SERVER + "/edm2/mail_authentication";

        /// <summary>
        /// 新建会话前验证邮箱是否可以发送邮件
        /// </summary>
        private static string MAIL_CHECK = CURRENT_SERVER + "/edm2/mail_check";

        /// <summary>
        /// 新建会话前验证邮箱是否可以发送邮件
        /// </summary>
        private static string MAIL_CHECK35 = CURRENT_SERVER + "/edm2/mail_check_v35";

        /// <summary>
        /// 修改邮箱帐号信息前的检测
        /// </summary>
        private static string MAIL_VALIDATE = CURRENT_SERVER + "/edm2/mail_validate";

        /// <summary>
        /// 邮箱设置
        /// </summary>
        private static string MAIL_SETTING = CURRENT_SERVER + "/edm2/mail_setting";

        /// <summary>
        /// 聊天-上传文件
        /// </summary>
        private static string CHAT_UPLOAD = CURRENT_SERVER + "/edm2/chat_upload";

        /// <summary>
        /// 聊天-上传图片
        /// </summary>
        private static string CHAT_UPLOAD_IMAGE = CURRENT_SERVER + "/edm2/chat_upload_image";

        /// <summary>
        /// 聊天-上传头像
        /// </summary>
        private static string CHAT_UPLOAD_AVATAR = CURRENT_SERVER + "/edm2/chat_upload_avatar";

        /// <summary>
        /// 聊天-获取文件下载链接
        /// </summary>
        private static string CHAT_FILE_DOWNLOAD_URL = CURRENT_SERVER + "/edm2/chat_file_download_url";

        /// <summary>
        /// 聊天-新建群
        /// </summary>
        private static string CHAT_CREATE_GROUP = CURRENT_SERVER + "/edm2/chat_create_group";

        /// <summary>
        /// 聊天-群增减人
        /// </summary>
        private static string CHAT_ADD_MEMBER = CURRENT_SERVER + "/edm2/chat_add_member";

        /// <summary>
        /// 聊天-群删减人
        /// </summary>
        private static string CHAT_REMOVE_MEMBER = CURRENT_SERVER + "/edm2/chat_remove_member";

        /// <summary>
        /// 聊天-群改名
        /// </summary>
        private static string CHAT_RENAME_GROUP = CURRENT_SERVER + "/edm2/chat_rename_group";

        /// <summary>
        /// 聊天-群公告
        /// </summary>
        private static string CHAT_NOTICE_GROUP = CURRENT_SERVER + "/edm2/chat_notice_group";

        /// <summary>
        /// 聊天-自行加群
        /// </summary>
        private static string CHAT_JOIN_GROUP = CURRENT_SERVER + "/edm2/chat_join_group";

        /// <summary>
        /// 聊天-自行退群
        /// </summary>
        private static string CHAT_LEAVE_GROUPS = CURRENT_SERVER + "/edm2/chat_leave_group";

        /// <summary>
        /// 聊天-删除群
        /// </summary>
        private static string CHAT_DELETE_GROUPS = CURRENT_SERVER + "/edm2/chat_delete_group";

        /// <summary>
        /// 聊天-读取群列表
        /// </summary>
        private static string CHAT_GROUPS = CURRENT_SERVER + "/edm2/chat_groups";

        /// <summary>
        /// 聊天-加群邀请
        /// </summary>
        private static string CHAT_INVITATIONS = CURRENT_SERVER + "/edm2/chat_invitations";

        /// <summary>
        /// 聊天-读取群信息
        /// </summary>
        private static string CHAT_GROUP = CURRENT_SERVER + "/edm2/chat_group";

        /// <summary>
        /// 聊天-跟用户聊天
        /// </summary>
        private static string CHAT_USER_IM = CURRENT_SERVER + "/edm2/user_im";

        /// <summary>
        /// 聊天-检查异步聊天结果
        /// </summary>
        private static string CHAT_CHECK_ASYNC = CURRENT_SERVER + "/edm2/chat_check_async";

        /// <summary>
        /// 聊天-转让群归属
        /// </summary>
        private static string CHAT_TRANSFER_GROUP = CURRENT_SERVER + "/edm2/chat_transfer_group";

        /// <summary>
        /// 聊天-设置群禁言状态
        /// </summary>
        private static string CHAT_BANNED_GROUP = CURRENT_SERVER + "/edm2/chat_banned_group";

        /// <summary>
        /// 聊天-读取禁言成员信息
        /// </summary>
        private static string CHAT_BANNED_INFO = CURRENT_SERVER + "/edm2/chat_banned_info";

        /// <summary>
        /// 聊天-群设置
        /// </summary>
        private static string CHAT_GROUP_SETTING = CURRENT_SERVER + "/edm2/chat_group_setting";

        /// <summary>
        /// 聊天-群管理员
        /// </summary>
        private static string CHAT_GROUP_ADMIN = CURRENT_SERVER + "/edm2/chat_group_admin";

        /// <summary>
        /// 聊天-更新群管理员
        /// </summary>
        private static string CHAT_GROUP_UPDATE_ADMIN = CURRENT_SERVER + "/edm2/chat_group_update_admin";

        /// <summary>
        /// 企信消息-发送系统消息
        /// </summary>
        private static string CHAT_SEND_NOTICE = CURRENT_SERVER + "/edm2/chat_send_notice";

        /// <summary>
        /// 企信消息-获取系统消息列表
        /// </summary>
        private static string CHAT_GET_NOTICES = CURRENT_SERVER + "/edm2/chat_get_notices";

        /// <summary>
        /// 企信消息-获取未读消息数量
        /// </summary>
        private static string CHAT_GET_UNREAD_NOTICES_COUNT = CURRENT_SERVER + "/edm2/chat_get_unread_notices_count";

        /// <summary>
        /// 企信消息-已读单个消息状态
        /// </summary>
        private static string CHAT_READ_NOTICE = CURRENT_SERVER + "/edm2/chat_read_notice";

        /// <summary>
        /// 获取网盘目录
        /// </summary>
        private static string NETDISK_GET_ALL = CURRENT_SERVER + "/edm2/chat_netdisk_all";

        /// <summary>
        /// 获取网盘文件信息
        /// </summary>
        private static string NETDISK_GET_FILE_INFO = CURRENT_SERVER + "/edm2/chat_netdisk_file_info";

        /// <summary>
        /// 获取网盘文件上传信息
        /// </summary>
        private static string NETDISK_GET_UPLOAD_INFO = CURRENT_SERVER + "/edm2/chat_netdisk_upload_info";

        /// <summary>
        /// 网盘新建文件夹
        /// </summary>
        private static string NETDISK_CREATE_PATH = CURRENT_SERVER + "/edm2/chat_netdisk_create_path";

        /// <summary>
        /// 网盘重命名
        /// </summary>
        private static string NETDISK_RENAME = CURRENT_SERVER + "/edm2/chat_netdisk_rename";

        /// <summary>
        /// 网盘删除文件
        /// </summary>
        private static string NETDISK_DELETE = CURRENT_SERVER + "/edm2/chat_netdisk_delete";

        /// <summary>
        /// 自动登录网盘
        /// </summary>
        private static string NETDISK_AUTO_LOGIN = CURRENT_SERVER + "/edm2/chat_netdisk_auto_login";

        /// <summary>
        /// 检查是否是网盘用户
        /// </summary>
        private static string NETDISK_IS_USER = CURRENT_SERVER + "/edm2/chat_netdisk_is_user";

        /// <summary>
        /// 获取大文件上传分片
        /// </summary>
        private static string NETDISK_GET_UPLOAD_CHUNKS = CURRENT_SERVER + "/edm2/chat_netdisk_get_upload_chunks";

        /// <summary>
        /// 聊天-删除聊天
        /// </summary>
        private static string CHAT_DELETE = CURRENT_SERVER + "/edm2/chat_delete";

        /// <summary>
        /// 聊天-聊天记录
        /// </summary>
        private static string CHAT_LOG = CURRENT_SERVER + "/edm2/chat_log";

        /// <summary>
        /// 聊天-聊天记录统计
        /// </summary>
        private static string CHAT_LOG_STATS = CURRENT_SERVER + "/edm2/chat_log_stats";

        /// <summary>
        /// 聊天-全部聊天
        /// </summary>
        private static string CHAT_CHATS = CURRENT_SERVER + "/edm2/chat_chats";

        /// <summary>
        /// 聊天-（取消）置顶会话
        /// </summary>
        private static string CHAT_SET_TOP = CURRENT_SERVER + "/edm2/chat_set_top";

        /// <summary>
        /// 聊天-（清空）快速消息内容
        /// </summary>
        private static string CHAT_RESET = CURRENT_SERVER + "/edm2/chat_reset";

        /// <summary>
        /// 聊天-撤销消息
        /// </summary>
        private static string CHAT_RECALL = CURRENT_SERVER + "/edm2/chat_recall";

        /// <summary>
        /// 聊天-群管理员删除消息
        /// </summary>
        private static string CHAT_DELETE_MESSAGE = CURRENT_SERVER + "/edm2/chat_delete_message";

        /// <summary>
        /// 聊天-创建聊天记录
        /// </summary>
        private static string CHAT_CREATE_CHAT_HISTORY = CURRENT_SERVER + "/edm2/chat_create_history";

        /// <summary>
        /// 聊天-获取聊天记录
        /// </summary>
        private static string CHAT_GET_CHAT_HISTORY = CURRENT_SERVER + "/edm2/chat_get_history";

        /// <summary>
        /// 聊天-获取单条消息
        /// </summary>
        private static string CHAT_GET_SINGLE_MESSAGE = CURRENT_SERVER + "/edm2/chat_get_single_message";

        /// <summary>
        /// 应用-检查更新
        /// </summary>
        private static string APP_UPDATE = CURRENT_SERVER + "/edm2/app_update";

        /// <summary>
        /// 应用-登录报告
        /// </summary>
        private static string APP_REPORT = CURRENT_SERVER + "/edm2/app_report";

        /// <summary>
        /// 应用-取ACP服务器时间
        /// </summary>
        private static string APP_SYSTEM_TIME = CURRENT_SERVER + "/edm2/app_system_time";

        /// <summary>
        /// 应用-获取服务器配置
        /// </summary>
        private static string APP_CONFIG = CURRENT_SERVER + "/edm2/app_config";

        /// <summary>
        /// 应用-上传日志
        /// </summary>
        private static string APP_LOG = CURRENT_SERVER + "/edm2/app_log";

        /// <summary>
        /// 其它-检测是否是企业邮箱
        /// </summary>
        private static string MAIL_HAS = CURRENT_SERVER + "/edm2/mail_has";

        /// <summary>
        /// OA-检查是否存在OA关联
        /// </summary>
        private static string OA_USER_CHECK = CURRENT_SERVER + "/edm2/oa_user_check";

        /// <summary>
        /// OA-获取OA连接参数
        /// </summary>
        private static string OA_HAS_BINDING = CURRENT_SERVER + "/edm2/oa_has_binding";

        /// <summary>
        /// OA-检查使用OA关联登录的参数
        /// </summary>
        private static string OA_CHECK_PARAMETER = CURRENT_SERVER + "/edm2/oa_check_parameter";

        /// <summary>
        /// 管理中心-获取用户信息
        /// </summary>
        private static string USER_OKR_LOGIN = CURRENT_SERVER + "/edm2/user_okr_login";

        /// <summary>
        /// 管理中心-获取用户个人电脑使用信息
        /// </summary>
        private static string USER_PC_LOGIN = CURRENT_SERVER + "/edm2/user_pc_login";

        /// <summary>
        /// 管理中心-获取用户在线状态
        /// </summary>
        private static string GET_USERS_STATE = CURRENT_SERVER + "/edm2/chat_users_status";

        /// <summary>
        /// 管理中心-获取邮件权限
        /// </summary>
        private static string GET_EMAIL_PERMISSIONS = CURRENT_SERVER + "/edm2/user_email_permissions";

        #endregion

        /// <summary>
        /// 单实例
        /// </summary>
        private static MCServer mInstance = null;
        /// <summary>
        /// Guards only the first creation of mInstance; after that, Instance returns without taking
        /// the lock.
        /// </summary>
        private static object mInstanceLockObject = new object();
        /// <summary>
        /// Lazy singleton: every caller shares one MCServer. The request methods below keep no
        /// per-call state on the instance, because each builds its own parameter dictionary.
        /// </summary>
        public static MCServer Instance
        {
            get
            {
                // This first check, outside the lock, lets calls after the first creation skip
                // locking altogether.
                if (null == mInstance)
                {
                    lock (mInstanceLockObject)
                    {
                        // Checked again under the lock, because two threads can both pass the
                        // outer check. Only the first to get the lock creates the instance, and
                        // the second finds it already set.
                        if (null == mInstance)
                        {
                            mInstance = new MCServer();
                        }
                    }
                }
                // The same object is returned for the rest of the process.
                return mInstance;
            }
        }

        #region 网盘

        /// <summary>
        /// 获取网盘目录
        /// </summary>
        /// <returns></returns>
        public MCNetDiskResult GetNetDiskDirs(string strMail)
        {
            // Sends the same parameters as GetNetDiskFiles(strMail, true) with no path, so the
            // reply lists directories only.
            string strURL = NETDISK_GET_ALL;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);
            dicParameter.Add("dirs_only", "1");

            // The check accepts the first reply, so exactly one request is made. Any exception
            // from GetRemoteJson propagates straight to the caller.
            var msdResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            // The raw JObject goes directly into MCNetDiskResult instead of through ParseResult,
            // so that type decides which fields of the reply it reads.
            return new MCNetDiskResult(msdResult);
        }
        /// <summary>
        /// 获取网盘所有
        /// </summary>
        /// <returns></returns>
        public MCNetDiskResult GetNetDiskFiles(string strMail, bool bitDirOnly)
        {
            // Without a path the request carries no location, so the listing covers whatever the
            // server returns for a missing path.
            string strURL = NETDISK_GET_ALL;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);
            // The flag becomes "1" for directories only and "0" for files and directories, the
            // same encoding as GetNetDiskDirs.
            dicParameter.Add("dirs_only", (bitDirOnly ? "1" : "0"));

            var msdResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            return new MCNetDiskResult(msdResult);
        }

        /// <summary>
        /// 获取网盘所有（根据Path获取对应的目录）
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public MCNetDiskResult GetNetDiskFiles(string strMail, bool bitDirOnly, string strPath)
        {
            string strURL = NETDISK_GET_ALL;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);
            dicParameter.Add("dirs_only", (bitDirOnly ? "1" : "0"));
            // The path uses the slash-separated form documented on RenameNetDisk, for example a/b
            // to list the contents of b inside a.
            dicParameter.Add("path", strPath);

            var msdResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            return new MCNetDiskResult(msdResult);
        }

        /// <summary>
        /// （网盘）重命名名
        /// </summary>
        /// <param name="strFilePath">文件的路径。例如：a/b/c.txt，表示c.txt这个文件在b目录下，b目录在a目录下</param>
        public MCServerResult RenameNetDisk(string strMail, string strFilePath, string strNewName, bool isDir)
        {
            string strURL = NETDISK_RENAME;

            // Only the user parameters are added here. The netdisk fields are added inside the
            // lambda below, which runs once per attempt.
            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            // Keep the check accepting the first reply. Dictionary.Add throws ArgumentException on
            // a duplicate key, so a second pass through this lambda would fail on "mail" before
            // any request was sent.
            var joResult = ForRunReturnCheck(() =>
            {
                dicParameter.Add("mail", strMail);
                dicParameter.Add("new_name", strNewName);
                dicParameter.Add("path", strFilePath);
                // is_dir tells the server whether the path names a folder ("1") or a file ("0").
                // The same encoding is used by DeleteNetDisk.
                dicParameter.Add("is_dir", (isDir ? "1" : "0"));

                JObject joReturn = GetRemoteJson(strURL, true, dicParameter);
                return joReturn;
            }, (x) =>
            {
                return true;
            });

            // The untyped ParseResult copies only code, error, message and synctoken, so callers
            // learn the outcome from those fields alone.
            return ParseResult(joResult);
        }

        /// <summary>
        /// （网盘）删除
        /// </summary>
        /// <param name="strFilePath">文件的路径。例如：a/b/c.txt，表示c.txt这个文件在b目录下，b目录在a目录下</param>
        public MCServerResult DeleteNetDisk(string strMail, string strFilePath, bool isDir)
        {
            // Same request shape as RenameNetDisk without new_name: mail, path and is_dir on top
            // of the user parameters.
            string strURL = NETDISK_DELETE;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            // As in RenameNetDisk, the keys are added inside the lambda. That is safe only while
            // the check stops the loop after one attempt.
            var joResult = ForRunReturnCheck(() =>
            {
                dicParameter.Add("mail", strMail);
                dicParameter.Add("path", strFilePath);
                dicParameter.Add("is_dir", (isDir ? "1" : "0"));

                JObject joReturn = GetRemoteJson(strURL, true, dicParameter);
                return joReturn;
            }, (x) =>
            {
                return true;
            });

            return ParseResult(joResult);
        }

        /// <summary>
        /// 获取文件信息
        /// </summary>
        public MCServerResult<MCNetDiskFile> GetNetDiskFileInfo(string strMail, string strFilePath)
        {
            // Returns the reply's "result" node converted to MCNetDiskFile. If the reply has no
            // result node, Result stays at its default.
            string strURL = NETDISK_GET_FILE_INFO;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            var joResult = ForRunReturnCheck(() =>
            {
                dicParameter.Add("mail", strMail);
                dicParameter.Add("path", strFilePath);

                JObject joReturn = GetRemoteJson(strURL, true, dicParameter);
                return joReturn;
            }, (x) =>
            {
                return true;
            });

            // ParseResult<T> fills code, error, message and synctoken first, then converts
            // "result" with Get<T> only when that key is present.
            var mcsrResult = ParseResult<MCNetDiskFile>(joResult);
            return mcsrResult;
        }

        /// <summary>
        /// 获取文件上传分片地址
        /// </summary>
        /// <returns></returns>
        public MCServerResult GetNetDiskUploadChunks(string strMail, string strFilePath, string strFileMd5, long fileSize, int chunks)
        {
            // Requests the chunk layout for a large upload. The caller supplies the file's MD5,
            // its byte size and how many chunks it split the file into.
            string strURL = NETDISK_GET_UPLOAD_CHUNKS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            var joResult = ForRunReturnCheck(() =>
            {
                dicParameter.Add("mail", strMail);
                dicParameter.Add("path", strFilePath);
                dicParameter.Add("md5num", strFileMd5);
                // Concatenating with an empty string turns the numbers into decimal text, so a
                // fileSize of 1048576 is sent as "1048576" and chunks 4 as "4".
                dicParameter.Add("filesize", fileSize + "");
                dicParameter.Add("chunks", chunks + "");

                JObject joReturn = GetRemoteJson(strURL, true, dicParameter);
                return joReturn;
            }, (x) =>
            {
                return true;
            });

            // The untyped result keeps only the status fields, so any chunk data in "result" is
            // not copied into it.
            var mcsrResult = ParseResult(joResult);
            return mcsrResult;
        }

        /// <summary>
        /// 获取文件上传地址
        /// </summary>
        /// <returns></returns>
        public MCServerResult<MCNetDiskUploadResult> GetNetDiskUploadInfo(string strMail, string strPath, string strFileMd5)
        {
            // Asks where a single file should be uploaded. It is keyed by target path and MD5,
            // like GetNetDiskUploadChunks but without size or chunk count.
            string strURL = NETDISK_GET_UPLOAD_INFO;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            var joResult = ForRunReturnCheck(() =>
            {
                dicParameter.Add("mail", strMail);
                dicParameter.Add("path", strPath);
                dicParameter.Add("md5num", strFileMd5);

                JObject joReturn = GetRemoteJson(strURL, true, dicParameter);
                return joReturn;
            }, (x) =>
            {
                return true;
            });

            var mcsrResult = ParseResult<MCNetDiskUploadResult>(joResult);
            if (null == mcsrResult)
            {
                mcsrResult = new MCServerResult<MCNetDiskUploadResult>();
                mcsrResult.Error = "upload_path_error";
            }

            return mcsrResult;
        }

        /// <summary>
        /// 网盘创建文件夹
        /// </summary>
        /// <param name="strPath">文件的路径。例如：a/b/c 网盘中已经存在a和b，则c会创建在b目录下（目前最多支持8层目录）</param>
        public MCServerResult CreateNetDiskPath(string strMail, string strPath)
        {
            // Creates the folder named by the last segment of strPath. The mail and path are added
            // inside the lambda, which runs once.
            string strURL = NETDISK_CREATE_PATH;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            var joResult = ForRunReturnCheck(() =>
            {
                dicParameter.Add("mail", strMail);
                dicParameter.Add("path", strPath);

                JObject joReturn = GetRemoteJson(strURL, true, dicParameter);
                return joReturn;
            }, (x) =>
            {
                return true;
            });

            return ParseResult(joResult);
        }

        /// <summary>
        /// 返网盘的自动登录链接
        /// </summary>
        /// <returns></returns>
        public MCServerResult GetAutoLoginUrl(string strMail)
        {
            // The untyped ParseResult copies only code, error, message and synctoken, so the
            // caller must read the login link from one of those fields.
            string strURL = NETDISK_AUTO_LOGIN;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcsrResult = ParseResult(joResult);
            return mcsrResult;
        }

        /// <summary>
        /// 检查是否是网盘用户
        /// </summary>
        /// <returns></returns>
        public MCServerResult CheckIsDesktopUser(string strMail)
        {
            // Sends only mail plus the user parameters to NETDISK_IS_USER. The answer comes back
            // through the status fields of the untyped result.
            string strURL = NETDISK_IS_USER;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            MCServerResult mssResult = ParseResult(joResult);
            return mssResult;
        }

        #endregion

        #region 用户相关

        /// <summary>
        /// 检测域名是否联网备案
        /// </summary>
        /// <param name="domains">需要检测的域名列表。</param>
        /// <returns>
        /// 域名=>备案状态（true/false）
        /// 已备案域名=>true
        /// 未备案域名=>false
        /// </returns>
        public MCServerResult<Dictionary<string, bool>> UserOfficeBeian(List<string> domains)
        {
            // Needs no login: the dictionary is built fresh without the token and version fields
            // from GetUserInfoParameter.
            string strURL = USER_OFFICE_BEIAN;

            Dictionary<string, string> dicParameter = new Dictionary<string, string>();
            // The list is serialized as one JSON array string, so the domains a.example and
            // b.example are sent as ["a.example","b.example"] in a single form field.
            dicParameter.Add("domains", JsonConvert.SerializeObject(domains));

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            // The "result" node is converted to a domain-to-bool map. A domain the server leaves
            // out is simply absent from the dictionary.
            MCServerResult<Dictionary<string, bool>> mssResult = ParseResult<Dictionary<string, bool>>(joResult);
            return mssResult;
        }

        /// <summary>
        /// 验证邮箱域用户
        /// </summary>
        /// <param name="strMail">邮箱地址</param>
        /// <param name="strPassword">邮箱密码</param>
        public MCServerResult UserValidateEIS(string strMail, string strPassword)
        {
            // The two-argument form always sends oa as "0".
            return UserValidateEIS(strMail, strPassword, false);
        }
        public MCServerResult UserValidateEIS(string strMail, string strPassword, bool boolOAOnly)
        {
            // Builds its own dictionary without a token, so this call can run before any user is
            // logged in.
            string strURL = USER_VERIFY_EIS;

            Dictionary<string, string> dicParameter = new Dictionary<string, string>();
            dicParameter.Add("mail", strMail);
            dicParameter.Add("password", strPassword);
            // boolOAOnly maps to "1" or "0" in the oa field. AsyncUserVerifyOffice uses the same
            // encoding.
            dicParameter.Add("oa", boolOAOnly ? "1" : "0");

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            MCServerResult mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 验证用户的邮箱协议权限
        /// </summary>
        public MCServerResult UserEmailPermission(string strMail)
        {
            // Asks which mail protocols the account may use. The answer is read from the status
            // fields of the untyped result.
            string strURL = GET_EMAIL_PERMISSIONS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            MCServerResult mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 异步验证域用户
        /// </summary>
        /// <returns></returns>
        public MCServerResult AsyncUserVerifyOffice(string strMail, string strPassword)
        {
            // Delegates with oa set to "0", mirroring the UserValidateEIS overload.
            return AsyncUserVerifyOffice(strMail, strPassword, false);
        }

        /// <summary>
        /// 异步验证域用户
        /// </summary>
        /// <returns></returns>
        public MCServerResult AsyncUserVerifyOffice(string strMail, string strPassword, bool boolOAOnly)
        {
            // Two-stage verification: the first request starts a job and returns its id, then
            // CheckAsyncResult polls ASYNC_RESULT with that id until the job stops reporting
            // "request".
            string strURL = ASYNC_USER_VERIFY_EIS;

            Dictionary<string, string> dicParameter = new Dictionary<string, string>();
            dicParameter.Add("mail", strMail);
            dicParameter.Add("password", strPassword);
            dicParameter.Add("oa", boolOAOnly ? "1" : "0");

            var msrResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            // The reply's result node must be an object holding "id". If it does not, Result["id"]
            // fails and the exception leaves this method.
            var mssResult = ParseResult<JObject>(msrResult);
            // CheckAsyncResult already polls internally, so this outer loop repeats only when an
            // inner run ends still reporting "request". In the worst case that is 120 outer calls
            // times 1000 inner requests, with no wait between them in this code.
            MCServerResult msrReturn = ForRunReturnCheck(() =>
            {
                return CheckAsyncResult(mssResult.Result["id"].ToString());
            }, (x) =>
            {
                // Stops as soon as Error differs from "request". Any other error or a success ends
                // the wait, and that last result is returned.
                return "request" != x.Error;
            }, 120);

            return msrReturn;
        }

        /// <summary>
        /// 检查异步域用户验证的结果
        /// </summary>
        /// <param name="strRequestId"></param>
        /// <returns></returns>
        public MCServerResult<JObject> CheckAsyncResult(string strRequestId)
        {
            // The value 1000 reaches ForRunReturnCheck as its try count, so this overload makes up
            // to 1000 status requests.
            return CheckAsyncResult(strRequestId, 1000);
        }

        /// <summary>
        /// 检查异步域用户验证的结果
        /// </summary>
        /// <param name="strRequestId"></param>
        /// <returns></returns>
        public MCServerResult<JObject> CheckAsyncResult(string strRequestId, int interval)
        {
            // Takes only the job id, with no token or user fields, so it works for jobs started
            // before login.
            string strURL = ASYNC_RESULT;

            Dictionary<string, string> dicParameter = new Dictionary<string, string>();
            dicParameter.Add("id", strRequestId);

            var msrResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                // Keeps polling while the reply's error field reads "request". The loop ends on
                // the first reply with any other error text or after interval attempts.
                return ("request" != x["error"].ToString());
            }, interval);

            MCServerResult<JObject> mssResult = new MCServerResult<JObject>();
            // Status fields come from the last polled reply. Unlike ParseResult<T>, Result is then
            // set to the whole reply object, not to its "result" node.
            ParseResult(msrResult, mssResult);
            // A caller such as AsyncUserVerifyOffice reads Result as the full JSON reply and must
            // look up any nested result itself.
            mssResult.Result = msrResult;

            return mssResult;
        }

        /// <summary>
        /// 完成提交代码表示用户已经登录成功
        /// </summary>
        /// <returns></returns>
        public MCServerResult UserAuthentication()
        {
            // Passing true adds the pc_sn and platform fields, so the server sees which machine
            // completed the login.
            string strURL = USER_AUTH;

            Dictionary<string, string> dicParameter = GetUserInfoParameter(true);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });
            MCServerResult mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 验证用户是否为新设备
        /// </summary>
        /// <returns></returns>
        public MCServerResult UserNewDevice()
        {
            // Sends the same device-identifying parameters as UserAuthentication. The server's
            // answer arrives only in the status fields.
            string strURL = USER_NEW_DEVICE;

            Dictionary<string, string> dicParameter = GetUserInfoParameter(true);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            MCServerResult mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 获取邮箱列表
        /// </summary>
        /// <returns></returns>
        public MCServerResult<List<MCMail>> UserEmail()
        {
            // Uses the device-identifying parameters as well. The result node is converted to a
            // list of MCMail entries.
            string strURL = USER_EMAILS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter(true);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mssResult = ParseResult<List<MCMail>>(joResult);
            return mssResult;
        }

        /// <summary>
        /// 获取邮件状态
        /// </summary>
        /// <returns></returns>
        public MCServerResult<bool> UserGetMailStatus(string strMail)
        {
            // Converts the result node to bool. When the reply has no result, Result keeps false,
            // the default for bool.
            string strURL = USER_GET_MAIL_STATUS;
            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);
            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            // A false value here can mean either that the server answered false or that no result
            // was present. Check Code and Error to tell these apart.
            var mssResult = ParseResult<bool>(joResult);
            return mssResult;
        }

        /// <summary>
        /// 获取邮箱OKR状态
        /// </summary>
        /// <returns></returns>
        public MCServerResult UserOKRLogin(string strMail)
        {
            // Sends mail plus the user parameters to USER_OKR_LOGIN. The outcome is carried in the
            // status fields only.
            string strURL = USER_OKR_LOGIN;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 获取用户个人电脑使用信息
        /// </summary>
        /// <returns></returns>
        public MCServerResult UserPCLogin(string strMail)
        {
            // Same request shape as UserOKRLogin, aimed at USER_PC_LOGIN.
            string strURL = USER_PC_LOGIN;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 添加邮箱账户
        /// </summary>
        /// <returns></returns>
        public MCServerResult<bool> UserAddMail(string strMail, string strPassword, bool blnIsMail)
        {
            string strURL = USER_ADD_MAIL;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);
            dicParameter.Add("password", strPassword);
            // The type field is "2" when blnIsMail is true and "1" otherwise.
            dicParameter.Add("type", (blnIsMail ? "2" : "1"));

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });
            // Result is the bool read from "result". It is false both on an explicit false and
            // when the key is missing.
            MCServerResult<bool> mssResult = ParseResult<bool>(joResult);
            return mssResult;
        }

        /// <summary>
        /// 重发登录认证
        /// </summary>
        /// <returns></returns>
        public MCServerResult UserResendAuth(string strMail)
        {
            // Asks the server to resend the login verification for strMail. Only the status fields
            // come back.
            string strURL = USER_RESEND_AUTH;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });
            MCServerResult mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 检查邮件服务器
        /// </summary>
        /// <returns></returns>
        public MCServerResult<string> UserValidateMail(string strMail, string strPassword)
        {
            string strURL = USER_VERIFY_EIS;

            Dictionary<string, string> dicParameter = new Dictionary<string, string>();
            dicParameter.Put("mail", strMail);
            dicParameter.Put("password", strPassword);

            // Delegates to the two-argument UserValidateEIS and wraps the base result in
            // MCServerResult<string> through that type's constructor.
            var mssResult = UserValidateEIS(strMail, strPassword);

            return new MCServerResult<string>(mssResult);
        }

        /// <summary>
        /// 删除邮箱帐号
        /// </summary>
        /// <returns></returns>
        public MCServerResult<bool> UserDeleteMail(string strMail)
        {
            string strURL = USER_DEL_MAIL;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            MCServerResult<bool> mssResult = ParseResult<bool>(joResult);
            return mssResult;
        }

        /// <summary>
        /// 设置头像
        /// </summary>
        /// <returns></returns>
        public MCServerResult<string> MailSetAvatar(string strAvatarPath)
        {
            // Uploads an image file as the user's avatar. The reply text comes back as a string
            // and is parsed here rather than by a helper.
            string strURL = USER_SET_AVATAR;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            var msrResult = ForRunReturnCheck(() =>
            {
                // The file at strAvatarPath is streamed together with the user parameters. The
                // third argument, false, is the value the avatar path uses, unlike the chat
                // uploads below.
                string strResult = PostRemoteURLDataByStream(strURL, strAvatarPath, false, dicParameter);
                // JObject.Parse throws JsonReaderException when the reply is not JSON, and that
                // exception leaves this method because ForRunReturnCheck does not catch.
                JObject joResult = JObject.Parse(strResult);

                return joResult;
            }, (x) =>
            {
                // Up to 120 tries are allowed, but since the check accepts the first reply the
                // upload runs once.
                return true;
            }, 120);
            var mssResult = ParseResult<string>(msrResult);
            return mssResult;
        }

        /// <summary>
        /// 用户邮件通讯录（最终版）
        /// </summary>
        /// <param name="dbTimestamp"></param>
        /// <returns></returns>
        public MCServerResult<JObject> ContactEIS(double dbTimestamp)
        {
            // Fetches the directory contacts. A timestamp of 0 leaves out "time", so the request
            // carries no time at all.
            string strURL = USER_EIS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("force_this", "1");
            // Put is used here while Add is used elsewhere, so this key is written through the
            // Tools extension rather than Dictionary.Add.
            dicParameter.Put("get_type", "1");

            if (0 != dbTimestamp)
            {
                // Convert.ToInt64 rounds to the nearest integer, with halves going to even. So
                // 1234.6 is sent as "1235", and 1234.5 as "1234".
                dicParameter.Add("time", Convert.ToInt64(dbTimestamp).ToString());
            }

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult<JObject>(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 异步获取用户邮件通讯录（最终版）
        /// </summary>
        /// <param name="dbTimestamp"></param>
        /// <returns></returns>
        public MCServerResult<JObject> ContactAsyncEIS(double dbTimestamp, bool isNew)
        {
            // Asynchronous variant of ContactEIS. It sends no get_type and can add a type flag
            // instead.
            string strURL = USER_ASYNC_EIS;

            Dictionary<string,string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("force_this", "1");

            if (0 != dbTimestamp)
            {
                dicParameter.Add("time", Convert.ToInt64(dbTimestamp).ToString());
            }

            // When isNew is true, type "1" is added. Otherwise the field is left out entirely.
            if (isNew) {
                dicParameter.Add("type", "1");
            }

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult<JObject>(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 异步获取个人通讯录
        /// </summary>
        /// <returns></returns>
        public MCServerResult<JObject> PersonalContactAsync()
        {
            // Sends only the token, not the agent, version or oauth fields, so the request is
            // smaller than the ones built by GetUserInfoParameter.
            string strURL = USER_ASYNC_PERSONAL_CONTACT;

            Dictionary<string, string> dicParameter = new Dictionary<string, string>();
            // Reads Mail.Info.user_info.token directly, so a user must be logged in and Mail.Info
            // filled before this is called.
            dicParameter.Add("token", Mail.Info.user_info.token);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult<JObject>(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 创建聊天记录
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="message_list"></param>
        /// <returns></returns>
        public MCServerResult ChatCreateHostory(string pid, string summary, List<string> message_list)
        {
            // Saves a set of messages as one history record under the message pid and returns the
            // new record's id.
            string strURL = CHAT_CREATE_CHAT_HISTORY;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("pid", pid);
            dicParameter.Add("summary", summary);
            // A non-empty list is sent as a JSON array, so ["m1","m2"] becomes ["m1","m2"] as
            // text. An empty list sends an empty string instead of [].
            if (message_list.Count > 0)
            {
                dicParameter.Add("message_list", JsonConvert.SerializeObject(message_list));
            }
            else
            {
                dicParameter.Add("message_list", string.Empty);
            }
            

            // ForRunReturnCheckJson wraps the request, and its Message carries either the reply
            // text or the word "error".
            var mssResult = ForRunReturnCheckJson(() =>
            {
                return GetRemoteJson(strURL, 20, false, dicParameter);
            });
            // On "error" the method returns at once and never parses, so callers get the failure
            // state from AsyncResult with a null Result.
            if ("error" == mssResult.Message)
            {
                return new MCServerResult<string>(mssResult.AsyncResult());
            }

            // Message holds raw JSON text here. JObject.Parse throws if the text is malformed.
            var joResult = JObject.Parse(mssResult.Message);
            var mcssResult = ParseResult<JObject>(joResult);

            //设置聊天记录ID到对象里面
            MCServerResult<string> mcsrResult = new MCServerResult<string>(mssResult.AsyncResult());
            // The declared return type is the base MCServerResult, so callers cast to
            // MCServerResult<string> to read this id.
            mcsrResult.Result = mcssResult.Result?["id"].ToString();
            return mcsrResult;
        }

        /// <summary>
        /// 获取聊天记录
        /// </summary>
        /// <param name="history_id"></param>
        /// <returns></returns>
        public MCServerResult ChatGetHistory(string history_id)
        {
            // Loads a saved history record by id. Like ChatCreateHostory, it uses
            // ForRunReturnCheckJson and the four-argument GetRemoteJson form.
            string strURL = CHAT_GET_CHAT_HISTORY;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("id", history_id);

            var mssResult = ForRunReturnCheckJson(() =>
            {
                return GetRemoteJson(strURL, 20, true, dicParameter);
            });
            // The failure path returns MCServerResult<JObject> with no Result, so callers must
            // check the status before using the object.
            if ("error" == mssResult.Message)
            {
                return new MCServerResult<JObject>(mssResult.AsyncResult());
            }

            var joResult = JObject.Parse(mssResult.Message);
            var mcssResult = ParseResult<JObject>(joResult);

            // The status comes from AsyncResult, while Result comes from the parsed "result" node.
            // The method is declared as the base type, so callers cast to read it.
            MCServerResult<JObject> mcsrResult = new MCServerResult<JObject>(mssResult.AsyncResult());
            mcsrResult.Result = mcssResult.Result;

            return mcsrResult;
        }

        /// <summary>
        /// 聊天-删除聊天
        /// </summary>
        /// <returns></returns>
        public MCServerResult ChatDelete(MCContactType mcctType, string strId)
        {
            string strURL = CHAT_DELETE;

            // Passing true adds pc_sn and platform. The chat is then named by type and id.
            Dictionary<string, string> dicParameter = GetUserInfoParameter(true);
            // The type is sent as mcctType.ToString(), unlike ChatLog and ChatLogStats, which map
            // the same enum to "1", "2", "3" or "0".
            dicParameter.Put("type", mcctType.ToString());
            dicParameter.Put("id", strId);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 聊天-撤销消息
        /// </summary>
        /// <returns></returns>
        public MCServerResult ChatRecall(MCContactType mcctType, string strId, string strMessageId)
        {
            // Withdraws message strMessageId (sent as pid) from the chat named by type and id.
            string strURL = CHAT_RECALL;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            // Add is used for these keys, so if GetUserInfoParameter ever added a type, id or pid
            // key itself, this line would throw ArgumentException.
            dicParameter.Add("type", mcctType.ToString());
            dicParameter.Add("id", strId);
            dicParameter.Add("pid", strMessageId);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 聊天-群管理员删除消息
        /// </summary>
        /// <param name="strGid"></param>
        /// <param name="strMessageId"></param>
        /// <returns></returns>
        public MCServerResult ChatDeleteMessage(string strGid, string strMessageId)
        {
            // A group-scoped delete: only gid and pid are sent, with no type field, unlike the
            // recall calls.
            string strURL = CHAT_DELETE_MESSAGE;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("gid", strGid);
            dicParameter.Add("pid", strMessageId);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 聊天-单聊中删除消息
        /// </summary>
        /// <param name="isPrivate"></param>
        /// <param name="strPeer"></param>
        /// <param name="strMessageId"></param>
        /// <returns></returns>
        public MCServerResult UserChatDeleteMessage(bool isPrivate, string strPeer, string strMessageId)
        {
            // Reuses the recall endpoint. The type_delete flag added below is what separates a
            // delete in a one-to-one chat from a recall.
            string strURL = CHAT_RECALL;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            // Here type is "1" for a private chat and "0" otherwise, a numeric encoding rather
            // than the enum name used by ChatRecall.
            dicParameter.Add("type", isPrivate ? "1" : "0");
            dicParameter.Add("id", strPeer);
            dicParameter.Add("pid", strMessageId);
            dicParameter.Add("type_delete", "1");

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult(joResult);
            return mcssResult;
        }


        /// <summary>
        /// 聊天-获取单条消息
        /// </summary>
        /// <returns></returns>
        public MCServerResult<JObject> ChatGetSingleMessage(int chatType, string strPid, string strMessageId)
        {
            string strURL = CHAT_GET_SINGLE_MESSAGE;

            // Passing true adds device fields. The chat type is passed as a plain integer and sent
            // as its decimal text.
            Dictionary<string, string> dicParameter = GetUserInfoParameter(true);
            dicParameter.Put("type", chatType.ToString());
            dicParameter.Put("pid", strPid);

            dicParameter.Put("id", strMessageId);

            var joResult = ForRunReturnCheck(() =>
            {
                // This uses the numeric-argument GetRemoteJson overload with 20, the same form as
                // the chat history calls.
                return GetRemoteJson(strURL, 20, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult<JObject>(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 聊天-全部重置
        /// </summary>
        /// <returns></returns>
        public MCServerResult ChatResetAll()
        {
            // Same endpoint as ChatReset, but with no type or id, so the request names no single
            // chat.
            string strURL = CHAT_RESET;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 聊天-重置
        /// </summary>
        /// <returns></returns>
        public MCServerResult ChatReset(MCContactType mcctType, string strId)
        {
            // Clears one chat, named by its type (as the enum name) and its id.
            string strURL = CHAT_RESET;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Put("type", mcctType.ToString());
            dicParameter.Put("id", strId);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 聊天-全部聊天
        /// </summary>
        /// <returns></returns>
        public MCServerResult<JObject> ChatGetChats(long lonTime)
        {
            // Fetches all chats changed relative to lonTime. This is the only method in this file
            // that catches exceptions itself.
            string strURL = CHAT_CHATS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            // lonTime is sent as decimal text with no conversion, so the caller chooses its unit.
            dicParameter.Add("time", lonTime.ToString());
            dicParameter.Add("force_this", "1");

            MCServerResult<JObject> mcssReturn = new MCServerResult<JObject>();
            try
            {
                var joResult = ForRunReturnCheck(() =>
                {
                    // Uses the numeric-argument GetRemoteJson overload with 60, a larger value
                    // than the 20 used by the history calls.
                    return GetRemoteJson(strURL, 60, true, dicParameter);
                }, (x) =>
                {
                    return true;
                });

                var mcssResult = ParseResult<JObject>(joResult);
                return mcssResult;
            }
            catch (TimeoutException)
            {
                // A TimeoutException becomes a result whose Error is "timeout", so callers can
                // tell a timeout apart from other failures without catching.
                mcssReturn.Error = "timeout";
                return mcssReturn;
            }
            catch (Exception e)
            {
                // Any other exception is logged and its message copied into Error. The caller gets
                // an empty result instead of an exception.
                Logger.Instance.Error(e);
                mcssReturn.Error = e.Message;
                return mcssReturn;
            }
        }

        /// <summary>
        /// 聊天-（取消）置顶会话
        /// </summary>
        public MCServerResult ChatSetTop(MCContactType mcctType, string strId, bool blnIsTop)
        {
            // top is "1" to pin and "0" to unpin. The chat is named by type and id, as in
            // ChatDelete.
            string strURL = CHAT_SET_TOP;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("type", mcctType.ToString());
            dicParameter.Add("id", strId);
            dicParameter.Add("top", blnIsTop ? "1" : "0");

            var mssResult = ForRunReturnCheckJson(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            });
            // When the request failed, the AsyncResult from ForRunReturnCheckJson is returned as
            // it is, with no JSON parsing.
            if ("error" == mssResult.Message)
            {
                return mssResult.AsyncResult();
            }

            var mcssResult = ParseResult(JObject.Parse(mssResult.Message));
            return mcssResult;
        }

        /// <summary>
        /// 聊天-置顶聊天记录
        /// </summary>
        /// <returns></returns>
        public MCServerResult<List<string>> ChatTopic()
        {
            // Reads USER_TOPICS and converts the result node to a list of strings.
            string strURL = USER_TOPICS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult<List<string>>(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 聊天-未读消息
        /// </summary>
        /// <returns>未读消息数量</returns>
        public MCServerResult<int> ChatUserIM(string strMail)
        {
            // Converts the result node to int. A missing result leaves 0, the same as a reply of
            // zero.
            string strURL = CHAT_USER_IM;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult<int>(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 聊天记录-聊天记录
        /// </summary>
        /// <param name="mccChat"></param>
        /// <returns></returns>
        public MCServerResult<JObject> RunSucceedChatLog(MCChat mccChat, MCMessageType mcmtType, long lonMin, long lonMax, bool blnOrderAsc, int inCount, string strKeyword)
        {
            // Builds a filtered history query: chat kind and id, keyword, page size, sort order,
            // time window and message category, plus the peer mail when one is set.
            string strURL = CHAT_LOG;

            Dictionary<string, string> dicParameter = this.GetUserInfoParameter();
            // The chat kind is sent as a number: 个人 gives "1", 群 gives "2", 系统 gives "3", and any
            // other kind gives "0".
            switch (mccChat.Info.mccType)
            {
                case MCContactType.个人: dicParameter.Add("type", "1"); break;
                case MCContactType.群: dicParameter.Add("type", "2"); break;
                case MCContactType.系统: dicParameter.Add("type", "3"); break;
                default: dicParameter.Add("type", "0"); break;
            }
            dicParameter.Add("id", mccChat.Info.id);

            dicParameter.Add("keyword", strKeyword);
            dicParameter.Add("count", inCount.ToString());
            // cid is always sent, and always empty.
            dicParameter.Add("cid", "");
            dicParameter.Add("sort", (blnOrderAsc ? "asc" : "desc"));
            // The time window is sent as two decimal strings. The values pass through unchanged,
            // so their unit is whatever the caller uses.
            dicParameter.Add("time_min", lonMin.ToString());
            dicParameter.Add("time_max", lonMax.ToString());

            // Each message category maps to a fixed code, for example PDF to "5" and 视频 to "10".
            // No case here sends "13".
            switch (mcmtType)
            {
                case MCMessageType.文本: dicParameter.Add("message_type", "1"); break;
                case MCMessageType.DOC: dicParameter.Add("message_type", "2"); break;
                case MCMessageType.PPT: dicParameter.Add("message_type", "3"); break;
                case MCMessageType.XLS: dicParameter.Add("message_type", "4"); break;
                case MCMessageType.PDF: dicParameter.Add("message_type", "5"); break;
                case MCMessageType.TXT: dicParameter.Add("message_type", "6"); break;
                case MCMessageType.图片: dicParameter.Add("message_type", "7"); break;
                case MCMessageType.压缩包: dicParameter.Add("message_type", "8"); break;
                case MCMessageType.音乐: dicParameter.Add("message_type", "9"); break;
                case MCMessageType.视频: dicParameter.Add("message_type", "10"); break;
                case MCMessageType.其它: dicParameter.Add("message_type", "11"); break;
                case MCMessageType.链接: dicParameter.Add("message_type", "12"); break;
                // 所有 and any unlisted category both send an empty message_type, so the query is
                // not narrowed to one category.
                case MCMessageType.所有: dicParameter.Add("message_type", ""); break;
                case MCMessageType.邮件: dicParameter.Add("message_type", "14"); break;
                default: dicParameter.Add("message_type", ""); break;
            }

            // mail is added only when the chat has a peer. A null peer leaves the field out
            // instead of sending an empty value.
            if (null != mccChat.Info.peer)
            {
                dicParameter.Add("mail", mccChat.Info.peer);
            }

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            // The result node is returned as a JObject. Reading the page of messages from it is
            // left to the caller.
            return ParseResult<JObject>(joResult);
        }

        /// <summary>
        /// 聊天记录-聊天记录
        /// </summary>
        /// <param name="mccChat"></param>
        /// <returns></returns>
        public MCServerResult<JObject> ChatLog(MCChat mccChat, MCMessageType mcmtType, long lonMin, long lonMax, bool blnOrderAsc, int inCount, string strKeyword)
        {
            // Builds exactly the same request as RunSucceedChatLog. A change to the encoding in
            // one should be made in both.
            string strURL = CHAT_LOG;

            Dictionary<string, string> dicParameter = this.GetUserInfoParameter();
            // Chat kind codes: 个人 "1", 群 "2", 系统 "3", anything else "0".
            switch (mccChat.Info.mccType)
            {
                case MCContactType.个人: dicParameter.Add("type", "1"); break;
                case MCContactType.群: dicParameter.Add("type", "2"); break;
                case MCContactType.系统: dicParameter.Add("type", "3"); break;
                default: dicParameter.Add("type", "0"); break;
            }
            dicParameter.Add("id", mccChat.Info.id);

            dicParameter.Add("keyword", strKeyword);
            dicParameter.Add("count", inCount.ToString());
            dicParameter.Add("cid", "");
            // blnOrderAsc chooses "asc" or "desc". With count 50 and "desc", the server is asked
            // for fifty entries starting from the newest end.
            dicParameter.Add("sort", (blnOrderAsc ? "asc" : "desc"));
            dicParameter.Add("time_min", lonMin.ToString());
            dicParameter.Add("time_max", lonMax.ToString());

            // Category codes match RunSucceedChatLog and ChatLogStats: 文本 "1" up to 链接 "12", 邮件
            // "14", and empty for 所有 or an unlisted value.
            switch (mcmtType)
            {
                case MCMessageType.文本: dicParameter.Add("message_type", "1"); break;
                case MCMessageType.DOC: dicParameter.Add("message_type", "2"); break;
                case MCMessageType.PPT: dicParameter.Add("message_type", "3"); break;
                case MCMessageType.XLS: dicParameter.Add("message_type", "4"); break;
                case MCMessageType.PDF: dicParameter.Add("message_type", "5"); break;
                case MCMessageType.TXT: dicParameter.Add("message_type", "6"); break;
                case MCMessageType.图片: dicParameter.Add("message_type", "7"); break;
                case MCMessageType.压缩包: dicParameter.Add("message_type", "8"); break;
                case MCMessageType.音乐: dicParameter.Add("message_type", "9"); break;
                case MCMessageType.视频: dicParameter.Add("message_type", "10"); break;
                case MCMessageType.其它: dicParameter.Add("message_type", "11"); break;
                case MCMessageType.链接: dicParameter.Add("message_type", "12"); break;
                case MCMessageType.所有: dicParameter.Add("message_type", ""); break;
                case MCMessageType.邮件: dicParameter.Add("message_type", "14"); break;
                default: dicParameter.Add("message_type", ""); break;
            }

            // mail is sent only for chats that have a peer, as in RunSucceedChatLog.
            if (null != mccChat.Info.peer)
            {
                dicParameter.Add("mail", mccChat.Info.peer);
            }

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            return ParseResult<JObject>(joResult);
        }

        /// <summary>
        /// 聊天记录-聊天记录统计
        /// </summary>
        /// <param name="mccChat"></param>
        /// <returns></returns>
        public MCServerResult<JArray> ChatLogStats(MCChat mccChat, MCMessageType mcmtType)
        {
            // Asks for counts instead of messages. It sends kind, id and category but no keyword,
            // paging, sort or time window.
            string strURL = CHAT_LOG_STATS;

            Dictionary<string, string> dicParameter = this.GetUserInfoParameter();
            // Uses the same kind codes as ChatLog, so a group chat sends type "2".
            switch (mccChat.Info.mccType)
            {
                case MCContactType.个人: dicParameter.Add("type", "1"); break;
                case MCContactType.群: dicParameter.Add("type", "2"); break;
                case MCContactType.系统: dicParameter.Add("type", "3"); break;
                default: dicParameter.Add("type", "0"); break;
            }
            dicParameter.Add("id", mccChat.Info.id);

            // Same category table as ChatLog, so the counts match what ChatLog would list for that
            // category.
            switch (mcmtType)
            {
                case MCMessageType.文本: dicParameter.Add("message_type", "1"); break;
                case MCMessageType.DOC: dicParameter.Add("message_type", "2"); break;
                case MCMessageType.PPT: dicParameter.Add("message_type", "3"); break;
                case MCMessageType.XLS: dicParameter.Add("message_type", "4"); break;
                case MCMessageType.PDF: dicParameter.Add("message_type", "5"); break;
                case MCMessageType.TXT: dicParameter.Add("message_type", "6"); break;
                case MCMessageType.图片: dicParameter.Add("message_type", "7"); break;
                case MCMessageType.压缩包: dicParameter.Add("message_type", "8"); break;
                case MCMessageType.音乐: dicParameter.Add("message_type", "9"); break;
                case MCMessageType.视频: dicParameter.Add("message_type", "10"); break;
                case MCMessageType.其它: dicParameter.Add("message_type", "11"); break;
                case MCMessageType.链接: dicParameter.Add("message_type", "12"); break;
                case MCMessageType.所有: dicParameter.Add("message_type", ""); break;
                case MCMessageType.邮件: dicParameter.Add("message_type", "14"); break;
                default: dicParameter.Add("message_type", ""); break;
            }

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            // The result node is converted to a JArray here, not a JObject as in ChatLog.
            return ParseResult<JArray>(joResult);
        }

        #region 聊天-文件上传

        /// <summary>
        /// 聊天-文件上传（传头像）
        /// </summary>
        /// <param name="strFilePath">文件路径</param>
        /// <param name="hroOut">上传进度控制</param>
        /// <returns></returns>
        public MCServerResult<JObject> ChatUploadAvatar(string strFilePath, HttpRequestOut hroOut)
        {
            // Uploads an avatar file with data_type "1". The numeric-argument form of
            // PostRemoteURLDataByStream also receives hroOut for progress.
            string strURL = CHAT_UPLOAD_AVATAR;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("data_type", "1");

            var mssResult = ForRunReturnCheckJson(() =>
            {
                return PostRemoteURLDataByStream(strURL, strFilePath, true, dicParameter, hroOut);
            });
            // On failure the caller still gets the file's name and extension, so a failed upload
            // can be shown with the right file.
            if ("error" == mssResult.Message)
            {
                MCServerResult<JObject> mcssResultReturn = new MCServerResult<JObject>(mssResult.AsyncResult());
                mcssResultReturn.Result = new JObject();
                // Path.GetExtension keeps the dot: for C:\a\photo.png the result stores ".png" as
                // file_extension_name and "photo.png" as file_name.
                mcssResultReturn.Result.Put("file_extension_name", Path.GetExtension(strFilePath));
                mcssResultReturn.Result.Put("file_name", Path.GetFileName(strFilePath));
                return mcssResultReturn;
            }
            // On success the parsed result node replaces the fallback. Whatever fields it holds
            // come straight from the server.
            var joResult = JObject.Parse(mssResult.Message);
            var mcssResult = ParseResult<JObject>(joResult);

            return mcssResult;
        }

        public bool ChatDownloadAvatar(string strRemoteKey, string strSaveFilePath, HttpRequestOut hroOut)
        {
            // Download is a two-step flow: first the remote key is exchanged for a URL, then
            // DownloadFile fetches that URL to strSaveFilePath.
            string strURL = CHAT_FILE_DOWNLOAD_URL;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("remote_path", strRemoteKey);

            var mssResult = ForRunReturnCheckJson(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            });
            // If the URL lookup fails, the method returns false before any file is written.
            if ("error" == mssResult.Message)
            {
                return false;
            }

            var joResult = JObject.Parse(mssResult.Message);
            var mcssResult = ParseResult<JObject>(joResult);

            // The download result is returned as the bool from DownloadFile. The check accepts it
            // on the first try, so a failed download is not repeated.
            var boolResult = ForRunReturnCheck(() =>
            {
                // Get reads "url" from the parsed result. If the reply carried no result node,
                // Result is null and this line throws.
                return DownloadFile(mcssResult.Result.Get("url"), strSaveFilePath);
            }, (x) =>
            {
                return true;
            });

            return boolResult;
        }

        /// <summary>
        /// 聊天-文件上传（传图片）
        /// </summary>
        /// <param name="strFilePath">文件路径</param>
        /// <param name="hroOut">上传进度控制</param>
        /// <returns></returns>
        public MCServerResult<JObject> ChatUploadImage(string strFilePath, HttpRequestOut hroOut)
        {
            // Image upload sends no data_type field, unlike the avatar ("1") and file ("3")
            // uploads.
            string strURL = CHAT_UPLOAD_IMAGE;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            var mssResult = ForRunReturnCheckJson(() =>
            {
                return PostRemoteURLDataByStream(strURL, strFilePath, true, dicParameter, hroOut);
            });
            // The failure fallback is the same as for avatars: a JObject holding only
            // file_extension_name and file_name taken from the local path.
            if ("error" == mssResult.Message)
            {
                MCServerResult<JObject> mcssResultReturn = new MCServerResult<JObject>(mssResult.AsyncResult());
                mcssResultReturn.Result = new JObject();
                mcssResultReturn.Result.Put("file_extension_name", Path.GetExtension(strFilePath));
                mcssResultReturn.Result.Put("file_name", Path.GetFileName(strFilePath));
                return mcssResultReturn;
            }
            var joResult = JObject.Parse(mssResult.Message);
            var mcssResult = ParseResult<JObject>(joResult);

            return mcssResult;
        }

        /// <summary>
        /// Same lookup-then-download flow as ChatDownloadAvatar, through the same download URL
        /// endpoint.
        /// </summary>
        public bool ChatDownloadImage(string strRemoteKey, string strSaveFilePath, HttpRequestOut hroOut)
        {
            string strURL = CHAT_FILE_DOWNLOAD_URL;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("remote_path", strRemoteKey);

            var mssResult = ForRunReturnCheckJson(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            });
            if ("error" == mssResult.Message)
            {
                return false;
            }

            var joResult = JObject.Parse(mssResult.Message);
            var mcssResult = ParseResult<JObject>(joResult);

            var boolResult = ForRunReturnCheck(() =>
            {
                return DownloadFile(mcssResult.Result.Get("url"), strSaveFilePath);
            }, (x) =>
            {
                return true;
            });

            return boolResult;
        }

        /// <summary>
        /// 聊天-文件上传（传文件）
        /// </summary>
        /// <param name="strFilePath">文件路径</param>
        /// <param name="hroOut">上传进度控制</param>
        /// <returns></returns>
        public MCServerResult<JObject> ChatUploadFile(string strFilePath, HttpRequestOut hroOut)
        {
            // File upload marks the payload with data_type "3". Otherwise the flow matches
            // ChatUploadAvatar.
            string strURL = CHAT_UPLOAD;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("data_type", "3");

            var mssResult = ForRunReturnCheckJson(() =>
            {
                return PostRemoteURLDataByStream(strURL, strFilePath, true, dicParameter, hroOut);
            });
            // A failed upload returns the local name and extension, for example ".zip" and
            // "data.zip" for D:\x\data.zip.
            if ("error" == mssResult.Message)
            {
                MCServerResult<JObject> mcssResultReturn = new MCServerResult<JObject>(mssResult.AsyncResult());
                mcssResultReturn.Result = new JObject();
                mcssResultReturn.Result.Put("file_extension_name", Path.GetExtension(strFilePath));
                mcssResultReturn.Result.Put("file_name", Path.GetFileName(strFilePath));
                return mcssResultReturn;
            }
            var joResult = JObject.Parse(mssResult.Message);
            var mcssResult = ParseResult<JObject>(joResult);

            return mcssResult;
        }

        /// <summary>
        /// Shares its flow with the avatar and image downloads. The remote key decides which stored
        /// file the URL points to.
        /// </summary>
        public bool ChatDownloadFile(string strRemoteKey, string strSaveFilePath, HttpRequestOut hroOut)
        {
            string strURL = CHAT_FILE_DOWNLOAD_URL;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("remote_path", strRemoteKey);

            var mssResult = ForRunReturnCheckJson(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            });
            if ("error" == mssResult.Message)
            {
                return false;
            }

            var joResult = JObject.Parse(mssResult.Message);
            var mcssResult = ParseResult<JObject>(joResult);

            var boolResult = ForRunReturnCheck(() =>
            {
                return DownloadFile(mcssResult.Result.Get("url"), strSaveFilePath);
            }, (x) =>
            {
                return true;
            });

            return boolResult;
        }

        #endregion 聊天-文件上传

        /// <summary>
        /// 聊天-获取所有的群
        /// </summary>
        public MCServerResult<JObject> ChatGetGroups(string strMail, double dbTime)
        {
            // Sends the same request as ChatGetAllGroups: mail plus the user parameters to
            // CHAT_GROUPS.
            string strURL = CHAT_GROUPS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult<JObject>(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 聊天-从服务器获取全部群
        /// </summary>
        /// <returns></returns>
        public MCServerResult<JObject> ChatGetAllGroups(string strMail)
        {
            // Lists the user's groups. The result node is handed back as a JObject.
            string strURL = CHAT_GROUPS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strMail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult<JObject>(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 聊天-从服务器获取群邀请信息
        /// </summary>
        /// <returns></returns>
        public MCServerResult<JArray> ChatGetInvitations()
        {
            // Reads pending group invitations. The result node is converted to a JArray.
            string strURL = CHAT_INVITATIONS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult<JArray>(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 聊天-转让群管理员
        /// </summary>
        /// <param name="strGroupId">群组ID</param>
        /// <param name="transferTo">转让给</param>
        /// <returns></returns>
        public MCServerResult TransferGroup(string strGroupId, string transferTo)
        {
            // Hands the group identified by gid to the member in transfer_to.
            string strURL = CHAT_TRANSFER_GROUP;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("gid", strGroupId);
            dicParameter.Add("transfer_to", transferTo);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });
            MCServerResult mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 聊天-设置群管理员，如果be_remove=0那么为设置为管理员，1则是移除管理员
        /// </summary>
        /// <param name="strGroupId">群组ID</param>
        /// <returns></returns>
        public MCServerResult SetGroupAdmin(string strGroupId, string strMail, bool isRemove = false)
        {
            string strURL = CHAT_GROUP_ADMIN;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("gid", strGroupId);
            // be_remove is "0" to grant the admin role to strMail and "1" to revoke it. With the
            // default argument, the role is granted.
            dicParameter.Add("be_remove", isRemove ? "1" : "0");
            dicParameter.Add("mail", strMail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });
            MCServerResult mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 聊天-更新群管理员
        /// </summary>
        /// <param name="strGroupId">群组ID</param>
        /// <returns></returns>
        public MCServerResult UpdateGroupAdmin(string strGroupId, List<string> admins)
        {
            // Replaces the admin list in one call instead of one member at a time.
            string strURL = CHAT_GROUP_UPDATE_ADMIN;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("gid", strGroupId);
            // The list is sent as one JSON array string, so two admins u1 and u2 become
            // ["u1","u2"].
            dicParameter.Add("admins", JsonConvert.SerializeObject(admins));

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });
            MCServerResult mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 企信消息-获取系统消息（按时间降序排序）
        /// </summary>
        /// <param name="skip">跳过N个开始取</param>
        public MCServerResult GetSystemNotices(int skip)
        {
            // Uses a page size of 20, so skip 40 requests the third page of twenty notices.
            return GetSystemNotices(20, skip);
        }

        /// <summary>
        /// 企信消息-获取系统消息（按时间降序排序）
        /// </summary>
        /// <param name="skip">跳过N个开始取</param>
        public MCServerResult GetSystemNotices(int count, int skip)
        {
            string strURL = CHAT_GET_NOTICES;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            // count and skip are sent as decimal text, and the server applies them to its
            // newest-first order.
            dicParameter.Add("count", count + "");
            dicParameter.Add("skip", skip + "");

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 企信消息-发送系统消息
        /// </summary>
        /// <param name="strSubject">标题</param>
        /// <param name="strContent">内容</param>
        /// <param name="strReceiver">接收者</param>
        /// <returns></returns>
        public MCServerResult SendSystemNotice(string strSubject, string strContent, string strReceiver, bool isDomain, bool isTest)
        {
            // Sends a notice to strReceiver. The receiver is read as a domain when isDomain is
            // true (type "2") and as a single receiver otherwise (type "1").
            string strURL = CHAT_SEND_NOTICE;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("type", isDomain ? "2" : "1");
            dicParameter.Add("subject", strSubject);
            dicParameter.Add("content", strContent);
            dicParameter.Add("receiver", strReceiver);

            // A test send adds is_test "1" and a fixed random_number value alongside the normal
            // fields.
            if (isTest)
            {
                dicParameter.Add("is_test", "1");
                dicParameter.Add("random_number", "12345");
            }
            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mcssResult = ParseResult(joResult);
            return mcssResult;
        }

        /// <summary>
        /// 聊天-获取未读消息数量
        /// </summary>
        /// <returns></returns>
        public int GetUnreadSystemNoticesCount()
        {
            // Returns a bare int instead of a result object, so there is no status to inspect.
            string strURL = CHAT_GET_UNREAD_NOTICES_COUNT;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            // The result node is taken as a JToken so that its "count" child can be read directly.
            var mcssResult = ParseResult<JToken>(joResult);
            // If the reply has no result node, Result is null and this indexer throws
            // NullReferenceException.
            var jtResult = mcssResult.Result["count"];

            // int.Parse throws FormatException for non-numeric text and ArgumentNullException for
            // a null string. A count of "7" returns 7.
            return int.Parse(jtResult.ToString());
        }

        /// <summary>
        /// 企信消息-已读单个消息状态
        /// </summary>
        /// <param name="id">消息ID</param>
        public bool ReadNotice(string id)
        {
            // Marks one notice as read and reports success as a bool taken from IsSucceed.
            string strURL = CHAT_READ_NOTICE;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("id", id);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            MCServerResult mstResult = ParseResult(joResult);
            return mstResult.IsSucceed;
        }

        /// <summary>
        /// 聊天-设置群管理
        /// </summary>
        /// <param name="strGroupId">群组ID</param>
        /// <param name="strSettingKey">设置项</param>
        /// <param name="strSettingValue">设置值</param>
        /// <returns></returns>
        public MCServerResult UpdateGroupSetting(string strGroupId, string strSettingKey, string strSettingValue)
        {
            // The setting name itself becomes the parameter key. For example, strSettingKey "k"
            // with value "1" sends k=1 next to gid.
            string strURL = CHAT_GROUP_SETTING;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Put("gid", strGroupId);
            dicParameter.Put(strSettingKey, strSettingValue);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });
            MCServerResult mssResult = ParseResult(joResult);
            return mssResult;
        }


        /// <summary>
        /// 聊天-获取群禁言成员（全员模式下的）
        /// </summary>
        /// <param name="strGroupId"></param>
        /// <returns></returns>
        public MCServerResult<List<string>> GetGroupBannedList(string strGroupId)
        {
            // Reads the members of the group who are individually banned. The result node is
            // converted to a list of strings.
            string strURL = CHAT_BANNED_INFO;
            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Put("gid", strGroupId);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mssResult = ParseResult<List<string>>(joResult);
            return mssResult;
        }


        /// <summary>
        /// 聊天-群全员禁言设置
        /// </summary>
        /// <param name="strGroupId"></param>
        /// <param name="isBanned"></param>
        /// <returns></returns>
        public MCServerResult GroupSetBanAll(string strGroupId, bool isBanned)
        {
            // Group-wide ban: opt 1, with val 1 to ban everyone and 0 to lift it. Passing null
            // lists means no banned or unbanned fields are sent.
            return GroupBanSetting(strGroupId, 1, isBanned ? 1 : 0, null, null);
        }


        /// <summary>
        /// 聊天-群组之单人禁言
        /// </summary>
        /// <param name="strGroupId"></param>
        /// <param name="banList"></param>
        /// <param name="unbanList"></param>
        /// <returns></returns>
        public MCServerResult GroupSetBanMembers(string strGroupId, List<string> banList, List<string> unbanList)
        {
            // Per-member ban: opt 2 with val fixed at 1. Which members are banned or unbanned is
            // carried by the two lists.
            return GroupBanSetting(strGroupId, 2, 1, banList, unbanList);
        }

        /// <summary>
        /// 聊天-群禁言设置
        /// </summary>
        /// <param name="strGroupId">群ID</param>
        /// <param name="opt">0未设置 1全员 2单人</param>
        /// <param name="val">1全员禁言或者禁言 0解禁</param>
        private MCServerResult GroupBanSetting(string strGroupId, int opt, int val, List<string> banList, List<string> unbanList)
        {
            // Shared by both ban modes. opt picks whole group (1) or individual members (2), and
            // val carries the on/off flag.
            string strURL = CHAT_BANNED_GROUP;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Put("gid", strGroupId);
            dicParameter.Put("opt", opt.ToString());
            dicParameter.Put("val", val.ToString());

            // A null list leaves its field out entirely. An empty list is still sent as [].
            if (null != banList)
            {
                // With banList ["u1"] and a null unbanList, the request carries banned=["u1"] and
                // no unbanned key.
                dicParameter.Put("banned", JsonConvert.SerializeObject(banList));
            }

            if (null != unbanList)
            {
                dicParameter.Put("unbanned", JsonConvert.SerializeObject(unbanList));
            }

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            MCServerResult mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 聊天-取群信息
        /// </summary>
        /// <param name="strId"></param>
        public MCServerResult<MCGroup> ChatGetGroupInfo(string strId)
        {
            string strURL = CHAT_GROUP;

            // Passing true adds pc_sn and platform. The result node is converted to MCGroup.
            Dictionary<string, string> dicParameter = GetUserInfoParameter(true);
            dicParameter.Put("gid", strId);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mssResult = ParseResult<MCGroup>(joResult);
            return mssResult;
        }

        /// <summary>
        /// 聊天-检查异步聊天结果
        /// </summary>
        /// <returns></returns>
        public MCServerResult<JObject> ChatCheckAsync(string strCheckId)
        {
            string strURL = CHAT_CHECK_ASYNC;

            // Polls once for the result of an asynchronous chat job by id. Unlike
            // CheckAsyncResult, it does not loop on "request".
            Dictionary<string, string> dicParameter = GetUserInfoParameter(true);
            dicParameter.Put("id", strCheckId);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mstResult = ParseResult<JObject>(joResult);
            return mstResult;
        }

        /// <summary>
        /// Default of 10 tries. With a check that accepts any value, this means one call.
        /// </summary>
        private T ForRunReturnCheck<T>(FuncDelegate<T> funFunction, FuncDelegate<bool, T> funCheck)
        {
            return ForRunReturnCheck(funFunction, funCheck, 10);
        }

        /// <summary>
        /// Calls funFunction up to tries times and stops at the first value that funCheck accepts.
        /// It returns the last value produced, whether or not it passed.
        /// </summary>
        private T ForRunReturnCheck<T>(FuncDelegate<T> funFunction, FuncDelegate<bool, T> funCheck, int tries)
        {
            // If tries is 0 or less, the loop never runs and default(T) is returned, which is null
            // for the JObject replies used here.
            T tReturn = default(T);

            for (int iIndex = 0; iIndex < tries; iIndex++)
            {
                // Exceptions from funFunction or funCheck are not caught, so one throw ends all
                // remaining tries.
                tReturn = funFunction();
                var result = funCheck(tReturn);

                if (result == true)
                {
                    // With tries 10 and a check that first passes on the third value, funFunction
                    // runs three times and the third value is returned.
                    break;
                }
            }

            // When no value passes the check, this is the value from the final try.
            return tReturn;
        }

        /// <summary>
        /// 聊天-新建群
        /// </summary>
        /// <returns></returns>
        public MCServerResult<MCGroup> ChatCreateGroup(string strGroupId, string strName, List<string> listMember, bool isRename = false)
        {
            // Creates a group, or with a gid updates one. The member list goes as a JSON array
            // under the key "memebers", spelled as the server expects here.
            string strURL = CHAT_CREATE_GROUP;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            // is_name is "1" when isRename is true, and "0" by default.
            dicParameter.Put("is_name", isRename ? "1" : "0");
            // A null or empty group id is sent as "0".
            if (string.IsNullOrEmpty(strGroupId))
            {
                strGroupId = "0";
            }
            dicParameter.Put("gid", strGroupId);

            // The indexer sets station to "1", overwriting any existing value instead of throwing
            // like Add.
            dicParameter["station"] = "1";
            dicParameter.Add("name", strName);
            dicParameter.Put("memebers", JsonConvert.SerializeObject(listMember));

            var joResult = ForRunReturnCheck(() =>
            {
                // Uses the four-argument GetRemoteJson form with false and true, unlike the
                // two-flag calls elsewhere.
                return GetRemoteJson(strURL, false, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mstResult = ParseResult<MCGroup>(joResult);
            return mstResult;
        }

        /// <summary>
        /// 聊天-群增加用户
        /// </summary>
        /// <returns></returns>
        public MCServerResult ChatGroupAddMember(string strGroupId, List<string> listMember)
        {
            string strURL = CHAT_ADD_MEMBER;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("gid", strGroupId);
            // Members are sent as a JSON array under "memebers", the same key name ChatCreateGroup
            // uses.
            dicParameter.Put("memebers", JsonConvert.SerializeObject(listMember));

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mstResult = ParseResult(joResult);
            return mstResult;
        }

        /// <summary>
        /// 聊天-群删除用户
        /// </summary>
        /// <returns></returns>
        public MCServerResult ChatGroupRemoveMember(string strGroupId, List<string> listMember)
        {
            // Mirrors ChatGroupAddMember on CHAT_REMOVE_MEMBER, with the same "memebers" array
            // key.
            string strURL = CHAT_REMOVE_MEMBER;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("gid", strGroupId);
            dicParameter.Put("memebers", JsonConvert.SerializeObject(listMember));

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });
            var mstResult = ParseResult(joResult);
            return mstResult;
        }
        /// <summary>
        /// 聊天-群改名
        /// </summary>
        /// <returns></returns>
        public MCServerResult ChatGroupRename(string strGroupId, string strGroupName)
        {
            // Renames the group identified by gid to strGroupName.
            string strURL = CHAT_RENAME_GROUP;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("gid", strGroupId);
            dicParameter.Add("name", strGroupName);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mstResult = ParseResult(joResult);
            return mstResult;
        }


        /// <summary>
        /// 聊天-群公告
        /// </summary>
        /// <returns></returns>
        public MCServerResult ChatGroupNotice(string strGroupId, string strGroupNotice)
        {
            string strURL = CHAT_NOTICE_GROUP;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("gid", strGroupId);
            // The notice text is sent under "content".
            dicParameter.Add("content", strGroupNotice);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mstResult = ParseResult(joResult);
            return mstResult;
        }

        /// <summary>
        /// 聊天-自行加群
        /// </summary>
        /// <param name="strGroupId"></param>
        /// <returns></returns>
        public MCServerResult<MCGroup> ChatJoinGroup(string strGroupId)
        {
            // Joins the group identified by gid. The result node is converted to MCGroup.
            string strURL = CHAT_JOIN_GROUP;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Put("gid", strGroupId);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mstResult = ParseResult<MCGroup>(joResult);
            return mstResult;
        }

        /// <summary>
        /// 聊天-自行退群
        /// </summary>
        /// <returns></returns>
        public MCServerResult ChatLeaveGroup(string strGroupId)
        {
            // Leaves the group. Only gid is sent besides the user parameters.
            string strURL = CHAT_LEAVE_GROUPS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("gid", strGroupId);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mstResult = ParseResult(joResult);
            return mstResult;
        }

        /// <summary>
        /// 聊天-解散群
        /// </summary>
        /// <returns></returns>
        public MCServerResult ChatDeleteGroup(string strGroupId)
        {
            // Dissolves the group. The fixed is_delete "1" goes with gid.
            string strURL = CHAT_DELETE_GROUPS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("gid", strGroupId);
            dicParameter.Add("is_delete", "1");

            var joResult = ForRunReturnCheck(() =>
            {
                // The short lambda is equivalent to the block-bodied checks above: it accepts the
                // first reply.
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) => true);

            var mstResult = ParseResult(joResult);
            return mstResult;
        }

        #endregion 用户相关

        #region 邮件

        /// <summary>
        /// 邮件-获取邮件列表及信息
        /// </summary>
        /// <returns></returns>
        public MCServerResult<JObject> MailGetInfos(int _type)
        {
            // Queries USER_EMAILS with a type filter. The result node is returned as a JObject.
            string strURL = USER_EMAILS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            // _type is sent as decimal text, so 2 becomes "2".
            dicParameter.Put("type", _type + "");

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            MCServerResult<JObject> mssResult = ParseResult<JObject>(joResult);
            return mssResult;
        }

        /// <summary>
        /// 邮件-获取邮件列表及信息
        /// </summary>
        /// <returns></returns>
        public MCServerResult<JObject> MailGetInfos(int _type, string gid)
        {
            // Same as the one-argument overload with gid added. Add is used here, while Put is
            // used in the overload above.
            string strURL = USER_EMAILS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("type", _type + "");
            dicParameter.Add("gid", gid);

            // The expression-bodied lambdas give the same single-request behavior as the block
            // forms elsewhere.
            var joResult = ForRunReturnCheck(() => GetRemoteJson(strURL, true, dicParameter), (x) => true);
            MCServerResult<JObject> mssResult = ParseResult<JObject>(joResult);
            return mssResult;
        }


        /// <summary>
        /// 邮件-获取单个邮箱信息
        /// </summary>
        /// <param name="strEmail"></param>
        public MCServerResult<MCMail> MailGetInfo(string strEmail)
        {
            // Asks USER_EMAILS for one mailbox by mail address instead of by type.
            string strURL = USER_EMAILS;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Add("mail", strEmail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mssResult = ParseResult<MCMail>(joResult);
            // Passes the returned MCMail to Mail.UpdateData before returning, so shared mail state
            // changes as a side effect of this call.
            Mail.UpdateData(mssResult.Result);
            return mssResult;
        }

        /// <summary>
        /// 邮箱-保存邮箱设置
        /// </summary>
        /// <returns></returns>
        public MCServerResult MailSetInfo(MCMail mcmMail)
        {
            // Sends the mailbox settings to MAIL_VALIDATE, which the field summary describes as
            // the check before account settings change.
            string strURL = MAIL_VALIDATE;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            // The password is sent only when pwd is non-empty. Otherwise mail_pswd is left out of
            // the request.
            if (!String.IsNullOrEmpty(mcmMail.pwd))
            {
                dicParameter.Put("mail_pswd", mcmMail.pwd);
            }

            // Anything other than true sends "0".
            dicParameter.Put("isautocheckmail", ((true == mcmMail.isautocheckmail) ? "1" : "0"));
            // The port is sent as decimal text, so 465 becomes "465".
            dicParameter.Put("smtp_port", mcmMail.smtpPort.ToString());
            dicParameter.Put("smtp_server", mcmMail.smtpServer);
            dicParameter.Put("smtp_uid", mcmMail.smtpUID);
            dicParameter.Put("mail", mcmMail.mail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 聊天设置
        /// </summary>
        /// <returns></returns>
        public MCServerResult<JObject> MailSetting(string strMail)
        {
            // Reads the settings for one mailbox. The result node is returned as a JObject.
            string strURL = MAIL_SETTING;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();
            dicParameter.Put("mail", strMail);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });
            var mcssResult = ParseResult<JObject>(joResult);
            return mcssResult;
        }

        #endregion 邮件

        #region 其他相关

        /// <summary>
        /// OA-检查是否存在OA
        /// </summary>
        /// <returns></returns>
        public bool OAUserCheck()
        {
            // Returns true only when the reply's code reads "OA_OK".
            string strURL = OA_USER_CHECK;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            // A null reply counts as false instead of throwing.
            if (null == joResult)
            {
                return false;
            }

            // If the reply has no code key, joResult["code"] is null and ToString throws.
            return "OA_OK".Equals(joResult["code"].ToString());
        }

        /// <summary>
        /// OA-获取OA连接参数
        /// </summary>
        /// <returns></returns>
        public MCServerResult<JObject> OAHasBinding()
        {
            // Fetches OA connection parameters. The result node is returned as a JObject.
            string strURL = OA_HAS_BINDING;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mssResult = ParseResult<JObject>(joResult);
            return mssResult;
        }

        /// <summary>
        /// OA-检查使用OA关联登录的参数
        /// </summary>
        public MCServerResult OACheckParameter()
        {
            // Only the status fields of the reply are kept.
            string strURL = OA_CHECK_PARAMETER;

            Dictionary<string, string> dicParameter = GetUserInfoParameter();

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 其它-检测是否是企业邮箱
        /// </summary>
        /// <param name="strDomain">服务器域</param>
        public bool EmailUserCheck(string strDomain)
        {
            // Needs no login: it sends just the domain and uses PostRemoteJson instead of
            // GetRemoteJson.
            string strURL = MAIL_HAS;

            Dictionary<string, string> dicParameter = new Dictionary<string, string>();
            dicParameter.Add("domain", strDomain);

            var joResult = ForRunReturnCheck(() =>
            {
                // PostRemoteJson takes only the URL and the parameters.
                return PostRemoteJson(strURL, dicParameter);
            }, (x) =>
            {
                return true;
            });

            if (null == joResult)
            {
                return false;
            }

            // True only when code reads "EM_OK". A null reply was already mapped to false above.
            return "EM_OK".Equals(joResult["code"].ToString());
        }

        /// <summary>
        /// 应用-上传日志
        /// </summary>
        /// <returns></returns>
        public MCServerResult WriteAppLog(string code, string user_id, string message)
        {
            // Sends a log entry with no token, so it works before login. The code, user id and
            // message fields are supplied by the caller.
            string strURL = APP_LOG;

            Dictionary<string, string> dicParameter = new Dictionary<string, string>();
            dicParameter.Add("code", code);
            dicParameter.Add("user_id", user_id);
            dicParameter.Add("message", message);

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mssResult = ParseResult(joResult);
            return mssResult;
        }

        /// <summary>
        /// 应用-检查更新
        /// </summary>
        /// <returns></returns>
        public MCServerResult<JObject> AppUpdate()
        {
            // Sends the user parameters, which include version, so the server can compare against
            // the running build.
            string strURL = APP_UPDATE;

            Dictionary<string, string> dicParameter = this.GetUserInfoParameter();

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, true, dicParameter);
            }, (x) =>
            {
                return true;
            });
            MCServerResult<JObject> mssResult = ParseResult<JObject>(joResult);
            return mssResult;
        }

        /// <summary>
        /// 应用-登录报告
        /// </summary>
        /// <param name="blnIsSucceed"></param>
        /// <param name="strError"></param>
        /// <returns></returns>
        public bool AppReport(string strMail, bool blnIsSucceed, string strError)
        {
            // Reports a login attempt through PostRemoteJson. status "2" means success and "1"
            // failure, and strError goes in message.
            string strURL = APP_REPORT;

            Dictionary<string, string> dicParameter = this.GetUserInfoParameter();
            dicParameter.Add("mail", strMail);

            dicParameter.Add("status", (blnIsSucceed ? "2" : "1"));
            dicParameter.Add("message", strError);
            // record_version repeats Version.VERSION, which GetUserInfoParameter already sends as
            // "version".
            dicParameter.Add("record_version", Version.VERSION);

            var joResult = ForRunReturnCheck(() =>
            {
                return PostRemoteJson(strURL, dicParameter);
            }, (x) =>
            {
                return true;
            });

            // A missing reply or a reply without code counts as false, so this method never
            // indexes a missing key.
            if ((null == joResult) || (!joResult.ContainsKey("code")))
            {
                return false;
            }

            // True only for the exact code text "OK".
            return "OK".Equals(joResult["code"].ToString());
        }

        /// <summary>
        /// 应用-取ACP服务器时间
        /// </summary>
        /// <returns></returns>
        public MCServerResult<long> AppSystemTime()
        {
            // Reads the server clock. It sends no parameters and converts the result node to long.
            string strURL = APP_SYSTEM_TIME;

            Dictionary<string, string> dicParameter = new Dictionary<string, string>();

            var joResult = ForRunReturnCheck(() =>
            {
                // The false flag and the empty dictionary differ from the user-bound calls, so no
                // token is needed.
                return GetRemoteJson(strURL, false, dicParameter);
            }, (x) =>
            {
                return true;
            });

            MCServerResult<long> mssResult = ParseResult<long>(joResult);
            return mssResult;
        }

        /// <summary>
        /// 应用-获取服务器配置
        /// </summary>
        /// <returns></returns>
        public MCServerResult<JObject> GetAppConfig()
        {
            // Reads the server configuration without user parameters, so it can run before login.
            string strURL = APP_CONFIG;
            Dictionary<string, string> dicParameter = new Dictionary<string, string>();

            var joResult = ForRunReturnCheck(() =>
            {
                return GetRemoteJson(strURL, false, dicParameter);
            }, (x) =>
            {
                return true;
            });

            var mssResult = ParseResult<JObject>(joResult);
            return mssResult;
        }

        #endregion 其他相关

        #region 公用方法

        /// <summary>
        /// 生成用户相关的验证信息
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetUserInfoParameter(bool is_auth = false)
        {
            // Starts every user-bound request with the same four fields. Callers then add their
            // own keys.
            Dictionary<string, string> dicParameter = new Dictionary<string, string>();

            // Reads the token from the shared Mail.Info, so this throws if Mail.Info or user_info
            // is null.
            dicParameter.Add("token", Mail.Info.user_info.token);
            dicParameter.Add("agent", Version.AGENT);
            dicParameter.Add("version", Version.VERSION);

            // oauth is "1" when the oa_access request setting is on, and "0" otherwise.
            dicParameter.Add("oauth", ConfigFile.Setting.Request[SettingRequest.Opt.oa_access] ? "1" : "0");

            // Only calls that pass true get the machine fields. These are the login, device, email
            // list, chat delete, single message, group info and async check calls.
            if (is_auth)
            {
                // By default pc_sn combines the machine name and MCTools.MacAddrs() with two
                // hyphens, so machine PC1 with MacAddrs returning X gives "PC1--X".
                string pc_sn = String.Format("{0}--{1}", Environment.MachineName, MCTools.MacAddrs());
                // When the mac_addr option is on, pc_sn is replaced by the MacAddrs value alone,
                // without the machine name.
                if (ConfigFile.Setting.Option[SettingOption.Opt.mac_addr] == true)
                {
                    pc_sn = MCTools.MacAddrs();
                }
                dicParameter.Add("pc_sn", pc_sn);
                // platform is "4" when IsServer() returns true and "1" otherwise.
                dicParameter.Add("platform", (IsServer() ? "4" : "1"));
            }

            // A new dictionary is returned on each call, so callers may add keys without affecting
            // other requests.
            return dicParameter;
        }

        /// <summary>
        /// 生成系统语言相关信息
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetLocaleParameter()
        {
            // Builds a one-entry dictionary with the mail locale from ConfigFile settings.
            Dictionary<string, string> dicParameter = new Dictionary<string, string>();

            string strMailLocale = ConfigFile.Setting.Request.MailLocale;
            dicParameter.Add("locale", strMailLocale);

            return dicParameter;
        }

        /// <summary>
        /// 方法重载  解析JObject 结果
        /// </summary>
        private MCServerResult ParseResult(JObject joResult)
        {
            // Untyped parse: only the status fields are copied, and any "result" node in the reply
            // is ignored.
            var mcssResult = new MCServerResult();

            // The shared helper reads code, error, message and synctoken. A null joResult throws
            // there.
            ParseResult(joResult, mcssResult);
            return mcssResult;
        }

        /// <summary>
        /// 方法重载  解析JObject 结果为MCServerResult<T>类型
        /// </summary>
        private MCServerResult<T> ParseResult<T>(JObject joResult)
        {
            // Typed parse: status fields first, then the "result" node converted to T.
            var mcssResult = new MCServerResult<T>();

            ParseResult(joResult, mcssResult);

            // A missing or null result leaves Result at default(T), for example 0 for int or null
            // for a class.
            if (joResult["result"] != null)
            {
                // Get<T> converts the token to T. A shape that does not fit T raises an exception
                // from that conversion.
                mcssResult.Result = joResult["result"].Get<T>();
            }

            return mcssResult;
        }

        /// <summary>
        /// 方法重载  解析JObject 结果为MCServerResult<T,T>类型
        /// </summary>
        private MCServerResult<T1, T2> ParseResult<T1, T2>(JObject joResult)
        {
            // Two-result parse: result1 and result2 are set only when both keys are present.
            MCServerResult<T1, T2> mcssResult = new MCServerResult<T1, T2>();

            ParseResult(joResult, mcssResult);
            // If either key is missing, neither result is set, so both stay at their defaults.
            if (joResult["result1"] != null && joResult["result2"] != null)
            {
                // Each node is turned back into JSON text and deserialized, so for example result1
                // [1,2] becomes a List<int> when T1 is List<int>.
                mcssResult.Result1 = JsonConvert.DeserializeObject<T1>(joResult["result1"].ToString());
                mcssResult.Result2 = JsonConvert.DeserializeObject<T2>(joResult["result2"].ToString());
            }
            return mcssResult;
        }

        /// <summary>
        /// Copies the status fields into an existing result. Each key is optional, and a missing
        /// key leaves that field at its current value.
        /// </summary>
        private void ParseResult(JObject joResult, MCServerResult mcsrResult)
        {
            if (joResult.ContainsKey("code"))
            {
                // code is converted to int. A reply such as OA_OK would not fit, which is why
                // OAUserCheck and EmailUserCheck read code as a string.
                mcsrResult.Code = joResult["code"].Get<int>();
            }

            if (joResult.ContainsKey("error"))
            {
                // error is copied as text. For example, "request" marks a still-running job in
                // CheckAsyncResult.
                mcsrResult.Error = joResult["error"].ToString();
            }

            // message is copied as plain text without any parsing.
            if (joResult.ContainsKey("message"))
            {
                mcsrResult.Message = joResult["message"].ToString();
            }

            // synctoken is passed through as text so that callers can track sync state.
            if (joResult.ContainsKey("synctoken"))
            {
                mcsrResult.SyncToken = joResult["synctoken"].ToString();
            }
        }

        #endregion 公用方法
    }
}
