/*
 * Drives the catalog application end to end against its local catalog server. A first start with
 * an empty cache downloads every language, and a later start works with the server stopped. An
 * unreachable server leaves the error on screen and writes no cache. A language change and an
 * update reload the rows, and row clicks and back steps move between categories, subcategories,
 * armaments, search results and manufacturers. An armament card shows its texts, specs, gallery
 * and model. Tests that stop the server restart it in a finally block, so the next test finds it
 * running.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using LanrolinPlayer;
using static PlayerSession;

public class CatalogTests
{
    /// <summary>A typed line that changes the page, and the frame that ends with the old rows destroyed.</summary>
    static void Go(string line)
    {
        Type(line);
        // The 0.05 second pause lets the frame end in which the old rows are destroyed. After it,
        // the next typed line or screen check sees only the new page's rows and their indexes, not
        // a mix of both pages.
        Wait(0.05);
    }

    [Fact]
    public void C1_TheFirstStartDownloadsEveryLanguageIntoTheCacheAndALaterStartOpensItWithoutTheServer()
    {
        StartCatalog(fresh: true);
        WaitForScreen("CatalogRow[0] _rowStringField: Land systems", 30);
        string info = On(() => global::Catalog.Cache_EntitysInfoDirectoryPath);
        // Each language gets its own folder under the entities' info directory, here "1" and "2",
        // and each folder holds its own products.json.
        Assert.True(File.Exists(Path.Combine(info, "1", "products.json")));
        Assert.True(File.Exists(Path.Combine(info, "2", "products.json")));

        // With the catalog server stopped, the second start can only show rows from the cache
        // written above.
        PlayerSession.Catalog.Stop();
        try
        {
            StartCatalog(fresh: false);
            WaitForScreen("CatalogRow[1] _rowStringField: Air systems", 10);
        }
        finally
        {
            RestartCatalogServer();
        }
    }

    [Fact]
    public void C1_AnUnreachableApiShowsTheErrorAndWritesNoCache()
    {
        // The server is stopped before the first start, so the download cannot reach the API.
        PlayerSession.Catalog.Stop();
        try
        {
            StartCatalog(fresh: true);
            // The progress view is looked up twice in the condition, so the wait ends only once a
            // view exists and its text has turned red.
            WaitFor(() => Find<ProgressView>() != null && Find<ProgressView>().Get<Text>("_textField").color == Color.red, 10, "the error shown");
            // The extra second after the error gives any late cache write time to happen before
            // HasCached is asserted false. The progress view must still be on screen afterwards.
            Wait(1);
            Assert.Contains("Cannot connect to destination host", On(() => Find<ProgressView>().Get<Text>("_textField").text));
            Assert.False(On(() => global::Catalog.HasCached()));
            Assert.NotNull(Find<ProgressView>());
        }
        finally
        {
            RestartCatalogServer();
        }
    }

    [Fact]
    public void C2_AnotherLanguageReloadsTheCatalogInItAndAnUpdateDownloadsItAgain()
    {
        StartCatalog(fresh: true);
        WaitForScreen("CatalogRow[0] _rowStringField: Land systems", 30);

        // English is selected at first; choosing Русский must reload the same rows in Russian, so
        // Land systems becomes Наземные системы.
        Assert.Contains("ApplicationUI[0] _languageDropdown: <English>", Screen());
        Type("ApplicationUI[0]._languageDropdown Русский");
        WaitForScreen("CatalogRow[0] _rowStringField: Наземные системы");

        string languages = On(() => Path.Combine(global::Catalog.Cache_EntitysInfoDirectoryPath, "languages.json"));
        // The write time of languages.json is kept from before the update, so only a rewritten
        // file with a later time counts as the catalog downloaded again.
        var before = File.GetLastWriteTimeUtc(languages);
        Type("ApplicationBehaviour[0].UpdateCatalog");
        WaitFor(() => File.Exists(languages) && File.GetLastWriteTimeUtc(languages) > before, 30, "the catalog downloaded again");
        // The rows are still in Russian after the update, so the chosen language survives the new
        // download.
        WaitForScreen("CatalogRow[1] _rowStringField: Воздушные системы", 30);
    }

    [Fact]
    public void C3_CategoriesLeadToSubcategoriesAndArmamentsAndBackASearchAndTheManufacturersListArmaments()
    {
        StartCatalog(fresh: true);
        WaitForScreen("CatalogRow[0] _rowStringField: Land systems", 30);

        // The first row of each level leads one level down: Land systems opens its subcategories,
        // of which Tanks is first, and Tanks opens its armaments, of which T-1 is first.
        Go("CatalogRow[0].OnRowClick");
        WaitForScreen("CatalogRow[0] _rowStringField: Tanks");
        // Only the opened category's subcategories remain; the other main category is gone from
        // the screen.
        Assert.DoesNotContain("Air systems", Screen());
        Go("CatalogRow[0].OnRowClick");
        WaitForScreen("CatalogRow[0] _rowStringField: T-1 main battle tank");
        // Each back step returns one level: first to the Tanks subcategory list, then to the main
        // page, where Air systems is the second row.
        Go("CatalogView[0].ShowLastCategoryOrMainPage");
        WaitForScreen("CatalogRow[0] _rowStringField: Tanks");
        Go("CatalogView[0].ShowLastCategoryOrMainPage");
        WaitForScreen("CatalogRow[1] _rowStringField: Air systems");

        // The search term follows the method name; "drone" lists only D-1 and leaves no tank on
        // screen.
        Go("ApplicationBehaviour[0].FindArmaments drone");
        WaitForScreen("CatalogRow[0] _rowStringField: D-1 reconnaissance drone");
        Assert.DoesNotContain("T-1", Screen());

        // Sky Systems is the second manufacturer, and opening it lists D-1 as its first armament.
        Go("CatalogView[0].ShowManufacturers");
        WaitForScreen("CatalogRow[1] _rowStringField: Sky Systems");
        Go("CatalogRow[1].OnRowClick");
        WaitForScreen("CatalogRow[0] _rowStringField: D-1 reconnaissance drone");
    }

    [Fact]
    public void C4_TheCardShowsTheArmamentsTextsSpecsGalleryAndModelAndItsBackButtonReturns()
    {
        StartCatalog(fresh: true);
        WaitForScreen("CatalogRow[0] _rowStringField: Land systems", 30);
        // Three clicks in a row, each separated only by Go's pause, open the first category, its
        // first subcategory, and then its first armament, which opens the card.
        Go("CatalogRow[0].OnRowClick");
        Go("CatalogRow[0].OnRowClick");
        Go("CatalogRow[0].OnRowClick");
        WaitForScreen("ArmamentPage[0] _nameTextField: T-1 main battle tank");
        string card = Screen();
        Assert.Contains("ArmamentPage[0] _twixshortDescriptionField: A main battle tank.", card);
        Assert.Contains("CatalogRow[1] _rowStringField: Crew", card);
        Assert.Contains("CatalogRow[1] _secondRowStringField:  3", card);
        Assert.Contains("Galery[0] _imageScreen: <image", card);

        // The second gallery resource is a video, and clicking it sets the media player's path to
        // promo.mp4.
        Type("GaleryResource[1].OnClick");
        WaitFor(() => Find<Galery>().Get<RenderHeads.Media.AVProVideo.MediaPlayer>("_videoPlayer").m_VideoPath.EndsWith("promo.mp4"), 5, "the video playing");

        // The model is shown under a Model3DScene object with exactly one child; switching to AR
        // and stopping returns to the card.
        Type("ArmamentPage[0]._showModelButton");
        WaitFor(() => GameObject.Find("Model3DScene")?.transform.childCount == 1, 10, "the model on the stage");
        Type("ApplicationBehaviour[0].SwitchShowingModelModeTo AR");
        Type("ApplicationBehaviour[0].StopShowModel");
        WaitForScreen("ArmamentPage[0] _nameTextField: T-1 main battle tank");

        // a model closed in AR, the next one enters AR again
        Type("ArmamentPage[0]._showModelButton");
        WaitFor(() => GameObject.Find("Model3DScene")?.transform.childCount == 1, 10, "the model on the stage again");
        Type("ApplicationBehaviour[0].SwitchShowingModelModeTo AR");
        // Once in AR, no object named Model3DScene can be found.
        Assert.Null(On(() => GameObject.Find("Model3DScene")));
        Type("ApplicationBehaviour[0].StopShowModel");
        WaitForScreen("ArmamentPage[0] _nameTextField: T-1 main battle tank");

        // back to the category's armaments (the card's spec rows, hidden, come first)
        Type("ArmamentPage[0]._backButton");
        WaitForScreen("CatalogRow[3] _rowStringField: T-1 main battle tank");
        Assert.DoesNotContain("ArmamentPage[0]", Screen());

        // a later start shows the photos the card cached
        StartCatalog(fresh: false);
        WaitForScreen("CatalogRow[0] _rowStringField: Land systems", 10);
        // The tank search reaches the same card directly as its first result.
        Go("ApplicationBehaviour[0].FindArmaments tank");
        Go("CatalogRow[0].OnRowClick");
        WaitForScreen("Galery[0] _imageScreen: <image");

        // a card whose photo fails to download still opens
        string photo = Path.Combine(System.AppContext.BaseDirectory, "data", "media", "photo_drone.png");
        // Renaming the drone's photo in the served media folder makes its download fail. The
        // finally block moves it back even if the card never opens, so other tests still find the
        // file.
        File.Move(photo, photo + ".away");
        try
        {
            Go("ApplicationBehaviour[0].FindArmaments drone");
            Go("CatalogRow[3].OnRowClick"); // after the open card's spec rows
            WaitForScreen("ArmamentPage[0] _nameTextField: D-1 reconnaissance drone", 10);
        }
        finally
        {
            File.Move(photo + ".away", photo);
        }
    }
}
