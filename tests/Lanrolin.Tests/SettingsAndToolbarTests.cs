/*
 * End-to-end tests of the player's settings window and its toolbar, driven through PlayerSession's
 * typed lines on the shared engine. E18 changes settings and checks that they take effect and are
 * saved to settings.json and PlayerPrefs, then resets the live values and checks that
 * ApplyLoadedSettings restores them. Because every test shares one engine and data folder, E18
 * puts the defaults back in a finally block. E19 opens and closes each toolbar window, then checks
 * zone alerts and how overlapping alerts time out.
 */
using System.IO;
using System.Linq;
using I2.Loc;
using LanrolinPlayer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static PlayerSession;

public class SettingsAndToolbarTests
{
    [Fact]
    public void E18_ChangedSettingsAreAppliedSavedAndAppliedAgain()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        try
        {
            // The settings window is opened through its toolbar toggle before its controls can be
            // typed at.
            Type("GeneralWindow[0]._settingsVisual on");
            Type("SettingsWindow[0]._enviromentSoundVolumeSlider 0.4");
            Type("SettingsWindow[0]._graphicQualityDropdown Low");
            Type("SettingsWindow[0]._mouseHorizontalSensivitySlider 2");
            Type("SettingsWindow[0]._languageDropdown Russian");
            Type("SettingsWindow[0]._audioInputDropdown Headset Microphone");
            Type("SettingsWindow[0]._audioOutputDropdown Headphones");

            // Compared to 3 decimal places, since the slider value is a float.
            Assert.Equal(0.4f, On(() => AudioListener.volume), 3);
            // The "Low" choice corresponds to quality level 1.
            Assert.Equal(1, On(QualitySettings.GetQualityLevel));
            Assert.Equal(2f, On(() => LanrolinApplication.Instance.InputProvider.Get<float>("_horizontalMouseSensivity")));
            Assert.Equal("Russian", On(() => LocalizationManager.CurrentLanguage));
            string saved = File.ReadAllText(Path.Combine(UnityStandIn.Host.DataFolder, "settings.json"));
            Assert.Contains("\"graphic_quality\":\"Low\"", saved);
            Assert.Contains("\"language\":\"Russian\"", saved);
            // The output device is kept in PlayerPrefs, not in settings.json.
            Assert.Equal("Headphones", On(() => PlayerPrefs.GetString("output_device")));
            var devices = exhibition.CommunicationProvider;
            // Device switches take effect over frames, so the test waits for them instead of
            // asserting at once.
            WaitFor(() => devices.AvaliableOutputAudioDevices.ActiveDevice.Name == "Headphones" && devices.AvaliableInputAudioDevices.ActiveDevice.Name == "Headset Microphone", 5, "the chosen devices active");

            // the next start (its default devices active) applies what was saved
            On(() => { AudioListener.volume = 1f; QualitySettings.SetQualityLevel(3); devices.SetAudioInputDevice(0); devices.SetAudioOutputDevice(0); return true; });
            // Waiting for the default device first ensures the later check sees a change made by
            // ApplyLoadedSettings, not the earlier choice still active.
            WaitFor(() => devices.AvaliableOutputAudioDevices.ActiveDevice.Name == "Default Speakers", 5, "the default device again");
            On(() => { UserSettings.ApplyLoadedSettings(); return true; });
            Assert.Equal(0.4f, On(() => AudioListener.volume), 3);
            Assert.Equal(1, On(QualitySettings.GetQualityLevel));
            WaitFor(() => devices.AvaliableOutputAudioDevices.ActiveDevice.Name == "Headphones" && devices.AvaliableInputAudioDevices.ActiveDevice.Name == "Headset Microphone", 5, "the saved devices active again");
        }
        finally
        {
            // Restores the defaults, because later tests share this engine and its saved settings.
            On(() => { UserSettings.Language = "English"; UserSettings.EnviromentVolume = 1f; UserSettings.GraphicQuality = "High"; UserSettings.MouseHorizontalSensivity = 1f;
                          UserSettings.AudioInput = "Default Microphone"; UserSettings.AudioOutput = "Default Speakers"; return true; });
        }
    }

    [Fact]
    public void E19_ToolbarTogglesOpenTheirWindowsAndAlertsShowTranslatedTexts()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        Assert.True(On(() => Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.loop && s.clip.name == "Ambient")), "the ambient loop playing");
        // The map toggle starts off, so turning it on in the loop below is a real change.
        Assert.Contains("GeneralWindow[0] _mapVisual: (off)", Screen());
        // Each pair is a toolbar toggle field and the UI field of the window it controls.
        foreach (var (toggle, window) in new[] { ("_chatVisual", "_chatWindow"), ("_visitorsListsVisual", "_visitorsListWindow"), ("_settingsVisual", "_settingsWindow"), ("_mapVisual", "_mapWindow"), ("_bagVisual", "_bagWindow"), ("_teleportVisual", "_teleportEventWindow"), ("_groupingVisual", "_groupingWindow") })
        {
            Type($"GeneralWindow[0].{toggle} on");
            WaitFor(() => exhibition.UI.Get<UICanvasWindow>(window).IsOpened, 3, $"{window} opening");
            Type($"GeneralWindow[0].{toggle} off");
            WaitFor(() => !exhibition.UI.Get<UICanvasWindow>(window).IsOpened, 3, $"{window} closing");
        }

        Type("GeneralWindow[0]._mapVisual on");
        Type("MapWindow[0].OnCloseCLick");
        // Closing the map window with its own button must also turn its toolbar toggle off.
        WaitFor(() => !exhibition.UI.Get<GeneralWindow>("_generalUiWindow").Get<LanrolinToggle>("_mapVisual").isOn, 3, "the toolbar following the window's own close");

        // This position lies in the Armour Works stand, whose zone shows an alert on entry.
        On(() => exhibition.LocalVisitor.transform.position = new Vector3(-15, 0, 15));
        WaitForScreen("AllertWindow[0] _textField: You are in the zone \n Armour Works");
        // The zone alert closes by itself within 6 s.
        WaitFor(() => !Screen().Contains("AllertWindow[0] _textField"), 6, "the alert going away");

        // an alert shown while another one waits stays for its own time
        On(() => { exhibition.UI.ShowAllert("First alert", 1f); return true; });
        Wait(0.6);
        On(() => { exhibition.UI.ShowAllert("Second alert", 3f); return true; });
        Wait(1.8);
        Assert.Contains("AllertWindow[0] _textField: Second alert", Screen());
    }
}
