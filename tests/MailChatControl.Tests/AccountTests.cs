/*
 * Checks adding, setting up and deleting extra mail accounts, and listing contacts, through
 * MCServer against the local API server that ApiServerFixture starts. Each test makes addresses
 * with NewMail, whose domain is new each time, so domain-wide lists hold only the users the test
 * itself signs in. MCServer.Instance is one shared object, and the most recent SignIn decides
 * which user every later call acts for, so the order of SignIn calls matters.
 */
using System.Collections.Generic;
using System.Linq;
using MailChatControl;
using Xunit;

namespace MailChatControl.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share one ApiServerFixture and do not run in parallel, which
    /// the shared MCServer.Instance session needs.
    /// </summary>
    [Collection("ApiServer")]
    public class AccountTests
    {
        private readonly MCServer mServer = MCServer.Instance;

        [Fact]
        public void MailAccountsAreAddedSetUpAndDeleted()
        {
            string strMail = ApiServerFixture.NewMail("eve");
            string strOther = ApiServerFixture.NewMail("eve2");
            ApiServerFixture.SignIn(strMail);

            // Adding the same address a second time fails with the "exists" code and a false
            // Result.
            Assert.True(mServer.UserAddMail(strOther, "pw", true).Result);
            var mcsrAgain = mServer.UserAddMail(strOther, "pw", true);
            Assert.Equal("exists", mcsrAgain.Error);
            Assert.False(mcsrAgain.Result);
            // The signed-in address is listed first, then the added one.
            Assert.Equal(new[] { strMail, strOther }, mServer.UserEmail().Result.Select(x => x.mail));
            Assert.Equal(2, mServer.MailGetInfos(1).Result["emails"].Count());
            Assert.True(mServer.UserGetMailStatus(strOther).Result);
            Assert.True(mServer.UserEmailPermission(strOther).IsSucceed);

            var mcmSetting = new MCMail { mail = strOther, smtpServer = "smtp.example.test", smtpPort = 465, smtpUID = "eve2", isautocheckmail = true };
            Assert.True(mServer.MailSetInfo(mcmSetting).IsSucceed);
            Assert.Equal(465, (int)mServer.MailSetting(strOther).Result["smtpPort"]);
            // A port of 0 is rejected with the "smtp_port" code.
            mcmSetting.smtpPort = 0;
            Assert.Equal("smtp_port", mServer.MailSetInfo(mcmSetting).Error);

            // Once deleted, the account reports a false status and resending its auth fails with
            // "mail".
            Assert.True(mServer.UserDeleteMail(strOther).Result);
            Assert.False(mServer.UserGetMailStatus(strOther).Result);
            Assert.Equal("mail", mServer.UserResendAuth(strOther).Error);
        }

        [Fact]
        public void ContactsListTheDomainAndTheGroupMembers()
        {
            string strFirst = ApiServerFixture.NewMail("fay");
            string strSecond = "gus@" + strFirst.Split('@')[1];
            ApiServerFixture.SignIn(strFirst);
            // The server's clock is read between the two sign-ins, so only the second user's
            // sign-in is newer than lonTime.
            long lonTime = mServer.AppSystemTime().Result;
            ApiServerFixture.SignIn(strSecond);

            var listAll = mServer.ContactEIS(0).Result["contacts"].Select(x => (string)x["mail"]);
            Assert.Equal(new[] { strFirst, strSecond }.OrderBy(x => x), listAll.OrderBy(x => x));
            // The change list since lonTime leaves out the first user, who signed in before that
            // time.
            Assert.DoesNotContain(strFirst, mServer.ContactAsyncEIS(lonTime, true).Result["contacts"].Select(x => (string)x["mail"]));

            string strOutside = ApiServerFixture.NewMail("hal");
            // A user from another domain reaches the personal contacts only through the group;
            // Single also proves nobody else is there.
            mServer.ChatCreateGroup(null, "team", new List<string> { strOutside });
            Assert.Equal(strOutside, (string)mServer.PersonalContactAsync().Result["contacts"].Single()["mail"]);
        }
    }
}
