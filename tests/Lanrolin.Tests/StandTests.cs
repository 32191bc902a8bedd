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
    /// <summary>
    /// A point inside the stand zone with id 11, named Armour Works.
    /// </summary>
    static readonly Vector3 ArmourWorks = new Vector3(-15, 0, 15);

    [Fact]
    public void E7_WalkingIntoAStandSwitchesZoneVoiceAndContentAndBackToGlobal()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        // Disposed at the end of the test, closing the peer's connection.
        using var peer = Meet(exhibition);
        // a visitor already in the stand shared its gallery's third item (the brochure) at page 2
        peer.Send(MessageType.SwitchArea, true, "11");
        // Ints in the same layout that E8 reads from outgoing messages: zone 11 at offset 4, then
        // 0, then 111 at offset 12, item 2 (zero-based, so the third item) at offset 16, shared
        // true at offset 20, and page 1 (zero-based, so page 2) at offset 21.
        peer.Send(MessageType.ZoneContentStateSynchronization, 11, 0, 111, 2, true, 1);
        peer.WaitFor(MessageType.ZoneContentStateSynchronization);

        On(() => exhibition.LocalVisitor.transform.position = ArmourWorks);
        WaitFor(() => exhibition.CurrentConcreteZone != null && exhibition.CurrentConcreteZone.Id == 11, 10, "entering the stand's zone");
        WaitForScreen("Armour Works");
        string communicationId = On(() => LanrolinApplication.Instance.CloudProvider.LocalUserProfile.CommunicationId);
        WaitFor(() => Voice.Members("public.1.11@mtu1xp.vivox.com").Contains(communicationId), 10, "joining the stand's voice channel");
        var galery = On(() => exhibition.CurrentLocation.Stands[0].Galeries[0]);
        WaitFor(() => galery.CurrentResource is PDFResource && galery.EnableNetworkSynchronization, 10, "the shared brochure");
        // PageIndex 1 is the zero-based page sent in the peer's message.
        WaitFor(() => galery.Get<StandGaleryPDFPlayer>("_pdfPlayer").PageIndex == 1, 10, "the shared page");

        // the stand's meeting room has its own voice channel; walking out of it goes back to the stand's
        On(() => exhibition.LocalVisitor.transform.position = ArmourWorks + new Vector3(3, 0, 3));
        WaitFor(() => Voice.Members("public.1.11.MeetingRoom@mtu1xp.vivox.com").Contains(communicationId), 10, "joining the meeting room's voice channel");
        On(() => exhibition.LocalVisitor.transform.position = ArmourWorks);
        WaitFor(() => Voice.Members("public.1.11@mtu1xp.vivox.com").Contains(communicationId), 10, "back in the stand's voice channel");

        // The origin lies outside every stand, so the visitor falls back to the global zone.
        On(() => exhibition.LocalVisitor.transform.position = Vector3.zero);
        WaitFor(() => exhibition.CurrentConcreteZone == null, 10, "leaving for the global zone");
        WaitFor(() => Voice.Members("public.1.Global@mtu1xp.vivox.com").Contains(communicationId), 10, "joining the global voice channel");
        // Leaving the zone turns the gallery's network sharing off.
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
        // This peer never sends SwitchArea, so it stays outside zone 11 and is the control for
        // what the zone's members receive.
        using var outside = Meet(exhibition, "Oleg", "Outside");
        peer.Send(MessageType.SwitchArea, true, "11");
        On(() => exhibition.LocalVisitor.transform.position = new Vector3(-15, 0, 15));
        WaitFor(() => exhibition.CurrentConcreteZone != null, 10, "entering the stand");
        var galery = On(() => exhibition.CurrentLocation.Stands[0].Galeries[0]);
        // The gallery's position among the screen's StandScreenGalery objects, which is the index
        // a typed line needs.
        int index = IndexOf(galery);

        Type($"StandScreenGalery[{index}].OnOpenSettingsMenuClick");
        WaitForScreen("_resourceNameField: Promo");
        // Resource row 1 is the video, row 2 the PDF brochure.
        Type("GaleryResourceView[1]._selectedToggle on");
        WaitFor(() => galery.CurrentResource is VideoResource && !galery.IsResourceLoading, 10, "the video shown");

        Type("StandGalerySettingsWindow[0]._shareModeToggle on");
        WaitFor(() => galery.EnableNetworkSynchronization, 10, "sharing on");
        Type("GaleryResourceView[2]._selectedToggle on");
        var pdf = galery.Get<StandGaleryPDFPlayer>("_pdfPlayer");
        WaitFor(() => galery.CurrentResource is PDFResource && pdf.IsDocumentLoaded, 10, "the shared brochure");
        // The brochure has 3 pages (asserted below), so the next page wraps around: from index 2
        // it goes to 0.
        int nextPage = (On(() => pdf.PageIndex) + 1) % 3;
        Type($"StandGaleryPDFPlayer[{IndexOf(pdf)}].OnNextPage");
        WaitFor(() => pdf.PageIndex == nextPage, 10, "the shared page turning");

        // what the other visitors in the zone were sent: the brochure (item 2), shared, at that page
        WaitFor(() => peer.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.ZoneContentStateSynchronization
                                          && BitConverter.ToInt32(m.data, 12) == 111 && BitConverter.ToInt32(m.data, 16) == 2
                                          && BitConverter.ToBoolean(m.data, 20) && m.data.Length >= 25 && BitConverter.ToInt32(m.data, 21) == nextPage), 5, "the peer receiving the shared page");
        Assert.Equal(3, On(() => pdf.PageCount));
        // The visitor outside the zone received no zone content message at all.
        Assert.DoesNotContain(outside.Received, m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.ZoneContentStateSynchronization);

        Type($"StandScreenGalery[{index}].OnFullscreenClick");
        WaitFor(() => exhibition.UI.GetGaleryFullscreenWindow().IsOpened, 5, "the fullscreen window");
    }

    [Fact]
    public void E8_AnItemWhoseFileFailsToDownloadLeavesTheSplashScreen()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        // This point lies in zone 12, the Sky Systems stand.
        On(() => exhibition.LocalVisitor.transform.position = new Vector3(0, 0, 15));
        WaitFor(() => exhibition.CurrentConcreteZone != null && exhibition.CurrentConcreteZone.Id == 12, 10, "entering Sky Systems");
        var galery = On(() => exhibition.CurrentLocation.Stands[1].Galeries[0]);
        var splash = galery.Part("_splashScreen");
        // The splash screen starts hidden, so showing it later is caused by the failed download.
        Assert.False(On(() => splash.activeSelf));

        Type($"StandScreenGalery[{IndexOf(galery)}].OnOpenSettingsMenuClick");
        Type("GaleryResourceView[1]._selectedToggle on");

        // After the failure, loading has ended and the splash screen is left showing.
        WaitFor(() => splash.activeSelf && !galery.IsResourceLoading, 10, "the splash screen after the failed download");
    }
}

public class PodiumTests
{
    /// <summary>Walks into Armour Works and opens its podium's settings window.</summary>
    static ModelPodium OpenTheStandsPodium(ExhibitionBehaviour exhibition)
    {
        On(() => exhibition.LocalVisitor.transform.position = new Vector3(-15, 0, 15));
        WaitFor(() => exhibition.CurrentConcreteZone != null, 10, "entering the stand");
        // Reads the stand's private podium array through Get and takes the first podium.
        var podium = On(() => exhibition.CurrentLocation.Stands[0].Get<ModelPodium[]>("_podiums")[0]);
        Type($"ModelPodium[{IndexOf(podium)}].OnOpenSettingsMenuClick");
        WaitForScreen("_resourceNameField: Drone");
        return podium;
    }

    [Fact]
    public void E9_APodiumLoadsTheSelectedModelPlaysItsAnimationsAndSharesThem()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        using var peer = Meet(exhibition);
        peer.Send(MessageType.SwitchArea, true, "11");
        var podium = OpenTheStandsPodium(exhibition);
        // Row 0 is the tank model, whose second animation row is Drive.
        Type("PodiumResourceView[0]._selectedToggle on");
        Transform spawn = podium.Get<Transform>("_spawnPoint");
        // Exactly one child named Tank on the spawn point, and loading finished, means the model
        // replaced anything there before.
        WaitFor(() => spawn.childCount == 1 && spawn.GetChild(0).name == "Tank" && !podium.IsModelLoading, 15, "the tank's model on the podium");
        WaitForScreen("AnimationRow[1] _animationNameField: Drive");

        // the pointer on the model, dragging with the button held turns it (E6)
        Type("PodiumSettingsWindow[0].OnCloseClick");
        Wait(0.1);
        var model = On(() => spawn.GetChild(0));
        float yaw = On(() => model.eulerAngles.y);
        // The collider's centre projected to screen space is where the pointer is placed to hit
        // the model.
        Vector3 point = On(() => Camera.main.WorldToScreenPoint(model.GetComponent<Collider>().bounds.center));
        // Invariant culture keeps '.' as the decimal point, since a ',' decimal would clash with
        // the comma between x and y.
        Type($"PCInputActionsProvider[0].OnLookPosition performed {point.x.ToString(System.Globalization.CultureInfo.InvariantCulture)},{point.y.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
        Type("PCInputActionsProvider[0].OnLookInteractable started");
        // A 50-pixel horizontal drag while the interact button is held.
        Type("PCInputActionsProvider[0].OnLookDelta performed 50,0");
        Type("PCInputActionsProvider[0].OnLookInteractable canceled");
        Wait(0.5);
        // DeltaAngle measures across the wrap, e.g. from 355 to 5 degrees it is 10, so a turn past
        // 0 still counts.
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(yaw, On(() => model.eulerAngles.y))) > 5, "the model turned");

        Type("AnimationRow[1].OnClick");
        var animation = On(() => spawn.GetComponentInChildren<Animation>());
        WaitFor(() => animation.IsPlaying("Drive"), 5, "the Drive animation playing");
        Type("PodiumSettingsWindow[0].OnStopAnimationClick");
        WaitFor(() => !animation.isPlaying, 5, "the animation stopping");

        Type("PodiumSettingsWindow[0]._shareModeToggle on");
        WaitFor(() => podium.EnableNetworkSynchronization, 5, "sharing on");
        Type("AnimationRow[0].OnClick");
        WaitFor(() => animation.IsPlaying("TurretTurn"), 5, "the shared TurretTurn animation playing");
        // the zone's other visitors were sent the podium's state: the tank (0), shared, TurretTurn playing
        WaitFor(() => peer.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.ZoneContentStateSynchronization
                                          && BitConverter.ToInt32(m.data, 8) == 1 && BitConverter.ToInt32(m.data, 12) == 112
                                          && BitConverter.ToInt32(m.data, 16) == 0 && System.Text.Encoding.UTF8.GetString(m.data).Contains("TurretTurn")), 5, "the peer receiving the podium's state");

        // a model from the armament catalog opens its card, and clicking the model shows it again
        Type("PodiumSettingsWindow[0]._shareModeToggle off");
        WaitFor(() => !podium.EnableNetworkSynchronization, 5, "sharing off");
        // Row 2 is a model from the armament catalog, which loads with a CatalogModelHelper and
        // opens its armament card.
        Type("PodiumResourceView[2]._selectedToggle on");
        WaitFor(() => spawn.childCount > 0 && spawn.GetComponentInChildren<CatalogModelHelper>() != null && !podium.IsModelLoading, 15, "the catalog model on the podium");
        WaitForScreen("ArmamentPage[0] _nameTextField: T-1");
    }

    [Fact]
    public void E9_ACatalogModelWhoseArmamentCantBeReadLeavesThePodiumToItsOtherModels()
    {
        try
        {
            // The catalog server is stopped before entering, so the catalog model's armament
            // cannot be read.
            OpenTheStandsPodium(Enter("anna@expo.test", "anna123", beforeEntering: () => PlayerSession.Catalog.Stop()));
            Type("PodiumResourceView[0]._selectedToggle on");
            WaitForScreen("AnimationRow[1] _animationNameField: Drive");
            Type("PodiumResourceView[2]._selectedToggle on");
            // A fixed wait, since the test checks that nothing appears.
            Wait(3);
            // No animation rows are left after the catalog model fails.
            Assert.DoesNotContain("AnimationRow[", Screen());
            Type("PodiumResourceView[0]._selectedToggle on");
            // Choosing the tank again still works after the failure.
            WaitForScreen("AnimationRow[1] _animationNameField: Drive");
        }
        finally
        {
            // Brought back on the same port, since later tests share the session's servers.
            RestartCatalogServer();
        }
    }
}

public class UploadTests
{
    [Fact]
    public void E10_AnUploadedFileIsStoredInTheSlotAndEveryVisitorsStandReloads()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        using var peer = Meet(exhibition);
        On(() => exhibition.LocalVisitor.transform.position = new Vector3(-15, 0, 15));
        WaitFor(() => exhibition.CurrentConcreteZone != null, 10, "entering the stand");
        var galery = On(() => exhibition.CurrentLocation.Stands[0].Galeries[0]);
        // The media count before uploading, so each upload's reload shows up as one more item.
        int before = On(() => exhibition.CurrentLocation.Stands[0].Data.Screens[0].Media.Count);

        Type($"StandScreenGalery[{IndexOf(galery)}].OnUploadFileClick");
        string notes = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "notes.txt");
        System.IO.File.WriteAllText(notes, "not a picture");
        On(() => UnityStandIn.Host.FileDialogPaths = new[] { notes });
        Type("UploadFileWindow[0].OnSelectFileClick");
        // A text file is not accepted as a media file, so no path is kept for uploading.
        Assert.Equal("", On(() => Find<UploadFileWindow>().Get<string>("_filePathForUploading")));

        string photo = System.IO.Path.Combine(AppContext.BaseDirectory, "data", "media", "photo_drone.png");
        On(() => UnityStandIn.Host.FileDialogPaths = new[] { photo });
        Type("UploadFileWindow[0].OnSelectFileClick");
        Type("UploadFileWindow[0]._fileDescriptionInput The drone at the show");
        Type("UploadFileWindow[0].OnUploadFileClick");

        WaitFor(() => Cloud.Log.Any(e => e.action == "pushcontent" && e.value.EndsWith("photo_drone.png")), 10, "the upload stored by the cloud");
        // The peer is told to reload stand 11, the int at offset 4.
        WaitFor(() => peer.Received.Any(m => BitConverter.ToInt32(m.data, 0) == (int)MessageType.StandContentListUpdate && BitConverter.ToInt32(m.data, 4) == 11), 10, "the peer told to reload the stand");
        WaitFor(() => exhibition.CurrentLocation.Stands[0].Data.Screens[0].Media.Count == before + 1, 10, "the stand reloading its content");
        WaitForScreen("UploadFileWindow[0] _logField: File uploaded");
        Assert.Equal("The drone at the show", On(() => exhibition.CurrentLocation.Stands[0].Data.Screens[0].Media.Last().description));

        // a video link: its URL is the item's, and the item plays (its duration shows)
        Type("UploadFileWindow[0].OnSelectUrlClick");
        Type($"UploadFileWindow[0]._urlInputField {Cloud.BaseUrl}media/promo.mp4");
        Type("UploadFileWindow[0].OnSubmitUrlClick");
        Type("UploadFileWindow[0].OnUploadFileClick");
        WaitFor(() => exhibition.CurrentLocation.Stands[0].Data.Screens[0].Media.Count == before + 2, 10, "the stand reloading with the link");
        Assert.Equal(Cloud.BaseUrl + "media/promo.mp4", On(() => exhibition.CurrentLocation.Stands[0].Data.Screens[0].Media.Last().url));
        galery = On(() => exhibition.CurrentLocation.Stands[0].Galeries[0]);
        Type($"StandScreenGalery[{IndexOf(galery)}].OnOpenSettingsMenuClick");
        WaitForScreen("_resourceNameField: video_link#");
        // The screen line of the link's row, e.g. "GaleryResourceView[3] _resourceNameField:
        // video_link#…", whose text up to the first ']' names the row to select.
        string row = Screen().Split('\n').First(l => l.Contains("_resourceNameField: video_link#"));
        Type(row.Substring(0, row.IndexOf(']') + 1) + "._selectedToggle on");
        WaitFor(() => galery.CurrentResource is VideoResource && !galery.IsResourceLoading, 10, "the linked video loaded");
        Type($"StandGaleryVideoPlayer[{IndexOf(galery.Get<StandGaleryVideoPlayer>("_videoPlayer"))}].OnPlayClick");
        // The player's time display shows the video's 12 s duration.
        WaitForScreen(" / 00:12");

        // an armament of the catalog, through the podium's upload window: the tree's root, a category, its subcategory, an armament
        Type("UploadFileWindow[0].OnCloseClick");
        // Waiting until no upload window remains, so the podium's upload window is index 0 in the
        // typed lines.
        WaitFor(() => !TypedInput.Find(typeof(UploadFileWindow)).Any(), 5, "the gallery's upload window closed");
        var podium = On(() => exhibition.CurrentLocation.Stands[0].Get<ModelPodium[]>("_podiums")[0]);
        Type($"ModelPodium[{IndexOf(podium)}].OnUploadFileClick");
        Type("UploadFileWindow[0].OnSelectCatalogItemClick");
        // The catalog tree is walked through its first row three times: category, subcategory,
        // then the armament.
        WaitForScreen("CatalogRow[0] _rowStringField: Land systems");
        Type("CatalogRow[0].OnRowClick");
        WaitForScreen("CatalogRow[0] _rowStringField: Tanks");
        Type("CatalogRow[0].OnRowClick");
        WaitForScreen("CatalogRow[0] _rowStringField: T-1 main battle tank");
        Type("CatalogRow[0].OnRowClick");
        Type("UploadFileWindow[0].OnSelectCatalogElement");
        WaitForScreen("UploadFileWindow[0] _fileNameInput: [T-1 main battle tank]");
        Type("UploadFileWindow[0].OnUploadFileClick");
        // The stored value has a leading space before the name, and the match is exact.
        WaitFor(() => Cloud.Log.Any(e => e.action == "pushcontent" && e.value == " T-1 main battle tank"), 10, "the catalog item stored by the cloud");
        WaitFor(() => exhibition.CurrentLocation.Stands[0].Data.Podiums[0].Media.Any(m => m.name == "T-1 main battle tank"), 10, "the stand reloading with the item");
        Type($"ModelPodium[{IndexOf(podium)}].OnOpenSettingsMenuClick");
        WaitForScreen("_resourceNameField: T-1 main battle tank");
    }
}
