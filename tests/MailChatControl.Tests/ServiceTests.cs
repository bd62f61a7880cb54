/*
 * Checks notice delivery and reading, OA and enterprise-mail checks, and application service calls
 * against the test API server. Calls that take no mail argument act on whichever mailbox signed in
 * last, so the order of SignIn calls decides which user each assertion sees.
 */
using System.Collections.Generic;
using System.Linq;
using MailChatControl;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MailChatControl.Tests
{
    [Collection("ApiServer")]
    public class ServiceTests
    {
        private readonly MCServer mServer = MCServer.Instance;

        [Fact]
        public void NoticesAreSentCountedAndRead()
        {
            string strSender = ApiServerFixture.NewMail("tia");
            string strReader = ApiServerFixture.NewMail("uma");
            ApiServerFixture.SignIn(strReader);
            ApiServerFixture.SignIn(strSender);
            // A comma-separated list of two addresses reports two recipients in Message.
            Assert.Equal("2", mServer.SendSystemNotice("first", "a", strReader + "," + strSender, false, false).Message);
            // With the fourth argument true, the recipient is given as the domain part of the
            // address.
            Assert.Equal("1", mServer.SendSystemNotice("second", "b", strReader.Split('@')[1], true, false).Message);
            // A notice sent with the last argument true still counts one recipient but is left out
            // of the reader's unread count and list below.
            Assert.Equal("1", mServer.SendSystemNotice("test", "c", strReader, false, true).Message);

            // Signing in again switches the current user back to the reader, since the sender
            // signed in last.
            ApiServerFixture.SignIn(strReader);
            Assert.Equal(2, mServer.GetUnreadSystemNoticesCount());
            var jaNotices = JArray.Parse(mServer.GetSystemNotices(0).Message);
            // The list comes newest first, so "second" precedes "first".
            Assert.Equal(new[] { "second", "first" }, jaNotices.Select(x => (string)x["subject"]));
            Assert.True(mServer.ReadNotice((string)jaNotices[0]["id"]));
            // An unknown notice id returns false and leaves the unread count unchanged.
            Assert.False(mServer.ReadNotice("999999"));
            Assert.Equal(1, mServer.GetUnreadSystemNoticesCount());
            // With arguments 1 and 1, only the older notice, "first", comes back.
            Assert.Equal("first", (string)JArray.Parse(mServer.GetSystemNotices(1, 1).Message).Single()["subject"]);
        }

        [Fact]
        public void OAAndEnterpriseMailChecksFollowTheSignIn()
        {
            string strPlain = ApiServerFixture.NewMail("vic");
            ApiServerFixture.SignIn(strPlain);
            // A plain sign-in fails the OA checks, and the parameter check reports "oa".
            Assert.False(mServer.OAUserCheck());
            Assert.Equal("oa", mServer.OACheckParameter().Error);

            string strOA = ApiServerFixture.NewMail("wes");
            // Signing in with the second argument true makes the OA checks below succeed.
            ApiServerFixture.SignIn(strOA, true);
            Assert.True(mServer.OAUserCheck());
            Assert.True(mServer.OACheckParameter().IsSucceed);
            Assert.True((bool)mServer.OAHasBinding().Result["oa"]);

            string strDomain = strOA.Split('@')[1];
            // The OA user's domain passes the enterprise-mail check, and an unknown domain fails.
            Assert.True(mServer.EmailUserCheck(strDomain));
            Assert.False(mServer.EmailUserCheck("nobody.test"));
            // The result maps each requested domain to its own true or false answer.
            var dicBeian = mServer.UserOfficeBeian(new List<string> { strDomain, "nobody.test" }).Result;
            Assert.True(dicBeian[strDomain]);
            Assert.False(dicBeian["nobody.test"]);
        }

        [Fact]
        public void ApplicationServicesAnswer()
        {
            string strMail = ApiServerFixture.NewMail("xia");
            ApiServerFixture.SignIn(strMail);
            JObject joUpdate = mServer.AppUpdate().Result;
            // The update flag is true exactly when the server's version differs from the client's
            // VERSION.
            Assert.Equal((string)joUpdate["version"] != MailChatControl.Version.VERSION, (bool)joUpdate["update"]);
            Assert.True(mServer.AppSystemTime().Result > 1700000000);
            Assert.True(mServer.GetAppConfig().Result.Count > 0);
            Assert.True(mServer.WriteAppLog("E1", strMail, "crash").IsSucceed);
            // An empty log code is refused with "code".
            Assert.Equal("code", mServer.WriteAppLog("", strMail, "crash").Error);
            Assert.True(mServer.AppReport(strMail, true, ""));
            // A report with no mail and a false flag returns false.
            Assert.False(mServer.AppReport("", false, "no mail"));
        }
    }
}
