/*
 * Checks three shared features in order, for a player entered as one user and one peer met in the
 * exhibition: emoji shown over the local visitor and over the peer's visitor, the bunny gift
 * picked up, toggled and mirrored to the peer, and a seat marked busy by the peer until that peer
 * disconnects. Each step drives the UI through Type, sends or inspects raw peer messages whose
 * first four bytes hold the message type, and waits on the player's state with a timeout in
 * seconds.
 */
using System;
using System.Linq;
using Tasks.Demo;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using LanrolinPlayer;
using static PlayerSession;

public class EmojiAndSeatTests
{
    /// <summary>
    /// Reads the base texture of the visitor's emoji particle renderer; the tests compare only its
    /// name to tell which emoji is shown.
    /// </summary>
    static Texture Shown(Visitor visitor) => visitor._particleSystem.GetComponent<Renderer>().material.GetTexture("_BaseMap");

    [Fact]
    public void E17_EmojisShowOverTheirVisitorsAndASeatTakenByAPeerIsBusyUntilItLeaves()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        var peer = Meet(exhibition);
        var other = On(() => exhibition.GetVisitorByNetworkId(peer.Id));

        // Button index 2 shows the texture named Emoji3 and is sent with 2 at byte offset 8, so
        // indexes count from zero and names from one; the peer's 4 below shows Emoji5 the same
        // way.
        Type("EmojiButton[2].OnClick");
        WaitFor(() => Shown(exhibition.LocalVisitor)?.name == "Emoji3", 5, "the emoji over the local visitor");
        Assert.Contains(peer.Received, m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.ExpressEmoji && BitConverter.ToInt32(m.data, 8) == 2);
        peer.Send(MessageType.ExpressEmoji, peer.Id, 4);
        WaitFor(() => Shown(other)?.name == "Emoji5", 5, "the peer's emoji over its visitor");

        // the bunny gift: picked up into the bag (stored by the cloud), shown and hidden to the others
        Type("Gifter[0].OnLocalUserClick");
        WaitFor(() => Cloud.Log.Any(e => e.user == "anna@expo.test" && e.action == "pickitem" && e.value == "rabbit"), 5, "the bunny stored by the cloud");
        Assert.True(On(() => exhibition.UI.Get<BagWindow>("_bagWindow").IsOpened));
        WaitForScreen("BagWindow[0] _bunnyToggle: (on)");
        Type("BagWindow[0]._bunnyToggle off");
        WaitFor(() => GameObject.Find("Bunny(Clone)") == null, 5, "the bunny put away");
        Type("BagWindow[0]._bunnyToggle on");
        // Waits for exactly two BunnyActive messages carrying the local multiplayer id at byte
        // offset 4, counting every one the peer has received since the pickup.
        WaitFor(() => peer.Received.Count(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.BunnyActive && BitConverter.ToInt32(m.data, 4) == exhibition.Multiplayer.LocalMultiplayerID) == 2, 5, "the bunny shown to the peer");
        peer.Send(MessageType.BunnyActive, peer.Id, true);
        // Two clones: the local visitor's bunny and the one shown for the peer's message.
        WaitFor(() => Object.FindObjectsOfType<Transform>().Count(t => t.name == "Bunny(Clone)") == 2, 5, "the peer's bunny beside its visitor");

        var seat = On(() => Object.FindObjectsOfType<SittingPlace>().First(s => s.SeatId == 0));
        peer.Send(MessageType.SeatStatus, peer.Id, 0, true);
        // Busy means the seat's collider is off and its last seated id is the peer's.
        WaitFor(() => !seat.GetComponent<Collider>().enabled && seat.LastVisitorSeatedId == peer.Id, 5, "the seat shown busy");
        // Disposing the peer disconnects it; the longer wait below covers that leave reaching the
        // player before the seat's collider is on again.
        peer.Dispose();
        WaitFor(() => seat.GetComponent<Collider>().enabled, 10, "the seat freed when the peer leaves");
    }
}
