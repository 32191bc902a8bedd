/*
 * Walks one session through visitor groups from both sides, with a guide peer met in the
 * exhibition. First the local user is a member: a PersonalMessage takes it into a group, teleports
 * it to an interest point, it leaves, is taken in again and is let go. Then it acts as a guide: it
 * creates groups, adds world-channel visitors, calls them, sends them to a point, closes a group
 * and moves one to another event. Each stage depends on the state the last one left, so the steps
 * can't be reordered. Voice membership is checked on Voice by channel name plus a fixed suffix,
 * and PersonalMessage payloads by byte offset: the type at 0, the personal type at 8 and its
 * argument at 12.
 */
using System;
using System.Linq;
using LanrolinPlayer;
using Tasks.Demo;
using UnityEngine;
using Xunit;
using static PlayerSession;

public class GroupTests
{
    [Fact]
    public void E14_AMemberFollowsAGuidesGroupAndAGuideLeadsItsGroupToAPointAndAnotherEvent()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        using var guide = Meet(exhibition, "Gleb", "Guide");
        // The local user's communication id is what Voice lists as a channel member.
        string annaId = On(() => LanrolinApplication.Instance.CloudProvider.LocalUserProfile.CommunicationId);

        // as a member who has just entered (in the global zone): another guide's group takes the visitor in, sends it
        // to an interest point
        WaitFor(() => Voice.Members("public.1.Global@mtu1xp.vivox.com").Contains(annaId), 15, "the global zone's voice channel joined");
        // Serialized once and reused below to take the visitor in a second time.
        var group = new VisitorsGroupHandler.VisitorsGroup("Tour B", "1.Group.gleb", false).Serialize();
        int local = On(() => exhibition.Multiplayer.LocalMultiplayerID);
        // Addressed to the local id: GroupStatus true with a serialized group takes the visitor
        // in, and GroupStatus false alone lets it go.
        guide.Send(MessageType.PersonalMessage, local, PersonalMessageType.GroupStatus, true, group);
        WaitFor(() => exhibition.GroupManager.Group != null && exhibition.GroupManager.Group.Name == "Tour B", 5, "entering the group");
        WaitFor(() => Voice.Members("1.Group.gleb@mtu1xp.vivox.com").Contains(annaId), 15, "the group's voice channel joined");

        // Arguments 1 and 0 pick interest point 1 and its visitors point 0, the position the wait
        // compares with, within 0.3.
        guide.Send(MessageType.PersonalMessage, local, PersonalMessageType.TeleportToInterestPoint, 1, 0);
        Vector3 place = On(() => exhibition.CurrentLocation.InterstPoints[1].VisitorsPoints[0].position);
        WaitFor(() => (exhibition.LocalVisitor.transform.position - place).magnitude < 0.3f, 5, "the visitor at the interest point");

        // the member leaves from its group window, is taken in again, and let go by the guide
        Type("GeneralWindow[0]._groupingVisual on");
        Type("GroupingWindow[0].OnExitFromGroupClick");
        // Confirms the leave in the alert window.
        Type("AllertWindow[0]._yesButton");
        // Both the manager's group and the user's place in the group's voice channel must clear.
        WaitFor(() => exhibition.GroupManager.Group == null && !Voice.Members("1.Group.gleb@mtu1xp.vivox.com").Contains(annaId), 10, "leaving the group");
        Type("GeneralWindow[0]._groupingVisual off"); // the window closed itself; the toolbar's toggle stays on
        // Resending the same serialized group takes the visitor in again.
        guide.Send(MessageType.PersonalMessage, local, PersonalMessageType.GroupStatus, true, group);
        WaitFor(() => Voice.Members("1.Group.gleb@mtu1xp.vivox.com").Contains(annaId), 15, "the group's voice channel joined again");
        guide.Send(MessageType.PersonalMessage, local, PersonalMessageType.GroupStatus, false);
        WaitFor(() => exhibition.GroupManager.Group == null, 5, "leaving the group");

        // as a guide: the group and its voice channel
        Type("GeneralWindow[0]._groupingVisual on");
        // Type sets the input's text to Tour A.
        Type("GroupingWindow[0]._groupNameInput Tour A");
        Type("GroupingWindow[0].OnCreateGroupClick");
        // IsLocalVisitorCreator is true here, unlike for Tour B, which was sent by the guide.
        WaitFor(() => exhibition.GroupManager.Group != null && exhibition.GroupManager.Group.IsLocalVisitorCreator, 5, "the group created");
        // The chat name comes from the group the player made, not from a name fixed by the test.
        string chat = On(() => exhibition.GroupManager.Group.ChatName);
        WaitFor(() => Voice.Members(chat + "@mtu1xp.vivox.com").Contains(annaId), 15, "the group's voice channel joined");

        // the guide adds a visitor of the world channel; the visitor joins the group's voice channel; all come to the guide
        string glebId = Peer.Profile("Gleb", "Guide", "").CommunicationId;
        using var voice = new VoicePeer(Voice.Port, glebId, "Gleb Guide");
        string world = On(() => exhibition.CommunicationProvider.WorldExhibitionChannel.Channel.ToString());
        voice.Join(world);
        // Two participants: the local user and Gleb's voice.
        WaitFor(() => exhibition.CommunicationProvider.WorldExhibitionChannel.Participants.Count == 2, 10, "the visitor in the world channel");
        // a second visitor, selected too, leaves the exhibition before the guide presses Add
        var leaving = Meet(exhibition, "Lev", "Leaving");
        using var leavingVoice = new VoicePeer(Voice.Port, Peer.Profile("Lev", "Leaving", "").CommunicationId, "Lev Leaving");
        leavingVoice.Join(world);
        WaitFor(() => exhibition.CommunicationProvider.WorldExhibitionChannel.Participants.Count == 3, 10, "the second visitor in the world channel");
        Type("GroupingWindow[0].OnAddMoreUsersClick");
        WaitForScreen("_displayName: Gleb Guide");
        WaitForScreen("_displayName: Lev Leaving");
        // Both rows are selected, and then Lev's peer leaves; Add must still go through for Gleb
        // alone and reach the control page.
        Type("GroupingWindow[0].AddUserPage_OnSelectAllClick");
        leaving.Dispose();
        WaitFor(() => exhibition.GetVisitorByNetworkId(leaving.Id) == null, 10, "the second visitor gone");
        Type("GroupingWindow[0].AddUserPage_OnAddClick");
        WaitFor(() => Find<GroupingWindow>().Part("_controlGroupPage").activeSelf, 10, "the group's control page");
        leavingVoice.Dispose();
        // A true boolean at byte 12 of a GroupStatus means the visitor is taken in.
        WaitFor(() => guide.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.PersonalMessage && BitConverter.ToInt32(m.data, 8) == (int)PersonalMessageType.GroupStatus && BitConverter.ToBoolean(m.data, 12)), 10, "the visitor told it is in the group");
        // The group's channel name is the world channel's name with 1.World replaced by the
        // group's chat name.
        voice.Join(world.Replace("1.World", chat));
        WaitFor(() => exhibition.GroupManager.Group.Visitors.Any(), 10, "the visitor in the group");
        // its channel left and joined again within a moment: the list printed twice over shows the member once
        voice.Send(new Newtonsoft.Json.Linq.JObject { ["op"] = "leave", ["channel"] = world.Replace("1.World", chat) });
        voice.Join(world.Replace("1.World", chat));
        Wait(4);
        Assert.Single(Screen().Split('\n'), line => line.EndsWith("_displayName: Gleb Guide"));
        WaitFor(() => exhibition.GroupManager.Group.Visitors.Any(), 10, "the visitor in the group again");
        Type("GroupingWindow[0].OnTeleportAllToMeClick");
        // TeleportToAdmin is the personal type that calls the group to the guide.
        WaitFor(() => guide.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.PersonalMessage && BitConverter.ToInt32(m.data, 8) == (int)PersonalMessageType.TeleportToAdmin), 5, "the group called to the guide");

        // the guide sends the group to the interest point of the row it clicks, the second one
        Type("InterestPointRow[1].OnClick");
        Type("AllertWindow[0]._yesButton");
        WaitFor(() => guide.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.PersonalMessage && BitConverter.ToInt32(m.data, 8) == (int)PersonalMessageType.TeleportToInterestPoint
                                           && BitConverter.ToInt32(m.data, 12) == 1), 5, "the group sent to the second interest point");

        // the guide closes the group from the window: the visitor is let go
        Type("GroupingWindow[0].OnDeleteGroupClick");
        Type("AllertWindow[0]._yesButton");
        // Closing the group sends GroupStatus with false at byte 12.
        WaitFor(() => guide.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.PersonalMessage && BitConverter.ToInt32(m.data, 8) == (int)PersonalMessageType.GroupStatus && !BitConverter.ToBoolean(m.data, 12)), 10, "the visitor let go");
        Assert.Null(On(() => exhibition.GroupManager.Group));

        // a new group with the visitor
        Type("GroupingWindow[0]._groupNameInput Tour C");
        Type("GroupingWindow[0].OnCreateGroupClick");
        WaitFor(() => exhibition.GroupManager.Group?.Name == "Tour C", 5, "the new group created");
        // Gleb, still in the world channel, is listed again for the new group.
        WaitForScreen("_displayName: Gleb Guide");
        Type("GroupingWindow[0].AddUserPage_OnSelectAllClick");
        Type("GroupingWindow[0].AddUserPage_OnAddClick");
        WaitFor(() => exhibition.GroupManager.Group.Visitors.Any(), 10, "the visitor in the new group");

        // the guide moves the group to another event; the group stands again there and takes the visitor in when it arrives
        Type("GroupingWindow[0].OnChangeLocationClick");
        WaitForScreen("EventTeleportRow[1] _eventNameField: Closed Industry Day");
        Type("EventTeleportRow[1].OnPlaceTeleportClick");
        Type("AllertWindow[0]._yesButton");
        // Byte 12 holds the target event id, 2, from the row named Closed Industry Day.
        WaitFor(() => guide.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.PersonalMessage && BitConverter.ToInt32(m.data, 8) == (int)PersonalMessageType.ChangeLocationWithGroup
                                           && BitConverter.ToInt32(m.data, 12) == 2), 5, "the visitor told to move");
        // A new ExhibitionBehaviour instance with a local visitor and event id 2 marks the
        // arrival; the old reference is replaced on the next line.
        WaitFor(() => ExhibitionBehaviour.Instance != exhibition && ExhibitionBehaviour.Instance?.LocalVisitor != null && ExhibitionBehaviour.Instance.Exhibition.Data.Id == 2, 30, "the guide in the other event");
        exhibition = On(() => ExhibitionBehaviour.Instance);
        WaitFor(() => exhibition.GroupManager.Group?.Name == "Tour C", 10, "the group standing again");
        // A fresh peer joins room "2" with Gleb's profile, so the group can take in a visitor
        // arriving in that event.
        using var arrived = new Peer(RuntimePort).Join("2", Peer.Profile("Gleb", "Guide", Cloud.BaseUrl + "avatars/man2.glb"));
        // The restored group sends GroupStatus true to the arriving peer.
        WaitFor(() => arrived.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.PersonalMessage && BitConverter.ToInt32(m.data, 8) == (int)PersonalMessageType.GroupStatus && BitConverter.ToBoolean(m.data, 12)), 10, "the visitor taken into the group again");
        // The channel name is read from the new instance's group.
        WaitFor(() => Voice.Members(exhibition.GroupManager.Group.ChatName + "@mtu1xp.vivox.com").Contains(annaId), 15, "the group's voice channel joined there");
        // The window is opened again in the new event, where it shows Tour C, and the group is
        // closed there.
        Type("GeneralWindow[0]._groupingVisual on");
        WaitForScreen("GroupingWindow[0] _groupNameText: Tour C");
        Type("GroupingWindow[0].OnDeleteGroupClick");
        Type("AllertWindow[0]._yesButton");
        WaitFor(() => exhibition.GroupManager.Group == null, 5, "the group closed there");

    }
}
