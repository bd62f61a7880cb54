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
    /// proxy there, so MCServer's fixed host reaches it; stops it at the end. The stand-in speaks plain
    /// HTTP, so MCServer's https requests to its host are sent on as http.
    /// </summary>
    public class ApiServerFixture : IDisposable
    {
        /// <summary>
        /// The last request that MCServer made to its API host, as MCServer made it.
        /// </summary>
        public static Uri LastApiUri;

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
            WebRequest.RegisterPrefix(MCServer.API_SERVER, new StandInRequestCreator());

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

        /// <summary>
        /// Runs acAction while no server answers: the default proxy points at a closed port.
        /// </summary>
        public static void WithoutServer(Action acAction)
        {
            IWebProxy iwpSaved = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1", false);
            try
            {
                acAction();
            }
            finally
            {
                WebRequest.DefaultWebProxy = iwpSaved;
            }
        }

        private class StandInRequestCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                LastApiUri = uri;
                return WebRequest.CreateHttp(new UriBuilder(uri) { Scheme = "http", Port = -1 }.Uri);
            }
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
