/*
 * Checks the map window and event portals. The map lists the start point first, then halls, then
 * the other stands, and clicking a row teleports the visitor to that stand's entrance. A portal
 * opened to another event reaches the peer as EventTeleportChanges, a peer's portal appears and
 * goes away, and walking into the local portal moves the visitor to event 2.
 */
using System;
using System.Linq;
using LanrolinPlayer;
using Tasks.Demo;
using UnityEngine;
using Xunit;
using static PlayerSession;

public class MapAndTeleportTests
{
    [Fact]
    public void E15_TheMapListsTheStartPointAndTheStandsHallsFirstAndARowTeleports()
    {
        var exhibition = Enter("anna@expo.test", "anna123");

        Type("GeneralWindow[0]._mapVisual on");
        // Conference Hall is row 1 though it is stand 2, so halls come right after the start
        // point.
        WaitForScreen("MapStandRow[1] _standNameField: Conference Hall");
        string screen = Screen();
        Assert.Contains("MapStandRow[0] _standNameField: START POINT", screen);
        Assert.Contains("MapStandRow[2] _standNameField: Armour Works", screen);
        Assert.Contains("MapStandRow[3] _standNameField: Sky Systems", screen);

        // Row 3 is Sky Systems, stand index 1; the visitor must reach that stand's entrance point,
        // within 0.2.
        Type("MapStandRow[3].OnClick");
        Vector3 enter = On(() => exhibition.CurrentLocation.Stands[1].EnterTeleportPoint.position);
        WaitFor(() => (exhibition.LocalVisitor.transform.position - enter).magnitude < 0.2f, 5, "the visitor at Sky Systems' entrance");
    }

    [Fact]
    public void E16_APortalToAnotherEventReachesThePeersAndChangesTheEvent()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        using var peer = Meet(exhibition);

        // closed while the events load and opened again: one row for each event
        Type("GeneralWindow[0]._teleportVisual on");
        Type("GeneralWindow[0]._teleportVisual off");
        Wait(1);
        Type("GeneralWindow[0]._teleportVisual on");
        WaitForScreen("EventTeleportRow[1] _eventNameField: Closed Industry Day");
        Wait(1);
        Assert.DoesNotContain("EventTeleportRow[3]", Screen());
        Type("EventTeleportRow[1].OnPlaceTeleportClick");
        // A true boolean at byte 8 means opened and the event id, 2, is at byte 9, since the
        // boolean takes one byte.
        WaitFor(() => peer.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.EventTeleportChanges
                                          && BitConverter.ToBoolean(m.data, 8) && BitConverter.ToInt32(m.data, 9) == 2), 5, "the portal reaching the peer");
        var portal = On(() => UnityEngine.Object.FindObjectsOfType<EventTeleport>().Single());

        // the peer's portal to the demo hall stands in front of the peer's visitor
        peer.Send(MessageType.EventTeleportChanges, peer.Id, true, 3);
        WaitFor(() => UnityEngine.Object.FindObjectsOfType<EventTeleport>().Any(t => t.EventData.Id == 3), 10, "the peer's portal");
        peer.Send(MessageType.EventTeleportChanges, peer.Id, false);
        WaitFor(() => UnityEngine.Object.FindObjectsOfType<EventTeleport>().All(t => t.EventData.Id != 3), 10, "the peer's portal gone");

        // Placing the visitor on the portal is enough to start the move.
        On(() => exhibition.LocalVisitor.transform.position = portal.transform.position);
        // The move is done when a new instance has its visitor, event id 2 and a closed loading
        // window.
        WaitFor(() => ExhibitionBehaviour.Instance != null && ExhibitionBehaviour.Instance != exhibition && ExhibitionBehaviour.Instance.LocalVisitor != null
                      && ExhibitionBehaviour.Instance.Exhibition.Data.Id == 2
                      && !ExhibitionBehaviour.Instance.UI.Get<ExhibitionLoadingWindow>("_exhibitionLoadingWindow").IsOpened, 30, "the visitor in the other event");
        // Runtime also sees a visitor in room "2".
        Assert.Contains(Runtime.Visitors, v => v.Room == "2");
    }
}
