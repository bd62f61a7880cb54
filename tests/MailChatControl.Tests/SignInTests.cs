/*
 * Tests sign-in and verification flows: the stored token, the device check after user
 * authentication, async verification and chat check polling, how server errors fill Error, Code
 * and IsSucceed, and refusal of an unknown token.
 */
using System;
using MailChatControl;
using Xunit;

namespace MailChatControl.Tests
{
    [Collection("ApiServer")]
    public class SignInTests
    {
        private readonly MCServer mServer = MCServer.Instance;

        [Fact]
        public void SignInStoresTheTokenAndTheDeviceCheckFollowsUserAuthentication()
        {
            string strMail = ApiServerFixture.NewMail("ann");
            ApiServerFixture.SignIn(strMail);
            // The fixture records the URI of the last API call, and every call is expected to go
            // over https.
            Assert.Equal("https", ApiServerFixture.LastApiUri.Scheme);
            Assert.Equal(strMail, Mail.Info.mail);
            Assert.NotEmpty(Mail.Info.user_info.token);

            // The new-device check fails with "new_device" until UserAuthentication succeeds, so
            // these three calls must stay in this order.
            Assert.Equal("new_device", mServer.UserNewDevice().Error);
            Assert.True(mServer.UserAuthentication().IsSucceed);
            Assert.True(mServer.UserNewDevice().IsSucceed);
            // The PC login message includes this machine's name.
            Assert.Contains(Environment.MachineName, mServer.UserPCLogin(strMail).Message);
        }

        [Fact]
        public void AsyncVerifyPollsUntilTheOutcome()
        {
            string strMail = ApiServerFixture.NewMail("amy");
            // Async verification works without a prior SignIn.
            var mcsrResult = mServer.AsyncUserVerifyOffice(strMail, "secret");
            // Passing Error as the assertion message shows the server's error if verification
            // fails.
            Assert.True(mcsrResult.IsSucceed, mcsrResult.Error);

            Assert.Equal("password", mServer.AsyncUserVerifyOffice(strMail, "wrong").Error);
            ApiServerFixture.SignIn(strMail);
            // The known chat id reports done, and an unknown id gives "id".
            Assert.True((bool)mServer.ChatCheckAsync("1").Result["done"]);
            Assert.Equal("id", mServer.ChatCheckAsync("999999").Error);
        }

        [Fact]
        public void ServerErrorsReachErrorAndIsSucceed()
        {
            string strMail = ApiServerFixture.NewMail("bea");
            // An empty password yields Error "password", Code 1 and IsSucceed false together.
            var mcsrEmpty = mServer.UserValidateEIS(strMail, "");
            Assert.Equal("password", mcsrEmpty.Error);
            Assert.Equal(1, mcsrEmpty.Code);
            Assert.False(mcsrEmpty.IsSucceed);
            // An address without an at sign is refused with "mail".
            Assert.Equal("mail", mServer.UserValidateEIS("no-at-sign", "secret").Error);

            ApiServerFixture.SignIn(strMail);
            Assert.Equal("password", mServer.UserValidateEIS(strMail, "other").Error);
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            string strMail = ApiServerFixture.NewMail("cal");
            // Before sign-in, the mail lookup is refused with "mail".
            Assert.Equal("mail", mServer.MailGetInfo(strMail).Error);
            ApiServerFixture.SignIn(strMail);
            // Replacing the stored token makes the next call fail with "token", yet Mail.Info.mail
            // keeps the signed-in address.
            Mail.Info.user_info.token = "unknown";
            Assert.Equal("token", mServer.UserEmail().Error);
            Assert.Equal(strMail, Mail.Info.mail);
        }

        [Fact]
        public void UserValidateMailReturnsTheVerifyResult()
        {
            string strMail = ApiServerFixture.NewMail("dan");
            Assert.True(mServer.UserValidateMail(strMail, "secret").IsSucceed);
            // An empty password fails with "password" even after a successful validation for the
            // same mail.
            Assert.Equal("password", mServer.UserValidateMail(strMail, "").Error);
        }
    }
}
