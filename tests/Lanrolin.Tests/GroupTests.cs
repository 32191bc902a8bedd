using System;
using System.Linq;
using Tasks.Demo;
using UnityEngine;
using Xunit;
using static PlayerSession;

public class GroupTests
{
    [Fact]
    public void E14_AGuideCreatesAGroupAndAMemberFollowsTheGuidesCommands()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        using var guide = Meet(exhibition, "Gleb", "Guide");
        string annaId = On(() => LanrolinApplication.Instance.CloudProvider.LocalUserProfile.CommunicationId);

        // as a guide at a stand: the group and its voice channel
        On(() => exhibition.LocalVisitor.transform.position = new Vector3(-15, 0, 15));
        WaitFor(() => Voice.Members("public.1.11@mtu1xp.vivox.com").Contains(annaId), 15, "the stand's voice channel joined");
        Type("GeneralWindow[0]._groupingVisual on");
        Type("GroupingWindow[0]._groupNameInput Tour A");
        Type("GroupingWindow[0].OnCreateGroupClick");
        WaitFor(() => exhibition.GroupManager.Group != null && exhibition.GroupManager.Group.IsLocalVisitorCreator, 5, "the group created");
        string chat = On(() => exhibition.GroupManager.Group.ChatName);
        WaitFor(() => Voice.Members(chat + "@mtu1xp.vivox.com").Contains(annaId), 15, "the group's voice channel joined");

        // the guide adds a visitor of the world channel; the visitor joins the group's voice channel; all come to the guide
        string glebId = Peer.Profile("Gleb", "Guide", "").CommunicationId;
        using var voice = new VoicePeer(Voice.Port, glebId, "Gleb Guide");
        string world = On(() => exhibition.CommunicationProvider.WorldExhibitionChannel.Channel.ToString());
        voice.Join(world);
        WaitFor(() => exhibition.CommunicationProvider.WorldExhibitionChannel.Participants.Count == 2, 10, "the visitor in the world channel");
        Type("GroupingWindow[0].OnAddMoreUsersClick");
        WaitForScreen("_displayName: Gleb Guide");
        Type("GroupingWindow[0].AddUserPage_OnSelectAllClick");
        Type("GroupingWindow[0].AddUserPage_OnAddClick");
        WaitFor(() => guide.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.PersonalMessage && BitConverter.ToInt32(m.data, 8) == (int)PersonalMessageType.GroupStatus && BitConverter.ToBoolean(m.data, 12)), 10, "the visitor told it is in the group");
        voice.Join(world.Replace("1.World", chat));
        WaitFor(() => exhibition.GroupManager.Group.Visitors.Any(), 10, "the visitor in the group");
        Type("GroupingWindow[0].OnTeleportAllToMeClick");
        WaitFor(() => guide.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.PersonalMessage && BitConverter.ToInt32(m.data, 8) == (int)PersonalMessageType.TeleportToAdmin), 5, "the group called to the guide");
        On(() => { exhibition.GroupManager.CloseGroup(); return true; });

        // as a member: another guide's group takes the visitor in, sends it to an interest point, lets it go
        var group = new VisitorsGroupHandler.VisitorsGroup("Tour B", "1.Group.gleb", false).Serialize();
        int local = On(() => exhibition.Multiplayer.LocalMultiplayerID);
        guide.Send(MessageType.PersonalMessage, local, PersonalMessageType.GroupStatus, true, group);
        WaitFor(() => exhibition.GroupManager.Group != null && exhibition.GroupManager.Group.Name == "Tour B", 5, "entering the group");
        WaitFor(() => Voice.Members("1.Group.gleb@mtu1xp.vivox.com").Contains(annaId), 15, "the group's voice channel joined");

        guide.Send(MessageType.PersonalMessage, local, PersonalMessageType.TeleportToInterestPoint, 1, 0);
        Vector3 place = On(() => exhibition.CurrentLocation.InterstPoints[1].VisitorsPoints[0].position);
        WaitFor(() => (exhibition.LocalVisitor.transform.position - place).magnitude < 0.3f, 5, "the visitor at the interest point");

        guide.Send(MessageType.PersonalMessage, local, PersonalMessageType.GroupStatus, false);
        WaitFor(() => exhibition.GroupManager.Group == null, 5, "leaving the group");
    }
}
