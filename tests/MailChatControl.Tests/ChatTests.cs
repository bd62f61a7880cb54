/*
 * Drives chat features through group events, because creating, renaming and posting a notice to a
 * group each leave a message in its log. One test checks unread counts, keyword search, recall,
 * deletion and pinning from both the member's and the owner's side. The other test saves a chosen
 * subset of messages as a history and reads it back. Switching users with SignIn changes whose
 * rights apply, and refusals come back as short codes in Error.
 */
using System.Collections.Generic;
using System.Linq;
using MailChatControl;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MailChatControl.Tests
{
    [Collection("ApiServer")]
    public class ChatTests
    {
        private readonly MCServer mServer = MCServer.Instance;

        [Fact]
        public void GroupEventsBecomeUnreadMessagesThatCanBeSearchedRecalledAndPinned()
        {
            string strOwner = ApiServerFixture.NewMail("ned");
            string strMember = ApiServerFixture.NewMail("ola");
            ApiServerFixture.SignIn(strMember);
            // The owner signs in last, so the group below is created by the owner with the member
            // in it.
            ApiServerFixture.SignIn(strOwner);
            string strGid = mServer.ChatCreateGroup(null, "launch", new List<string> { strMember }).Result.gid;
            mServer.ChatGroupNotice(strGid, "launch at noon");

            ApiServerFixture.SignIn(strMember);
            JToken jtChat = mServer.ChatGetChats(0).Result["chats"].Single();
            Assert.Equal(strGid, (string)jtChat["id"]);
            // Two unread messages: the group's creation and the notice.
            Assert.Equal(2, (int)jtChat["unread"]);
            Assert.Equal(0, mServer.ChatUserIM(strOwner).Result);

            var mccChat = new MCChat();
            mccChat.Info.mccType = MCContactType.群;
            mccChat.Info.id = strGid;
            // The text-type search for "noon" matches only the notice, whose id is kept for the
            // recall and delete steps.
            var jaFound = (JArray)mServer.ChatLog(mccChat, MCMessageType.文本, 0, 0, false, 10, "noon").Result["messages"];
            string strMessageId = (string)jaFound.Single()["id"];
            // Passing 1 here instead of the 10 used above returns a single message.
            Assert.Single(mServer.RunSucceedChatLog(mccChat, MCMessageType.所有, 0, 0, true, 1, "").Result["messages"]);
            // The per-type stats agree with the two unread messages above.
            Assert.Equal(2, (int)mServer.ChatLogStats(mccChat, MCMessageType.所有).Result.Single()["count"]);
            Assert.Equal("launch at noon", (string)mServer.ChatGetSingleMessage(2, strGid, strMessageId).Result["content"]);
            // The member neither sent the message nor is an admin, so recall fails with "sender"
            // and deletion for everyone fails with "admin".
            Assert.Equal("sender", mServer.ChatRecall(MCContactType.群, strGid, strMessageId).Error);
            Assert.Equal("admin", mServer.ChatDeleteMessage(strGid, strMessageId).Error);

            // The reset is what brings the unread count checked below down to 0.
            Assert.True(mServer.ChatReset(MCContactType.群, strGid).IsSucceed);
            Assert.True(mServer.ChatSetTop(MCContactType.群, strGid, true).IsSucceed);
            // With no server the unpin fails, and the pinned list below still holds the group, so
            // a failed call leaves the pin in place.
            ApiServerFixture.WithoutServer(() => Assert.False(mServer.ChatSetTop(MCContactType.群, strGid, false).IsSucceed));
            Assert.Equal(new[] { strGid }, mServer.ChatTopic().Result);
            jtChat = mServer.ChatGetChats(0).Result["chats"].First(x => (string)x["id"] == strGid);
            Assert.Equal(0, (int)jtChat["unread"]);
            Assert.True(mServer.ChatDelete(MCContactType.群, strGid).IsSucceed);
            // After the group chat is deleted, only the chat with the owner remains in the
            // member's list.
            Assert.Equal(new[] { strOwner }, mServer.ChatGetChats(0).Result["chats"].Select(x => (string)x["id"]));

            // Deleting with false removes the message only for this member, who then gets "id";
            // the owner still sees it below.
            Assert.True(mServer.UserChatDeleteMessage(false, strGid, strMessageId).IsSucceed);
            Assert.Equal("id", mServer.ChatGetSingleMessage(2, strGid, strMessageId).Error);

            ApiServerFixture.SignIn(strOwner);
            // The owner sent the notice, so the recall succeeds and the message stays readable
            // with recalled set to true.
            Assert.True(mServer.ChatRecall(MCContactType.群, strGid, strMessageId).IsSucceed);
            Assert.True((bool)mServer.ChatGetSingleMessage(2, strGid, strMessageId).Result["recalled"]);
            // The owner can also delete the message outright, after which it cannot be found.
            Assert.True(mServer.ChatDeleteMessage(strGid, strMessageId).IsSucceed);
            Assert.Equal("id", mServer.ChatGetSingleMessage(2, strGid, strMessageId).Error);
        }

        [Fact]
        public void ChatHistoryKeepsCopiesOfTheChosenMessages()
        {
            ApiServerFixture.SignIn(ApiServerFixture.NewMail("pam"));
            string strGid = mServer.ChatCreateGroup(null, "first", new List<string>()).Result.gid;
            mServer.ChatGroupRename(strGid, "second");
            var mccChat = new MCChat();
            mccChat.Info.id = strGid;
            mccChat.Info.mccType = MCContactType.群;
            // The log holds the creation and rename events, oldest first, so the first id is the
            // creation event.
            var listIds = mServer.ChatLog(mccChat, MCMessageType.所有, 0, 0, true, 10, "").Result["messages"].Select(x => (string)x["id"]).ToList();

            // The cast exposes the typed Result, which holds the new history's id.
            var mcsrCreated = (MCServerResult<string>)mServer.ChatCreateHostory(strGid, "names", listIds.Take(1).ToList());
            Assert.True(mcsrCreated.IsSucceed);
            var mcsrHistory = (MCServerResult<JObject>)mServer.ChatGetHistory(mcsrCreated.Result);
            Assert.True(mcsrHistory.IsSucceed);
            Assert.Equal("names", (string)mcsrHistory.Result["summary"]);
            // The history stores a copy, so the creation message still reads "first" after the
            // group was renamed.
            Assert.Equal("first", (string)mcsrHistory.Result["messages"].Single()["content"]);
            Assert.Equal("id", mServer.ChatGetHistory("999999").Error);
            ApiServerFixture.WithoutServer(() =>
            {
                Assert.False(mServer.ChatCreateHostory(strGid, "names", listIds).IsSucceed);
                Assert.False(mServer.ChatGetHistory(mcsrCreated.Result).IsSucceed);
            });
            // A token the server does not know is rejected with "token"; later tests call SignIn
            // again, which stores a fresh one.
            Mail.Info.user_info.token = "unknown";
            Assert.Equal("token", mServer.ChatCreateHostory(strGid, "names", listIds).Error);
        }
    }
}
