/*
 * Presents user preferences across four tabs (common, audio, graphic and controls) whose
 * visibility follows the tab toggles. Initialize must run first: it stores the parent UI and the
 * communication provider, fills the audio and quality dropdowns, and wires the controls so that a
 * user change writes straight into UserSettings. Each time the window opens, the AfterOpen
 * subscription calls UpdateView. UpdateView pushes the stored UserSettings and the current quality
 * level back into the controls without notification, so syncing the view never writes the settings
 * again.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsWindow : UICanvasResizableWindow
{
    [Header("COMMON")]
    [SerializeField]
    private GameObject _commonTab;
    [SerializeField]
    private TMP_Dropdown _languageDropdown;

    [Header("AUDIO")]
    [SerializeField]
    private GameObject _audioTab;
    [SerializeField]
    private TMP_Dropdown _audioInputDropdown;
    [SerializeField]
    private TMP_Dropdown _audioOutputDropdown;
    [SerializeField]
    private Slider _enviromentSoundVolumeSlider;

    [Header("GRAPHIC")]
    [SerializeField]
    private GameObject _graphicTab;
    [SerializeField]
    private TMP_Dropdown _graphicQualityDropdown;

    [Header("CONTROLS")]
    [SerializeField]
    private GameObject _controlsTab;
    [SerializeField]
    private Slider _mouseVerticalSensivitySlider;
    [SerializeField]
    private Slider _mouseHorizontalSensivitySlider;

    /// <summary>
    /// These start with no-op handlers so raising them needs no null check; OnDestroy resets them
    /// to no-ops, which drops any subscribers.
    /// </summary>
    private event Action<float> _mouseVerticalSensivityChanged = v => { };
    private event Action<float> _mouseHorizontalSensivityChanged = v => { };

    private ICommunicationProvider _communicationProvider;
    private ExhibitionUI _parentUI;

    public void Initialize(ExhibitionUI parent, ICommunicationProvider communicationProvider)
    {
        _parentUI = parent;
        _communicationProvider = communicationProvider;
        // Subscribed once here and removed in OnDestroy, so UpdateView runs on every open of the
        // window.
        AfterOpen += SettingsWindow_AfterOpen;
        InitCommonSettingsWindow();
        InitAudioSettingsWindow();
        InitGraphicSettingsWindow();
        InitControlsSettingsWindow();
    }

    protected override void OnDestroy()
    {
        AfterOpen -= SettingsWindow_AfterOpen;
        _mouseVerticalSensivityChanged = v => { };
        _mouseHorizontalSensivityChanged = v => { };
    }

    public void OnCloseCLick()
    {
        // Closing is delegated to the parent UI instead of the base CloseWindow.
        _parentUI.SetActiveSettingsWindow(false);
    }

    /// <summary>
    /// Each tab handler ties one toggle's state to the visibility of one tab panel.
    /// </summary>
    public void OnCommonTabValueChanged(bool opened)
    {
        _commonTab.SetActive(opened);
    }

    public void OnAudioTabValueChanged(bool opened)
    {
        _audioTab.SetActive(opened);
    }
    public void OnGraphicTabValueChanged(bool opened)
    {
        _graphicTab.SetActive(opened);
    }

    public void OnControlsTabValueChanged(bool opened)
    {
        _controlsTab.SetActive(opened);
    }

    private void SettingsWindow_AfterOpen()
    {
        UpdateView();
    }

    private void InitCommonSettingsWindow()
    {
        // Clearing the listeners first keeps a repeated Initialize from stacking duplicate
        // handlers.
        _languageDropdown.onValueChanged.RemoveAllListeners();
        // The option text, not its index, is stored, so UpdateView later finds the selection by
        // text.
        _languageDropdown.onValueChanged.AddListener(languageNum => { UserSettings.Language = _languageDropdown.options[languageNum].text; });
    }

    private void InitAudioSettingsWindow()
    {
        _audioInputDropdown.onValueChanged.RemoveAllListeners();
        _audioInputDropdown.ClearOptions();
        _audioInputDropdown.AddOptions(_communicationProvider.AvaliableInputAudioDevices.AvailableDevices.Select(device => device.Name).ToList());
        // The active device is matched by name; when no option matches, -1 is assigned as the
        // dropdown value.
        var inputChoises = _audioInputDropdown.options.Find(option => option.text == _communicationProvider.AvaliableInputAudioDevices.ActiveDevice.Name);
        _audioInputDropdown.value = inputChoises != null ? _audioInputDropdown.options.IndexOf(inputChoises) : -1;
        // The listener is added after the value is set, so the initial selection is not written
        // into UserSettings.
        _audioInputDropdown.onValueChanged.AddListener(deviceNum => { UserSettings.AudioInput = _audioInputDropdown.options[deviceNum].text; });

        _audioOutputDropdown.onValueChanged.RemoveAllListeners();
        _audioOutputDropdown.ClearOptions();
        _audioOutputDropdown.AddOptions(_communicationProvider.AvaliableOutputAudioDevices.AvailableDevices.Select(device => device.Name).ToList());
        var outputChoises = _audioOutputDropdown.options.Find(option => option.text == _communicationProvider.AvaliableOutputAudioDevices.ActiveDevice.Name);
        _audioOutputDropdown.value = outputChoises != null ? _audioOutputDropdown.options.IndexOf(outputChoises) : -1;
        _audioOutputDropdown.onValueChanged.AddListener(deviceNum => { UserSettings.AudioOutput = _audioOutputDropdown.options[deviceNum].text; });

        // The slider starts from the live listener volume; UpdateView replaces this with
        // UserSettings.EnviromentVolume on each open.
        _enviromentSoundVolumeSlider.value = AudioListener.volume;
        _enviromentSoundVolumeSlider.onValueChanged.RemoveAllListeners();
        _enviromentSoundVolumeSlider.onValueChanged.AddListener(v => UserSettings.EnviromentVolume = v);
    }

    private void InitGraphicSettingsWindow()
    {
        _graphicQualityDropdown.ClearOptions();
        _graphicQualityDropdown.AddOptions(QualitySettings.names.ToList());
        // Listeners are removed before the value is assigned, so setting the initial quality level
        // does not trigger an old handler.
        _graphicQualityDropdown.onValueChanged.RemoveAllListeners();
        _graphicQualityDropdown.value = QualitySettings.GetQualityLevel();
        // The index maps straight into QualitySettings.names because the options were built from
        // that array in the same order; for example, index 2 stores the third quality name.
        _graphicQualityDropdown.onValueChanged.AddListener(qualityIndex => UserSettings.GraphicQuality = QualitySettings.names[qualityIndex]);
    }

    private void InitControlsSettingsWindow()
    {
        _mouseHorizontalSensivitySlider.onValueChanged.RemoveAllListeners();
        _mouseHorizontalSensivitySlider.onValueChanged.AddListener(v => UserSettings.MouseHorizontalSensivity = v);
        _mouseVerticalSensivitySlider.onValueChanged.RemoveAllListeners();
        _mouseVerticalSensivitySlider.onValueChanged.AddListener(v => UserSettings.MouseVerticalSensivity = v);
    }

    private void UpdateView()
    {
        // A stored language that is absent from the options leaves the current selection
        // unchanged.
        var lang = _languageDropdown.options.Find(o => o.text == UserSettings.Language);
        if (lang != null)
        {
            var currentLang = _languageDropdown.options.IndexOf(lang);
            if (_languageDropdown.value != currentLang)
            {
                _languageDropdown.SetValueWithoutNotify(currentLang);
            }
        }
        // The lookup is by text. With the options Mic A and Mic B and a stored AudioInput of Mic
        // B, the index found is 1 and is applied only if it differs from the current value.
        var inputDevice = _audioInputDropdown.options.Find(o => o.text == UserSettings.AudioInput);
        if (inputDevice != null)
        {
            var currentDevice = _audioInputDropdown.options.IndexOf(inputDevice);
            if (_audioInputDropdown.value != currentDevice)
            {
                _audioInputDropdown.SetValueWithoutNotify(currentDevice);
            }
        }
        var outputDevice = _audioOutputDropdown.options.Find(o => o.text == UserSettings.AudioOutput);
        if (outputDevice != null)
        {
            var currentDevice = _audioOutputDropdown.options.IndexOf(outputDevice);
            if (_audioOutputDropdown.value != currentDevice)
            {
                _audioOutputDropdown.SetValueWithoutNotify(currentDevice);
            }
        }
        _enviromentSoundVolumeSlider.SetValueWithoutNotify(UserSettings.EnviromentVolume);

        // Quality comes from the engine's current level rather than from
        // UserSettings.GraphicQuality.
        _graphicQualityDropdown.SetValueWithoutNotify(QualitySettings.GetQualityLevel());

        _mouseHorizontalSensivitySlider.SetValueWithoutNotify(UserSettings.MouseHorizontalSensivity);
        _mouseVerticalSensivitySlider.SetValueWithoutNotify(UserSettings.MouseVerticalSensivity);
    }
}
