using System;
using System.Linq;
using StandInServers;
using Tasks.Demo;
using UnityEngine;
using LanrolinPlayer;
using Xunit;
using static PlayerSession;

public class StandTests
{
    static readonly Vector3 ArmourWorks = new Vector3(-15, 0, 15);

    [Fact]
    public void E7_WalkingIntoAStandSwitchesZoneVoiceAndContentAndBackToGlobal()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        using var peer = Meet(exhibition);
        // a visitor already in the stand shared its gallery's third item (the brochure) at page 2
        peer.Send(MessageType.ZoneContentStateSynchronization, 11, 0, 111, 2, true, 1);
        peer.WaitFor(MessageType.ZoneContentStateSynchronization);

        On(() => exhibition.LocalVisitor.transform.position = ArmourWorks);
        WaitFor(() => exhibition.CurrentConcreteZone != null && exhibition.CurrentConcreteZone.Id == 11, 10, "entering the stand's zone");
        WaitForScreen("Armour Works");
        string communicationId = On(() => LanrolinApplication.Instance.CloudProvider.LocalUserProfile.CommunicationId);
        WaitFor(() => Voice.Members("public.1.11@mtu1xp.vivox.com").Contains(communicationId), 10, "joining the stand's voice channel");
        var galery = On(() => exhibition.CurrentLocation.Stands[0].Galeries[0]);
        WaitFor(() => galery.CurrentResource is PDFResource && galery.EnableNetworkSynchronization, 10, "the shared brochure");
        WaitFor(() => galery.Get<StandGaleryPDFPlayer>("_pdfPlayer").PageIndex == 1, 10, "the shared page");

        On(() => exhibition.LocalVisitor.transform.position = Vector3.zero);
        WaitFor(() => exhibition.CurrentConcreteZone == null, 10, "leaving for the global zone");
        WaitFor(() => Voice.Members("public.1.Global@mtu1xp.vivox.com").Contains(communicationId), 10, "joining the global voice channel");
        Assert.False(On(() => galery.EnableNetworkSynchronization));
    }
}

public class GaleryTests
{
    [Fact]
    public void E8_TheAdminSelectsAndSharesAGaleryItemAndItsPageWithTheZone()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        using var peer = Meet(exhibition);
        On(() => exhibition.LocalVisitor.transform.position = new Vector3(-15, 0, 15));
        WaitFor(() => exhibition.CurrentConcreteZone != null, 10, "entering the stand");
        var galery = On(() => exhibition.CurrentLocation.Stands[0].Galeries[0]);
        int index = IndexOf(galery);

        Type($"StandScreenGalery[{index}].OnOpenSettingsMenuClick");
        WaitForScreen("_resourceNameField: Promo");
        Type("GaleryResourceView[1]._selectedToggle on");
        WaitFor(() => galery.CurrentResource is VideoResource && !galery.IsResourceLoading, 10, "the video shown");

        Type("StandGalerySettingsWindow[0]._shareModeToggle on");
        WaitFor(() => galery.EnableNetworkSynchronization, 10, "sharing on");
        Type("GaleryResourceView[2]._selectedToggle on");
        var pdf = galery.Get<StandGaleryPDFPlayer>("_pdfPlayer");
        WaitFor(() => galery.CurrentResource is PDFResource && pdf.IsDocumentLoaded, 10, "the shared brochure");
        int nextPage = (On(() => pdf.PageIndex) + 1) % 3;
        Type($"StandGaleryPDFPlayer[{IndexOf(pdf)}].OnNextPage");
        WaitFor(() => pdf.PageIndex == nextPage, 10, "the shared page turning");

        // what the other visitors in the zone were sent: the brochure (item 2), shared, at that page
        WaitFor(() => peer.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.ZoneContentStateSynchronization
                                          && BitConverter.ToInt32(m.data, 12) == 111 && BitConverter.ToInt32(m.data, 16) == 2
                                          && BitConverter.ToBoolean(m.data, 20) && m.data.Length >= 25 && BitConverter.ToInt32(m.data, 21) == nextPage), 5, "the peer receiving the shared page");
        Assert.Equal(3, On(() => pdf.PageCount));

        Type($"StandScreenGalery[{index}].OnFullscreenClick");
        WaitFor(() => exhibition.UI.GetGaleryFullscreenWindow().IsOpened, 5, "the fullscreen window");
    }
}
