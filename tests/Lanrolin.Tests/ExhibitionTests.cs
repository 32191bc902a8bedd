/*
 * Covers entering an exhibition and leaving it. It checks the runtime server's enter and spawn
 * messages, the visit and leave records in the cloud log, the spawn position and the location's
 * stands. It then has other visitors arrive, move, join voice and leave, including avatars that
 * give no gender or have no model. The last test stops Runtime to check that the player still
 * records its leave and quits, and it restarts Runtime in a finally block so later tests find it
 * running.
 */
using System;
using System.IO;
using System.Linq;
using StandInServers;
using Tasks.Demo;
using UnityEngine;
using Xunit;
using static PlayerSession;

public class ExhibitionTests
{
    [Fact]
    public void E4_EnteringLoadsTheLocationJoinsAndSpawnsThenExitRecordsTheLeaveAndQuits()
    {
        var exhibition = Enter("anna@expo.test", "anna123");

        Assert.Contains(Runtime.Received, m => m.type == RuntimeServer.Message.EnterExhibition);
        Assert.Contains(Runtime.Received, m => m.type == RuntimeServer.Message.InstancePlayer);
        Assert.Contains(Cloud.Log, e => e.user == "anna@expo.test" && e.action == "visit" && e.value == "1");
        Vector3 spawned = On(() => exhibition.LocalVisitor.transform.position);
        // The spawn point is taken as the origin: within 0.05 across the floor and within 0.15 in
        // height.
        Assert.True(new Vector2(spawned.x, spawned.z).magnitude < 0.05f && Mathf.Abs(spawned.y) < 0.15f, $"the visitor stands at the spawn point, not at {spawned}");
        Assert.Equal(new[] { "Armour Works", "Sky Systems", "Conference Hall" }, On(() => exhibition.CurrentLocation.Stands.Select(s => s.Name).ToArray()));
        // The third stand, index 2, is the conference hall.
        Assert.True(On(() => exhibition.CurrentLocation.Stands[2].IsConferenceHall));
        Assert.Contains("_photoNameField: Tank", Screen());

        // Read before exiting, so the runtime's visitor list can be checked for this id once the
        // player has quit.
        int networkId = On(() => exhibition.Multiplayer.LocalMultiplayerID);
        Type("GeneralWindow[0].OnExitClick");
        Type("ExitWindow[0].OnOKButtonClick");
        WaitFor(() => Quitted, 10, "the player quitting");
        WaitFor(() => Cloud.Log.Any(e => e.user == "anna@expo.test" && e.action == "leave"), 10, "the leave reaching the cloud");
        WaitFor(() => Runtime.Visitors.All(v => v.Id != networkId), 10, "the runtime server seeing the visitor leave");
    }

    [Fact]
    public void E5_AnotherVisitorArrivesMovesAndLeaves()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        // The peer joins room "1" with an avatar served by Cloud; using disposes it at the end of
        // the test even if an assert fails first.
        using var peer = new Peer(RuntimePort).Join("1", Peer.Profile("Vera", "Sokolova", Cloud.BaseUrl + "avatars/man2.glb"));

        WaitFor(() => exhibition.GetVisitorByNetworkId(peer.Id) != null, 15, "the peer's visitor appearing");
        Assert.Equal("Vera Sokolova", On(() => exhibition.GetVisitorByNetworkId(peer.Id).Profile.DisplayName));
        Assert.NotNull(peer.WaitFor(MessageType.InstancePlayer));

        // Position (4, 0, 6) followed by four more floats; the wait checks only the position,
        // within 0.1.
        peer.Send(MessageType.VisitorViewSynchronization, 4f, 0f, 6f, 0f, 0f, 0f, 1f);
        WaitFor(() => (exhibition.GetVisitorByNetworkId(peer.Id).transform.position - new Vector3(4, 0, 6)).magnitude < 0.1f, 10, "the peer's move");

        On(() => exhibition.LocalVisitor.transform.position = new Vector3(1, 0, 2));
        // Pipe 1 with the floats at byte offsets 8 and 16 equal to 1 and 2 matches the x and z
        // just set, which leaves offset 12 for y.
        WaitFor(() => peer.Received.Any(m => m.pipe == 1 && BitConverter.ToInt32(m.data, 0) == (int)MessageType.VisitorViewSynchronization
                                               && BitConverter.ToSingle(m.data, 8) == 1f && BitConverter.ToSingle(m.data, 16) == 2f), 5, "the local move reaching the peer");

        // Takes its communication id from a profile made with the same names as the game peer; the
        // avatar url is empty since only the id is used.
        using var voice = new VoicePeer(Voice.Port, Peer.Profile("Vera", "Sokolova", "").CommunicationId, "Vera Sokolova");
        voice.Join(On(() => exhibition.CommunicationProvider.WorldExhibitionChannel.Channel.ToString()));
        // Two participants: the local user and Vera.
        WaitFor(() => exhibition.CommunicationProvider.WorldExhibitionChannel.Participants.Count == 2, 10, "the peer in the world channel");

        // The game peer and the voice peer are disposed separately, and each leave is waited on in
        // its own place.
        peer.Dispose();
        voice.Dispose();
        WaitFor(() => exhibition.GetVisitorByNetworkId(peer.Id) == null, 10, "the peer's visitor leaving");
        WaitFor(() => exhibition.CommunicationProvider.WorldExhibitionChannel.Participants.Count == 1, 10, "the peer leaving the world channel");

        // a visitor whose avatar tells no gender arrives too
        string folder = Path.Combine(Path.GetTempPath(), "lanrolin-avatar-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "avatars", "man2.glb"), Path.Combine(folder, "robot.glb"));
        File.WriteAllText(Path.Combine(folder, "robot.json"), "{\"bodyType\": \"fullbody\"}");
        // The avatar url is a file URI built from the local path.
        using var robot = new Peer(RuntimePort).Join("1", Peer.Profile("Rob", "Bot", new Uri(Path.Combine(folder, "robot.glb")).AbsoluteUri));
        WaitFor(() => exhibition.GetVisitorByNetworkId(robot.Id) != null, 15, "the visitor without a gender appearing");

        // a visitor whose avatar model can't be had keeps its preloader, and the next visitor's model still loads
        File.WriteAllText(Path.Combine(folder, "ghost.json"), "{\"outfitGender\": \"masculine\"}");
        using var ghost = new Peer(RuntimePort).Join("1", Peer.Profile("Gus", "Ghost", new Uri(Path.Combine(folder, "ghost.glb")).AbsoluteUri));
        WaitFor(() => exhibition.GetVisitorByNetworkId(ghost.Id) != null, 15, "the visitor without a model appearing");
        using var next = new Peer(RuntimePort).Join("1", Peer.Profile("Nina", "Next", Cloud.BaseUrl + "avatars/woman1.glb"));
        // The mesh named woman1 shows that loading went on past the failed model; the ?. guards
        // cover a visitor or mesh not there yet.
        WaitFor(() => exhibition.GetVisitorByNetworkId(next.Id)?.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh?.name == "woman1", 15, "the next visitor's model");
    }

    [Fact]
    public void E4_WithoutTheRuntimeServerTheVisitorLeavesAndQuits()
    {
        // With Runtime stopped before login, entering can't reach the runtime server.
        Runtime.Stop();
        try
        {
            LogIn("anna@expo.test", "anna123");
            WaitForScreen("ExhibitionView[0] _nameField");
            Type("ExhibitionView[0].OnEnterClick");
            WaitFor(() => Quitted, 30, "the player quitting");
            // No local visitor was ever made.
            Assert.Null(On(() => ExhibitionBehaviour.Instance.LocalVisitor));
            Assert.Contains(Cloud.Log, e => e.user == "anna@expo.test" && e.action == "leave");
        }
        finally
        {
            // Restarting in finally keeps the shared server up for the other tests, even when an
            // assert fails.
            RestartRuntime();
        }
    }
}
