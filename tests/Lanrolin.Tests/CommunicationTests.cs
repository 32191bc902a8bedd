/*
 * Plays a second visitor against the running player, through a scripted voice and text peer and a
 * network peer. The first test sends a direct message before the player enters the exhibition and
 * posts admin-prefixed text from the peer. It then exchanges questions in a conference hall's
 * channel once the local visitor walks in, answers a direct message in the chat window, and
 * toggles the microphone. The second test checks that the visitors list shows a voice participant
 * only once that participant has a visitor. It then opens the profile and adds it to favourites,
 * which must reach the cloud and come back in the favourites list.
 */
using System;
using System.Linq;
using LanrolinPlayer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static PlayerSession;

public class CommunicationTests
{
    /// <summary>
    /// The account object has the same four fields, issuer, name, domain and display, that the
    /// player's voice client writes and reads, so it can stand for the player's login account in a
    /// direct message's to field.
    /// </summary>
    static JObject AccountOf(string communicationId, string display) =>
        new JObject { ["issuer"] = "YOUR_VIVOX_ISSUER", ["name"] = communicationId, ["domain"] = "mtu1xp.vivox.com", ["display"] = display };

    [Fact]
    public void E11_QuestionsInTheHallDirectMessagesAndTheMicrophone()
    {
        // Vera's communication id comes from the same profile a network peer would use, so the
        // voice peer speaks as that visitor.
        string veraId = Peer.Profile("Vera", "Sokolova", "").CommunicationId;
        VoicePeer voice = null;
        // a direct message that comes before the visitor enters the exhibition
        var exhibition = Enter("anna@expo.test", "anna123", beforeEntering: () =>
        {
            // The voice peer is created inside the callback, which runs before the player enters,
            // so this direct message arrives while no exhibition exists yet; the one-second wait
            // gives it time to arrive.
            voice = new VoicePeer(Voice.Port, veraId, "Vera Sokolova");
            string anna = On(() => LanrolinApplication.Instance.CloudProvider.LocalUserProfile.CommunicationId);
            voice.Send(new JObject { ["op"] = "direct", ["to"] = AccountOf(anna, "Anna Kovaleva"), ["message"] = "Are you coming to the expo?" });
            Wait(1);
        });
        // The peer made in the callback is disposed at the end of the test through this using
        // variable.
        using var voiceSession = voice;
        using var peer = Meet(exhibition);
        string world = On(() => exhibition.CommunicationProvider.WorldExhibitionChannel.Channel.ToString());
        voice.Join(world);
        // a visitor's text with the admins' prefix is no system alert
        voice.Send(new JObject { ["op"] = "text", ["channel"] = world, ["message"] = "::admin::The expo closes now" });
        // The check is for absence, so the wait must give any alert time to appear before the
        // screen is read.
        Wait(1);
        Assert.DoesNotContain("The expo closes now", Screen());

        // questions in the conference hall's text channel, both ways
        On(() => exhibition.LocalVisitor.transform.position = new Vector3(15, 0, 15));
        WaitFor(() => exhibition.CurrentConcreteZone != null && exhibition.CurrentConcreteZone.Id == 13, 10, "entering the hall");
        // The hall's questions channel name is the world channel's name with its 1.World part
        // replaced by public.1.13.Questions, so it keeps the rest of that name, including the
        // domain.
        string questions = world.Replace("1.World", "public.1.13.Questions");
        string annaId = On(() => LanrolinApplication.Instance.CloudProvider.LocalUserProfile.CommunicationId);
        // Entering the hall must make the player join that channel by itself; the test waits up to
        // 15 seconds for the player's communication id among the members before the peer joins.
        WaitFor(() => Voice.Members("public.1.13.Questions@mtu1xp.vivox.com").Contains(annaId), 15, "the questions channel joined");
        voice.Join(questions);
        Type("GeneralWindow[0]._questionsChatVisual on");
        voice.Send(new JObject { ["op"] = "text", ["channel"] = questions, ["message"] = "When is the next talk?" });
        WaitForScreen("_messageField: When is the next talk?");
        Type("ConferenceQuestionsWindow[0]._messageInputField Is there a demo of the T-1?");
        // The question typed in the window goes out as a text op that the peer receives.
        Type("ConferenceQuestionsWindow[0].OnSendClick");
        WaitFor(() => voice.Received.Any(m => (string)m["op"] == "text" && (string)m["message"] == "Is there a demo of the T-1?"), 5, "the question reaching the peer");

        // a direct message opens its channel in the chat window
        voice.Send(new JObject { ["op"] = "direct", ["to"] = AccountOf(annaId, "Anna Kovaleva"), ["message"] = "Hi Anna, see you at the stand" });
        // A direct message opens the chat window by itself, without a click.
        WaitFor(() => exhibition.UI.Get<ChatWindow>("_chatWindow").IsOpened, 10, "the chat window opening");
        WaitForScreen("_messageField: Hi Anna, see you at the stand");
        // The direct message sent before entering appears in the same chat, so it was kept until
        // the window existed.
        Assert.Contains("_messageField: Are you coming to the expo?", Screen());
        Type("ChatWindow[0]._messageInput On my way");
        Type("ChatWindow[0].OnSendClick");
        WaitFor(() => voice.Received.Any(m => (string)m["op"] == "direct" && (string)m["message"] == "On my way"), 5, "the answer reaching the peer");

        // the microphone toggle mutes the input device and tells the toolbar
        bool? muted = null;
        // The handler records the last mute status the provider reports; the lambda returns true
        // only so that it runs through On like the other calls.
        On(() => { exhibition.CommunicationProvider.LocalMicrophoneMuteStatusChanged += value => muted = value; return true; });
        // Turning the microphone toggle on unmutes the device and reports false; turning it off
        // mutes the device and reports true.
        Type("GeneralWindow[0]._micVisual on");
        Assert.False(On(() => exhibition.CommunicationProvider.AvaliableInputAudioDevices.Muted));
        Assert.False(muted);
        Type("GeneralWindow[0]._micVisual off");
        Assert.True(On(() => exhibition.CommunicationProvider.AvaliableInputAudioDevices.Muted));
        Assert.True(muted);
    }

    [Fact]
    public void E12_TheVisitorsListAProfileAndAFavourite()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        // The voice peer's communication id is the compressed "vera", the same id the network
        // peer's profile gives below, which lets the list pair the voice participant with that
        // visitor.
        using var voice = new VoicePeer(Voice.Port, StringCompressor.CompressMD5("vera"), "Vera Sokolova");
        voice.Join(On(() => exhibition.CommunicationProvider.WorldExhibitionChannel.Channel.ToString()));

        // the list waits for a voice participant's visitor only while it is open
        Type("GeneralWindow[0]._visitorsListsVisual on");
        WaitFor(() => exhibition.CommunicationProvider.WorldExhibitionChannel.Participants.Count == 2, 10, "the participant in the world channel");
        Wait(0.5);
        Type("GeneralWindow[0]._visitorsListsVisual off");
        // The network peer joins only after the list was closed, with user id 103 and profile
        // fields that the window shows below.
        using var peer = new Peer(RuntimePort).Join("1", new UserProfile
        {
            user_id = "103", first_name = "Vera", last_name = "Sokolova", organization = "Expo visitor", city = "Perm",
            telegram = "https://t.me/vera", avatar_data = Cloud.BaseUrl + "avatars/man2.glb",
            CommunicationId = StringCompressor.CompressMD5("vera")
        });
        WaitFor(() => exhibition.GetVisitorByNetworkId(peer.Id) != null, 15, "the peer's visitor");
        Wait(0.5);

        Type("GeneralWindow[0]._visitorsListsVisual on");
        WaitForScreen("PartisipantView[0] _displayName: Vera Sokolova");
        Wait(0.5);
        // Only one row appears, so the player itself is not listed even though the world channel
        // holds two participants.
        Assert.DoesNotContain("PartisipantView[1]", Screen());
        // The row has no add or remove toggle.
        Assert.DoesNotContain("PartisipantView[0] _addRemoveToggle", Screen());
        Type("PartisipantView[0].OnShowProfileClick");
        WaitForScreen("VisitorProfileWindow[0] _companyTextField: Expo visitor");
        Assert.Contains("VisitorProfileWindow[0] _countryCityTextField: Perm", Screen());

        // Turning the favourite toggle on asks for confirmation. The yes button must send an
        // addusercontact action with value 103 under the player's account to the cloud, and the
        // favourites list, read again, must then hold user 103.
        Type("VisitorProfileWindow[0]._favoriteToggle on");
        Type("AllertWindow[0]._yesButton");
        WaitFor(() => Cloud.Log.Any(e => e.user == "anna@expo.test" && e.action == "addusercontact" && e.value == "103"), 10, "the favourite reaching the cloud");
        WaitFor(() => LanrolinApplication.Instance.CloudProvider.FavoriteUsers.Any(f => f.user_id == "103"), 10, "the favourites list read again");
    }
}
