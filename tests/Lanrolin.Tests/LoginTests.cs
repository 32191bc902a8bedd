/*
 * Checks login and the exhibition list. It covers a good login fetching three exhibitions and the
 * profile, a cloud that stops answering, refused logins shown in an error window, the list's cards
 * with their marks and images, and a user without an avatar sent to the editor. One test instead
 * starts Player.dll as a separate process and drives it through standard input to check how it
 * reads commands. Tests that stop a server restart it in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LanrolinPlayer;
using UnityEngine;
using Xunit;
using static PlayerSession;

public class LoginTests
{
    [Fact]
    public void E1_LoggingInFetchesTheExhibitions()
    {
        LogIn("anna@expo.test", "anna123");

        WaitForScreen("Demo Hall");
        Assert.Equal(3, On(() => LanrolinApplication.Instance.CloudProvider.AvaliableExhibitions.Count));
        Assert.Equal("Anna Kovaleva", On(() => LanrolinApplication.Instance.CloudProvider.LocalUserProfile.DisplayName));
        // Only the communication id's length, 32, is checked.
        Assert.Equal(32, On(() => LanrolinApplication.Instance.CloudProvider.LocalUserProfile.CommunicationId.Length));
    }

    [Fact]
    public void E1_ACloudThatDoesNotAnswerAfterTheTokenRefusesWithAMessage()
    {
        // Restart comes before stopping Cloud, so initialization runs with no server answering.
        Restart();
        Cloud.Stop();
        try
        {
            // The result is a success flag and a message; the token string only has to be
            // non-empty for the request to be tried.
            var (success, message) = Await(() => LanrolinApplication.Instance.CloudProvider.TryInitialize("a-saved-token"));
            Assert.False(success);
            Assert.Equal("No responce from the server", message);
            // Fetching the exhibitions fails too without the cloud.
            Assert.False(Await(() => LanrolinApplication.Instance.CloudProvider.TryGetExhibitions()));
        }
        finally
        {
            RestartCloud();
        }
    }

    [Fact]
    public void TheStart_AWaitWithoutSecondsIsNotUnderstoodAndThePlayerGoesOn()
    {
        // A unique temporary data folder for this process.
        string data = Path.Combine(Path.GetTempPath(), "lanrolin-player-" + Guid.NewGuid().ToString("N"));
        // Redirected input and output let the test feed commands and read the replies.
        var start = new ProcessStartInfo("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "Player.dll")} --data {data}")
            { RedirectStandardInput = true, RedirectStandardOutput = true };
        using var player = Process.Start(start);
        // A bare wait lacks its seconds and is refused with a message, yet wait 0.5 and quit still
        // run, so the exit code must be 0.
        player.StandardInput.Write("wait\nwait 0.5\nquit\n");
        // Closing input marks its end, so ReadToEnd can return once the player stops.
        player.StandardInput.Close();
        string output = player.StandardOutput.ReadToEnd();

        // Up to 20 seconds for the exit.
        Assert.True(player.WaitForExit(20000));
        Assert.Equal(0, player.ExitCode);
        Assert.Contains("! not understood: wait", output);
    }

    [Theory]
    [InlineData("anna@expo.test", "wrong", "Incorrect e-mail or password")]
    [InlineData("", "", "Enter your e-mail and password")]
    public void E1_ARefusedLoginShowsTheServersMessageUntilOk(string login, string password, string message)
    {
        Restart();
        // With an empty login, nothing is typed into the login field.
        if (login.Length > 0) Type($"AuthorizationWindow[0]._loginInput {login}");
        Type($"AuthorizationWindow[0]._passwordInput {password}");
        // Two rounds show that the error window closes back to the login form and that the same
        // refusal comes again.
        for (int attempt = 0; attempt < 2; attempt++)
        {
            Type("AuthorizationWindow[0].OnSubmitClick");
            WaitForScreen($"ErrorWindow[0] _messageField: {message}");
            // No main window opens while the login is refused.
            Assert.Null(Find<MainWindow>());

            Type("ErrorWindow[0]._buttonOK");
            WaitFor(() => !Screen().Contains("ErrorWindow"), 5, "the error window closing");
            Assert.Contains("AuthorizationWindow[0] _loginInput", Screen());
        }

        // After the refusals, a right login still reaches the list.
        Type("AuthorizationWindow[0]._loginInput anna@expo.test");
        Type("AuthorizationWindow[0]._passwordInput anna123");
        Type("AuthorizationWindow[0].OnSubmitClick");
        WaitForScreen("ExhibitionView[0] _nameField: Armament Expo 2026");
    }

    [Fact]
    public void E2_TheListShowsACardPerExhibitionWithItsMarkAndImage()
    {
        LogIn("anna@expo.test", "anna123");
        // Waits until the third card's image, 32x18, is shown.
        WaitForScreen("ExhibitionView[2] _exhibitionImage: <image 32x18>");

        string[] cards = Screen().Split('\n').Where(l => l.StartsWith("ExhibitionView[")).ToArray();
        Assert.Contains("ExhibitionView[0] _nameField: Armament Expo 2026", cards.Select(c => c.Trim()));
        Assert.Contains("ExhibitionView[1] _descriptionField: By invitation: the industry's private day.", cards.Select(c => c.Trim()));
        Assert.Contains("ExhibitionView[1] Label: Invitation only", cards.Select(c => c.Trim()));
        Assert.Contains("ExhibitionView[2] Label: Demo", cards.Select(c => c.Trim()));
        // The first exhibition has no mark, so it has no Label line.
        Assert.DoesNotContain(cards, c => c.StartsWith("ExhibitionView[0] Label"));
    }

    [Fact]
    public void E3_WithoutAnAvatarTheEditorSavesTheChosenOneAndReturnsToTheList()
    {
        LogIn("boris@expo.test", "boris123");
        WaitForScreen("Demo Hall");
        // an avatar of the editor's list that fails to load is left out of the choice
        On(() =>
        {
            // Puts a missing model at the start of the editor's private women list; the lambda
            // returns true only so that On has a value to return.
            var editor = UnityEngine.Object.FindObjectsOfType<LoadingSceneMenuManager>().Single().Get<Avatar3DSceneBehaviour>("_avatarEditor");
            editor.Get<System.Collections.Generic.List<string>>("_womenAvatars").Insert(0, Cloud.BaseUrl + "avatars/missing.glb");
            return true;
        });

        Type("ExhibitionView[0].OnEnterClick");
        // Expects two loaded children under RootW, without the inserted missing model.
        WaitFor(() => Find<Avatar3DSceneBehaviour>() != null && GameObject.Find("RootW") != null && GameObject.Find("RootW").transform.childCount == 2, 15, "the avatars loading");
        Assert.Null(Find<MainWindow>());
        // Female, then one Next, must lead to woman2, which the saved url has to end with.
        Type("Avatar3DSceneBehaviour[0]._femaleToggle on");
        Wait(1);
        Type("Avatar3DSceneBehaviour[0].NextAvatar");
        Wait(1);
        Type("Avatar3DSceneBehaviour[0].OnSubmitAvatarClick");

        WaitFor(() => Cloud.Log.Any(e => e.user == "boris@expo.test" && e.action == "updateavatar"), 10, "the avatar reaching the cloud");
        string saved = Cloud.Log.Last(e => e.action == "updateavatar").value;
        Assert.EndsWith("/avatars/woman2.glb", saved);
        WaitForScreen("ExhibitionView[0] _nameField: Armament Expo 2026");
        // The local profile now holds the url that was saved.
        Assert.Equal(saved, On(() => LanrolinApplication.Instance.CloudProvider.LocalUserProfile.avatar_data));
    }
}
