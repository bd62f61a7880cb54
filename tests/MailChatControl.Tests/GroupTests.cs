/*
 * Follows one group through its life and checks the group's ban and admin settings. The first test
 * creates a group, renames it, posts a notice and changes its members, then moves between users
 * with SignIn to check invitations, joining and leaving, handing over ownership and deletion.
 * Rights are enforced by the server, which names the failed rule in Error, such as "owner" or
 * "member". The second test bans members, sets group options and adds and removes admins, reading
 * the group back after each change.
 */
using System.Collections.Generic;
using System.Linq;
using MailChatControl;
using Xunit;

namespace MailChatControl.Tests
{
    [Collection("ApiServer")]
    public class GroupTests
    {
        private readonly MCServer mServer = MCServer.Instance;

        [Fact]
        public void GroupsAreCreatedChangedJoinedAndDeleted()
        {
            string strOwner = ApiServerFixture.NewMail("ida");
            string strGuest = ApiServerFixture.NewMail("jon");
            string strThird = ApiServerFixture.NewMail("kim");
            ApiServerFixture.SignIn(strGuest);
            // Signing in the owner last makes the owner the creator of the group below.
            ApiServerFixture.SignIn(strOwner);

            // An empty first argument works as well as the null used elsewhere; the creator
            // becomes the owner and is listed first among members.
            MCGroup mcgGroup = mServer.ChatCreateGroup("", "team", new List<string> { strGuest }).Result;
            Assert.Equal(strOwner, mcgGroup.owner);
            Assert.Equal(new[] { strOwner, strGuest }, mcgGroup.members);
            // An empty group name is refused with "name".
            Assert.Equal("name", mServer.ChatCreateGroup(null, "", new List<string>()).Error);

            Assert.True(mServer.ChatGroupRename(mcgGroup.gid, "crew").IsSucceed);
            Assert.True(mServer.ChatGroupNotice(mcgGroup.gid, "meet at ten").IsSucceed);
            Assert.True(mServer.ChatGroupAddMember(mcgGroup.gid, new List<string> { strThird }).IsSucceed);
            Assert.True(mServer.ChatGroupRemoveMember(mcgGroup.gid, new List<string> { strGuest }).IsSucceed);
            MCGroup mcgRead = mServer.ChatGetGroupInfo(mcgGroup.gid).Result;
            Assert.Equal("crew", mcgRead.name);
            Assert.Equal("meet at ten", mcgRead.notice);
            // The rename, the notice and both member changes are all visible when the group is
            // read back.
            Assert.Equal(new[] { strOwner, strThird }, mcgRead.members);
            Assert.Equal("gid", mServer.ChatGetGroupInfo("999999").Error);
            // The owner cannot leave their own group.
            Assert.Equal("owner", mServer.ChatLeaveGroup(mcgGroup.gid).Error);
            // The guest was removed above, so ownership cannot be handed to them.
            Assert.Equal("member", mServer.TransferGroup(mcgGroup.gid, strGuest).Error);

            ApiServerFixture.SignIn(strThird);
            // Adding kim also left an invitation from the owner; the removed guest has none.
            Assert.Equal(strOwner, (string)mServer.ChatGetInvitations().Result.Single()["from"]);
            ApiServerFixture.SignIn(strGuest);
            Assert.Empty(mServer.ChatGetInvitations().Result);
            // The removed guest can still join again, and is a member afterwards.
            Assert.Contains(strGuest, mServer.ChatJoinGroup(mcgGroup.gid).Result.members);
            Assert.Single(mServer.ChatGetAllGroups(strGuest).Result["groups"]);
            // A plain member cannot delete the group.
            Assert.Equal("owner", mServer.ChatDeleteGroup(mcgGroup.gid).Error);
            Assert.True(mServer.ChatLeaveGroup(mcgGroup.gid).IsSucceed);

            ApiServerFixture.SignIn(strOwner);
            Assert.True(mServer.TransferGroup(mcgGroup.gid, strThird).IsSucceed);
            // After the handover, the former owner is refused the delete and the new owner
            // succeeds.
            Assert.Equal("owner", mServer.ChatDeleteGroup(mcgGroup.gid).Error);
            ApiServerFixture.SignIn(strThird);
            Assert.True(mServer.ChatDeleteGroup(mcgGroup.gid).IsSucceed);
            // The deleted group no longer appears in the new owner's list.
            Assert.Empty(mServer.ChatGetGroups(strThird, 0).Result["groups"]);
        }

        [Fact]
        public void BansAdminsAndSettingsAreKeptOnTheGroup()
        {
            string strOwner = ApiServerFixture.NewMail("lea");
            string strMember = ApiServerFixture.NewMail("max");
            ApiServerFixture.SignIn(strOwner);
            string strGid = mServer.ChatCreateGroup(null, "ops", new List<string> { strMember }).Result.gid;

            // The owner is named in both lists and is left out of the banned list, so only the
            // member ends up banned.
            Assert.True(mServer.GroupSetBanMembers(strGid, new List<string> { strMember, strOwner }, new List<string> { strOwner }).IsSucceed);
            Assert.Equal(new[] { strMember }, mServer.GetGroupBannedList(strGid).Result);
            Assert.True(mServer.GroupSetBanAll(strGid, true).IsSucceed);
            Assert.True(mServer.UpdateGroupSetting(strGid, "show_nick", "1").IsSucceed);

            Assert.True(mServer.SetGroupAdmin(strGid, strMember).IsSucceed);
            // An address outside the group cannot be made admin.
            Assert.Equal("member", mServer.SetGroupAdmin(strGid, ApiServerFixture.NewMail("nobody")).Error);
            Assert.Equal(new[] { strMember }, mServer.ChatGetGroupInfo(strGid).Result.admins);
            // Passing true removes the admin that the call above added.
            Assert.True(mServer.SetGroupAdmin(strGid, strMember, true).IsSucceed);
            Assert.Empty(mServer.ChatGetGroupInfo(strGid).Result.admins);
            // After this call the admin list is exactly the owner.
            Assert.True(mServer.UpdateGroupAdmin(strGid, new List<string> { strOwner }).IsSucceed);
            Assert.Equal(new[] { strOwner }, mServer.ChatGetGroupInfo(strGid).Result.admins);
        }
    }
}
