/*
 * Drives a running player against a scripted network peer, once as an admin and once as a visitor
 * without the admin role. The admin test opens the peer's profile window and uses its admin
 * controls. It checks that mute, teleport and kick reach the peer as personal messages addressed
 * to the peer's own id. The peer then sends the same three messages to the local visitor, and the
 * test checks that the microphone is muted and blocked, the visitor is moved to the peer, and the
 * session quits. The second test finds no admin toggle in the profile window.
 */
using System;
using System.Linq;
using LanrolinPlayer;
using Tasks.Demo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PlayerSession;

public class AdminTests
{
    /// <summary>
    /// A personal message is matched on three consecutive 4-byte integers of its payload. Bytes 0
    /// to 3 hold the message type, 4 to 7 the target's network id, and 8 to 11 the personal message
    /// kind, so a frame of any other type, target or kind does not count.
    /// </summary>
    static bool Personal(Peer peer, int target, PersonalMessageType type) =>
        peer.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.PersonalMessage
                               && BitConverter.ToInt32(m.data, 4) == target && BitConverter.ToInt32(m.data, 8) == (int)type);

    [Fact]
    public void E13_AnAdminMutesTeleportsAndKicksAVisitorAndIsObeyedInTurn()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        using var peer = Meet(exhibition);
        var visitor = On(() => exhibition.GetVisitorByNetworkId(peer.Id));
        // Moving the peer's visitor to (5, 0, 5) puts it about 7.07 units from the origin, far
        // outside the 0.5 tolerance of the teleport checks, so a teleport that moves nothing
        // cannot pass.
        On(() => visitor.transform.position = new Vector3(5, 0, 5));

        Type($"Visitor[{IndexOf(visitor)}].OnLocalUserClick");
        WaitForScreen("VisitorProfileWindow[0] _displayNameTextField: Vera Sokolova");
        // This account sees the admin controls; the second test logs in as the visited account and
        // finds none.
        Assert.True(On(() => Find<VisitorProfileWindow>().Part("_adminControls").activeSelf));

        Type("VisitorProfileWindow[0].Admin_OnMuteForAllToggleChanged true");
        WaitFor(() => Personal(peer, peer.Id, PersonalMessageType.MuteForAll), 5, "the mute reaching the visitor");
        // The toggle is checked only after a refresh, so its on state has to come from the mute
        // status read back, not only from the earlier click.
        Type("VisitorProfileWindow[0].Admin_Refresh");
        WaitFor(() => Find<VisitorProfileWindow>().Get<Toggle>("_muteForAllToggle").isOn, 5, "the mute status read back");
        Type("VisitorProfileWindow[0].Admin_OnTeleportVisitorToMeClick");
        WaitFor(() => Personal(peer, peer.Id, PersonalMessageType.TeleportToAdmin), 5, "the teleport reaching the visitor");
        Type("VisitorProfileWindow[0].Admin_OnTeleportToVisitorClick");
        // Teleporting to the visitor moves the local visitor, whose position is compared with the
        // peer's visitor at (5, 0, 5).
        WaitFor(() => (exhibition.LocalVisitor.transform.position - visitor.transform.position).magnitude < 0.5f, 5, "the admin at the visitor");
        Type("VisitorProfileWindow[0].Admin_OnKickVisitorClick");
        WaitFor(() => Personal(peer, peer.Id, PersonalMessageType.KickFromExhibition), 5, "the kick reaching the visitor");

        // the other way round: the local visitor obeys an admin's personal messages
        int local = On(() => exhibition.Multiplayer.LocalMultiplayerID);
        // From here the peer acts as the admin and addresses its messages to the local visitor's
        // multiplayer id.
        peer.Send(MessageType.PersonalMessage, local, PersonalMessageType.MuteForAll);
        WaitFor(() => exhibition.CommunicationProvider.AvaliableInputAudioDevices.Muted
                      && !exhibition.UI.Get<GeneralWindow>("_generalUiWindow").Get<Toggle>("_micVisual").interactable, 5, "the microphone muted and blocked");
        // The local visitor is put back at the origin first, because the earlier teleport to the
        // visitor already left it within 0.5 of the peer and the check would pass at once.
        On(() => exhibition.LocalVisitor.transform.position = Vector3.zero);
        // The extra argument is the peer's own id, and the next check expects the local visitor to
        // end within 0.5 of that peer's visitor.
        peer.Send(MessageType.PersonalMessage, local, PersonalMessageType.TeleportToAdmin, peer.Id);
        WaitFor(() => (exhibition.LocalVisitor.transform.position - visitor.transform.position).magnitude < 0.5f, 5, "the teleport to the admin");
        peer.Send(MessageType.PersonalMessage, local, PersonalMessageType.KickFromExhibition);
        // The kick gets up to 10 seconds, twice the other waits, to leave the exhibition and quit.
        WaitFor(() => Quitted, 10, "the kicked visitor leaving and quitting");
    }

    [Fact]
    public void E13_AVisitorWithoutAdminRoleSeesNoAdminControls()
    {
        var exhibition = Enter("vera@expo.test", "vera123");
        // The peer appears here as Anna Petrova, and the profile window must show that name before
        // its contents are checked.
        using var peer = Meet(exhibition, "Anna", "Petrova");
        Type($"Visitor[{IndexOf(On(() => exhibition.GetVisitorByNetworkId(peer.Id)))}].OnLocalUserClick");
        WaitForScreen("VisitorProfileWindow[0] _displayNameTextField: Anna Petrova");
        // Without the admin role, the mute toggle is not in the screen text at all.
        Assert.DoesNotContain("_muteForAllToggle", Screen());
    }
}
