/*
 * Keeps user preferences in static fields and loads them once, when the class is first used. Most
 * preferences come from a settings.json file, while the audio device names come from two
 * PlayerPrefs keys. Each setter pushes its value into localization, audio, quality, the
 * communication provider or the input provider, then rewrites the file and prefs.
 * ApplyLoadedSettings pushes all loaded values again without writing anything.
 */
using System;
using System.IO;
using System.Linq;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Field names are the JSON keys of settings.json; audio device names are not stored here.
/// </summary>
public class SettingsHolder
{
    public string language;
    public float audio_enviroment_volume;
    public string graphic_quality;
    public float mouse_sensivity_horizontal;
    public float mouse_sensivity_vertical;
}

public static class UserSettings
{
    /// <summary>
    /// Set once by the static constructor to settings.json three directories above StreamingAssets.
    /// </summary>
    private static string _settingsPath;

    #region Settings fields
    private static string _language = "English";
    private static string _audioInput = string.Empty;
    private static string _audioOutput = string.Empty;
    private static float _enviromentVolume = 1f;
    private static float _mouseHorizontalSensivity = 1f;
    private static float _mouseVerticalSensivity = 1f;
    private static string _graphicQuality = "High";


    public static string Language
    {
        get { return _language; }
        set
        {
            // An unknown language throws before anything changes, so the field, localization and
            // file keep their old values.
            if (LocalizationManager.HasLanguage(value))
            {
                LocalizationManager.CurrentLanguage = value;
                _language = value;
                OnSettingChanged();
            }
            else
            {
                throw new Exception("Try set incorrect language " + value);
            }
        }
    }

    public static float EnviromentVolume
    {
        get { return _enviromentVolume; }
        set
        {
            // Volume is applied to the global AudioListener, so it scales all audio heard in the
            // app.
            AudioListener.volume = value;
            _enviromentVolume = value;
            OnSettingChanged();
        }
    }

    public static string AudioInput
    {
        get { return _audioInput; }
        set
        {
            // IndexOf gives -1 when the name is not in the provider's device list, and that index
            // is passed on unchanged.
            int audioInputIndex = Singleton<LanrolinApplication>.Instance.CommunicationProvider.AvaliableInputAudioDevices.AvailableDevices.Select(d => d.Name).ToList().IndexOf(value);
            Singleton<LanrolinApplication>.Instance.CommunicationProvider.SetAudioInputDevice(audioInputIndex);
            _audioInput = value;
            OnSettingChanged();
        }
    }

    public static string AudioOutput
    {
        get { return _audioOutput; }
        set
        {
            int audioOutputIndex = Singleton<LanrolinApplication>.Instance.CommunicationProvider.AvaliableOutputAudioDevices.AvailableDevices.Select(d => d.Name).ToList().IndexOf(value);
            Singleton<LanrolinApplication>.Instance.CommunicationProvider.SetAudioOutputDevice(audioOutputIndex);
            _audioOutput = value;
            OnSettingChanged();
        }
    }
    public static string GraphicQuality
    {
        get { return _graphicQuality; }
        set
        {
            _graphicQuality = value;
            // The quality name is looked up among QualitySettings.names; an unknown name gives -1.
            QualitySettings.SetQualityLevel(QualitySettings.names.ToList().IndexOf(value));
            OnSettingChanged();
        }
    }

    public static float MouseHorizontalSensivity
    {
        get { return _mouseHorizontalSensivity; }
        set
        {
            _mouseHorizontalSensivity = value;
            Singleton<LanrolinApplication>.Instance.InputProvider.OnSensivityHorizontalChanged(value);
            OnSettingChanged();
        }
    }

    public static float MouseVerticalSensivity
    {
        get { return _mouseVerticalSensivity; }
        set
        {
            _mouseVerticalSensivity = value;
            Singleton<LanrolinApplication>.Instance.InputProvider.OnSensivityVerticalChanged(value);
            OnSettingChanged();
        }
    }
    #endregion

    /// <summary>
    /// If the settings file is missing or unreadable, this constructor throws and later uses of the
    /// class fail with TypeInitializationException. When the PlayerPrefs keys are absent, the
    /// LanrolinApplication communication provider must already exist.
    /// </summary>
    static UserSettings()
    {
        var flatStructureDir = new DirectoryInfo(Application.streamingAssetsPath).Parent.Parent.Parent;
        _settingsPath = Path.Combine(flatStructureDir.FullName, "settings.json");
        DeserializeSettings();
    }

    /// <summary>
    /// Применяет ранее загруженные настройки.
    /// Нужно для того чтобы эти настройки применились до SetAudioInputDevice и SetAudioInputDevice, иначе предпочтительные устройства установятся только после первой активации айдиентити, что неудовлетворительно
    /// </summary>
    public static void ApplyLoadedSettings()
    {
        // Unlike the Language setter, an unknown saved language is skipped without an error.
        if (LocalizationManager.HasLanguage(_language))
        {
            LocalizationManager.CurrentLanguage = _language;
        }

        AudioListener.volume = _enviromentVolume;

        // Each device is applied in its own try, so a failure with input still lets output,
        // quality and sensitivity be applied.
        try
        {
            var allAudioInputDevices = Singleton<LanrolinApplication>.Instance.CommunicationProvider.AvaliableInputAudioDevices.AvailableDevices.Select(d => d.Name).ToList();
            int audioInputIndex = allAudioInputDevices.IndexOf(_audioInput);
            Debug.Log($"Try set Input. name: {_audioInput}. Index: {audioInputIndex}");
            Singleton<LanrolinApplication>.Instance.CommunicationProvider.SetAudioInputDevice(audioInputIndex);
            Debug.Log($"Input set. name: {_audioInput}. Index: {audioInputIndex}");
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        try
        {

            var allAudioOutputDevices = Singleton<LanrolinApplication>.Instance.CommunicationProvider.AvaliableOutputAudioDevices.AvailableDevices.Select(d => d.Name).ToList();
            int audioOutputIndex = allAudioOutputDevices.IndexOf(_audioOutput);

            Debug.Log($"Try set Output. name: {_audioOutput}. Index: {audioOutputIndex}");
            Singleton<LanrolinApplication>.Instance.CommunicationProvider.SetAudioOutputDevice(audioOutputIndex);
            Debug.Log($"Output set. name: {_audioOutput}. Index: {audioOutputIndex}");

        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // Nothing here calls OnSettingChanged, so re-applying does not rewrite the file or prefs.
        QualitySettings.SetQualityLevel(QualitySettings.names.ToList().IndexOf(_graphicQuality));

        Singleton<LanrolinApplication>.Instance.InputProvider.OnSensivityHorizontalChanged(_mouseHorizontalSensivity);
        Singleton<LanrolinApplication>.Instance.InputProvider.OnSensivityVerticalChanged(_mouseVerticalSensivity);

    }

    private static void DeserializeSettings()
    {
        var settings = JsonConvert.DeserializeObject<SettingsHolder>(File.ReadAllText(_settingsPath));

        _language = settings.language;
        _enviromentVolume = settings.audio_enviroment_volume;
        _graphicQuality = settings.graphic_quality;
        _mouseHorizontalSensivity = settings.mouse_sensivity_horizontal;
        _mouseVerticalSensivity = settings.mouse_sensivity_vertical;

        // Only the input key is checked because this class always writes both device keys
        // together.
        if (PlayerPrefs.HasKey("input_device"))
        {
            _audioInput = PlayerPrefs.GetString("input_device");
            _audioOutput = PlayerPrefs.GetString("output_device");
        }
        else
        {
            // On first run the currently active devices become the saved preference and are stored
            // at once.
            _audioInput = Singleton<LanrolinApplication>.Instance.CommunicationProvider.AvaliableInputAudioDevices.ActiveDevice.Name;
            _audioOutput = Singleton<LanrolinApplication>.Instance.CommunicationProvider.AvaliableOutputAudioDevices.ActiveDevice.Name;
            PlayerPrefs.SetString("input_device", _audioInput);
            PlayerPrefs.SetString("output_device", _audioOutput);
            PlayerPrefs.Save();
        }
    }

    private static void SerializeSettings()
    {
        var settings = new SettingsHolder()
        {
            language = _language,
            audio_enviroment_volume = _enviromentVolume,
            graphic_quality = _graphicQuality,
            mouse_sensivity_horizontal = _mouseHorizontalSensivity,
            mouse_sensivity_vertical = _mouseVerticalSensivity,
        };
        // The whole state is written on every change, not just the value that changed.
        File.WriteAllText(_settingsPath, JsonConvert.SerializeObject(settings));
        PlayerPrefs.SetString("input_device", _audioInput);
        PlayerPrefs.SetString("output_device", _audioOutput);
        PlayerPrefs.Save();
    }

    private static void OnSettingChanged()
    {
        SerializeSettings();
    }
}
