using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MailChatControl;
using Xunit;

namespace MailChatControl.Tests
{
    /// <summary>
    /// Starts the built stand-in (stubs/ApiServer) on a free loopback port and sends .NET's default
    /// proxy there, so MCServer's fixed host reaches it; stops it at the end.
    /// </summary>
    public class ApiServerFixture : IDisposable
    {
        private readonly Process mProcess;

        public ApiServerFixture()
        {
            var diRoot = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(diRoot.FullName, "MailChatControl.sln")))
            {
                diRoot = diRoot.Parent;
            }
            string strDll = Directory.GetFiles(Path.Combine(diRoot.FullName, "stubs", "ApiServer", "bin"), "ApiServer.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();

            var tlPort = new TcpListener(IPAddress.Loopback, 0);
            tlPort.Start();
            int inPort = ((IPEndPoint)tlPort.LocalEndpoint).Port;
            tlPort.Stop();

            string strUrl = "http://127.0.0.1:" + inPort;
            mProcess = Process.Start(new ProcessStartInfo("dotnet", "\"" + strDll + "\" --urls " + strUrl) { UseShellExecute = false });
            WebRequest.DefaultWebProxy = new WebProxy(strUrl, false);

            for (int iTry = 0; ; iTry++)
            {
                try
                {
                    using (var tcClient = new TcpClient("127.0.0.1", inPort))
                    {
                        break;
                    }
                }
                catch (SocketException) when (iTry < 300)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Signs in as a caller does: UserValidateEIS, then MailGetInfo, which stores the token.
        /// </summary>
        public static void SignIn(string strMail, bool blnOA = false)
        {
            Assert.True(MCServer.Instance.UserValidateEIS(strMail, "secret", blnOA).IsSucceed);
            Assert.True(MCServer.Instance.MailGetInfo(strMail).IsSucceed);
        }

        /// <summary>
        /// A mail address of a domain no other test uses.
        /// </summary>
        public static string NewMail(string strUser)
        {
            return strUser + "@" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".test";
        }

        public void Dispose()
        {
            mProcess.Kill();
            mProcess.WaitForExit();
        }
    }

    [CollectionDefinition("ApiServer")]
    public class ApiServerCollection : ICollectionFixture<ApiServerFixture>
    {
    }
}
