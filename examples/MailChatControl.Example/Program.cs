/*
 * A console program that signs in with the mail and password given as arguments, then runs several
 * MCServer calls in order and prints the code and error of each. It first registers a request
 * creator for the MCServer.API_SERVER prefix so that every later request to that prefix goes
 * through it. A failed sign-in ends the run with exit code 1, a wrong argument count with 2, and
 * otherwise it returns 0. The temporary files it creates are deleted before it returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using MailChatControl;
using Tools;

namespace MailChatControl.Example
{
    /// <summary>
    /// Signs in with a mail address and a password, then uses a few MCServer calls the way the client does.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly two arguments are required; anything else prints usage and returns 2.
            if (2 != args.Length)
            {
                Console.WriteLine("usage: MailChatControl.Example.exe <mail> <password>");
                return 2;
            }
            // This must happen before the first request, because WebRequest.Create chooses the
            // creator registered for the URL's prefix.
            WebRequest.RegisterPrefix(MCServer.API_SERVER, new StandInRequestCreator());
            string strMail = args[0];
            MCServer mcsServer = MCServer.Instance;

            var mcsrSignIn = mcsServer.UserValidateEIS(strMail, args[1]);
            Print("UserValidateEIS", mcsrSignIn, strMail);
            // Later calls need a signed-in account, so the run stops here with exit code 1.
            if (!mcsrSignIn.IsSucceed)
            {
                return 1;
            }
            var mcsrInfo = mcsServer.MailGetInfo(strMail);
            // The token is read from the static Mail.Info, not from mcsrInfo.
            Print("MailGetInfo", mcsrInfo, "token " + Mail.Info.user_info.token);

            string strFriend = "friend@" + strMail.Substring(strMail.IndexOf('@') + 1);
            var mcsrGroup = mcsServer.ChatCreateGroup(null, "Example group", new List<string> { strFriend });
            Print("ChatCreateGroup", mcsrGroup, mcsrGroup.Result == null ? "" : mcsrGroup.Result.gid + " " + string.Join(", ", mcsrGroup.Result.members));

            var mcsrGroups = mcsServer.ChatGetAllGroups(strMail);
            Print("ChatGetAllGroups", mcsrGroups, mcsrGroups.Result == null ? "" : mcsrGroups.Result["groups"].Count() + " group(s)");

            string strFile = Path.GetTempFileName();
            File.WriteAllText(strFile, "Hello from MailChatControl " + DateTime.Now);
            // A fresh progress holder is passed, and it is not read afterwards.
            var mcsrUpload = mcsServer.ChatUploadFile(strFile, new HttpRequestOut());
            Print("ChatUploadFile", mcsrUpload, mcsrUpload.Result == null ? "" : mcsrUpload.Result["remote_path"] + " (" + mcsrUpload.Result["size"] + " bytes)");
            if (mcsrUpload.IsSucceed)
            {
                string strBack = strFile + ".back";
                // The round trip runs only when the upload succeeded. The download goes to a
                // ".back" file next to the temporary file.
                bool blnDownloaded = mcsServer.ChatDownloadFile(mcsrUpload.Result["remote_path"].ToString(), strBack, null);
                Console.WriteLine("ChatDownloadFile: {0}, {1}", blnDownloaded, blnDownloaded ? File.ReadAllText(strBack) : "");
                // File.Delete does not throw when the file is missing, so this is also fine when
                // the download failed.
                File.Delete(strBack);
            }
            File.Delete(strFile);
            return 0;
        }

        /// <summary>
        /// Error is printed in quotes, so a null error shows as "" and looks the same as an empty
        /// one.
        /// </summary>
        private static void Print(string strCall, MCServerResult mcsrResult, string strWhat)
        {
            Console.WriteLine("{0}: code {1}, error \"{2}\", {3}", strCall, mcsrResult.Code, mcsrResult.Error, strWhat);
        }
    }
}
