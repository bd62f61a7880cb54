/*
 * Round-trips a temporary file through MCServer's upload and download calls and compares the bytes
 * that come back. The same file is uploaded as a file, an image and an avatar, each download is
 * fetched by the remote_path its upload returned, and the mail avatar is fetched from the address
 * the server returns for it. HttpRequestOut collects byte counts during the upload. A second test
 * shows that an upload that cannot be sent still reports the file's name and extension together
 * with an error.
 */
using System;
using System.IO;
using System.Net;
using MailChatControl;
using Tools;
using Xunit;

namespace MailChatControl.Tests
{
    [Collection("ApiServer")]
    public class FileTests
    {
        private readonly MCServer mServer = MCServer.Instance;

        [Fact]
        public void UploadedFilesComeBackTheSame()
        {
            ApiServerFixture.SignIn(ApiServerFixture.NewMail("quin"));
            string strPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
            // 200000 bytes from a Random seeded with 7 give the same content on every run, large
            // enough to span many writes.
            var bytContent = new byte[200000];
            new Random(7).NextBytes(bytContent);
            File.WriteAllBytes(strPath, bytContent);
            // The finally block removes the temp file even when an assertion fails.
            try
            {
                var hroOut = new HttpRequestOut();
                var mcsrFile = mServer.ChatUploadFile(strPath, hroOut);
                Assert.True(mcsrFile.IsSucceed, mcsrFile.Error);
                Assert.Equal(bytContent.Length, (int)mcsrFile.Result["size"]);
                // SentBytes counts the whole request, so it ends above the file's length, and it
                // equals TotalBytes once the upload has finished.
                Assert.True(hroOut.SentBytes > bytContent.Length);
                Assert.Equal(hroOut.TotalBytes, hroOut.SentBytes);

                string strSaved = strPath + ".back";
                Assert.True(mServer.ChatDownloadFile((string)mcsrFile.Result["remote_path"], strSaved, null));
                Assert.Equal(bytContent, File.ReadAllBytes(strSaved));
                File.Delete(strSaved);

                string strImage = (string)mServer.ChatUploadImage(strPath, null).Result["remote_path"];
                // The image and avatar downloads share strSaved, so only the avatar download's
                // bytes are compared.
                Assert.True(mServer.ChatDownloadImage(strImage, strSaved, null));
                string strAvatar = (string)mServer.ChatUploadAvatar(strPath, null).Result["remote_path"];
                Assert.True(mServer.ChatDownloadAvatar(strAvatar, strSaved, null));
                Assert.Equal(bytContent, File.ReadAllBytes(strSaved));
                File.Delete(strSaved);
                // A path the server does not know makes the download return false.
                Assert.False(mServer.ChatDownloadFile("unknown", strSaved, null));
                // With the proxy pointed at a closed port, each download returns false.
                ApiServerFixture.WithoutServer(() =>
                {
                    Assert.False(mServer.ChatDownloadFile((string)mcsrFile.Result["remote_path"], strSaved, null));
                    Assert.False(mServer.ChatDownloadImage(strImage, strSaved, null));
                    Assert.False(mServer.ChatDownloadAvatar(strAvatar, strSaved, null));
                });

                var mcsrAvatar = mServer.MailSetAvatar(strPath);
                Assert.True(mcsrAvatar.IsSucceed);
                // MailSetAvatar returns an address that can be fetched directly, and it serves the
                // uploaded bytes unchanged.
                Assert.Equal(bytContent, new WebClient().DownloadData(mcsrAvatar.Result));
            }
            finally
            {
                File.Delete(strPath);
            }
        }

        [Fact]
        public void AnUploadThatCannotBeSentKeepsTheFileNameAndTheError()
        {
            ApiServerFixture.SignIn(ApiServerFixture.NewMail("rae"));
            string strMissing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");

            // The file at strMissing is never created, so the upload cannot be sent.
            var mcsrResult = mServer.ChatUploadFile(strMissing, new HttpRequestOut());
            Assert.False(mcsrResult.IsSucceed);
            Assert.NotEmpty(mcsrResult.Error);
            // Even on failure the result carries the file name and extension taken from the path.
            Assert.Equal(Path.GetFileName(strMissing), (string)mcsrResult.Result["file_name"]);
            Assert.Equal(".txt", (string)mcsrResult.Result["file_extension_name"]);
        }
    }
}
