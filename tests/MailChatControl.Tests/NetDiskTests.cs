/*
 * Drives the net disk calls of the shared MCServer for one signed-in mailbox through a single
 * ordered scenario. It covers folder creation and its error codes, upload and chunk checks,
 * listings, renaming, deleting, and refusal for a mailbox that never signed in. Each step relies
 * on the entries made by the steps before it, so later counts and listings change if earlier calls
 * are added or removed.
 */
using System.Linq;
using MailChatControl;
using Xunit;

namespace MailChatControl.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one after another, which keeps these tests from racing on
    /// the shared MCServer.Instance and signed-in mail state.
    /// </summary>
    [Collection("ApiServer")]
    public class NetDiskTests
    {
        private readonly MCServer mServer = MCServer.Instance;

        [Fact]
        public void FoldersAndFilesAreCreatedListedRenamedAndDeleted()
        {
            string strMail = ApiServerFixture.NewMail("sam");
            ApiServerFixture.SignIn(strMail);
            Assert.True(mServer.CheckIsDesktopUser(strMail).IsSucceed);
            Assert.Contains("/netdisk/", mServer.GetAutoLoginUrl(strMail).Message);

            Assert.True(mServer.CreateNetDiskPath(strMail, "docs").IsSucceed);
            Assert.True(mServer.CreateNetDiskPath(strMail, "docs/2026").IsSucceed);
            // A duplicate folder gives "exists", a missing parent gives "path", and nine segments
            // exceed the depth allowed, giving "depth".
            Assert.Equal("exists", mServer.CreateNetDiskPath(strMail, "docs").Error);
            Assert.Equal("path", mServer.CreateNetDiskPath(strMail, "none/deeper").Error);
            Assert.Equal("depth", mServer.CreateNetDiskPath(strMail, "docs/2026/3/4/5/6/7/8/9").Error);

            Assert.False(mServer.GetNetDiskUploadInfo(strMail, "docs/2026/plan.txt", "md5a").Result.exist);
            Assert.True(mServer.GetNetDiskUploadInfo(strMail, "docs/copy.txt", "md5a").Result.exist);
            // The chunk count passed in comes back in Message, while zero chunks is refused with
            // "chunks".
            Assert.Equal("3", mServer.GetNetDiskUploadChunks(strMail, "docs/2026/plan.txt", "md5a", 1024, 3).Message);
            Assert.Equal("chunks", mServer.GetNetDiskUploadChunks(strMail, "docs/2026/plan.txt", "md5a", 1024, 0).Error);
            Assert.Equal(1024, mServer.GetNetDiskFileInfo(strMail, "docs/2026/plan.txt").Result.size);

            Assert.Equal(new[] { "docs", "docs/2026" }, mServer.GetNetDiskDirs(strMail).Result.Select(x => x.path));
            Assert.Equal(new[] { "docs/2026/plan.txt" }, mServer.GetNetDiskFiles(strMail, false, "docs/2026").Result.Select(x => x.path));
            // The four entries are both folders plus plan.txt and copy.txt, so passing false lists
            // folders as well as files.
            Assert.Equal(4, mServer.GetNetDiskFiles(strMail, false).Result.Count);

            // Only the last segment is renamed, and the file inside follows to docs/old/plan.txt.
            Assert.True(mServer.RenameNetDisk(strMail, "docs/2026", "old", true).IsSucceed);
            Assert.Equal("plan.txt", mServer.GetNetDiskFileInfo(strMail, "docs/old/plan.txt").Result.name);
            Assert.True(mServer.DeleteNetDisk(strMail, "docs/old", true).IsSucceed);
            // Deleting the same path twice fails with "path".
            Assert.Equal("path", mServer.DeleteNetDisk(strMail, "docs/old", true).Error);
            Assert.Equal(new[] { "docs", "docs/copy.txt" }, mServer.GetNetDiskFiles(strMail, false).Result.Select(x => x.path));

            // A mailbox that never signed in is refused with "not_user".
            var mndrOther = mServer.GetNetDiskDirs(ApiServerFixture.NewMail("other"));
            Assert.Equal("not_user", mndrOther.Error);
            Assert.False(mndrOther.IsSucceed);
        }
    }
}
