/*
 * The app-wide singleton: reads server addresses once from a Resources JSON, owns the cloud, Vivox
 * voice and PC input providers, and handles logging in and entering exhibitions. The voice manager
 * is made in Awake and processed every frame in Update. Logging in initializes the cloud first,
 * then voice with the profile's ids. Entering an exhibition loads its scene and then starts it on
 * that scene's ExhibitionBehaviour; switching events leaves the current one first.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>The exhibition client's start: the cloud, voice and input providers, logging in and entering exhibitions.</summary>
public class LanrolinApplication : Singleton<LanrolinApplication>
{
    /// <summary>The server addresses: Resources/LanrolinSettings.json.</summary>
    private class Settings
    {
        public string CLOUD_API_LINK;
        public string RUNTIME_MULTYPLAYER_SERVER_IP;
        public int RUNTIME_MULTYPLAYER_SERVER_PORT;
        public string VOICE_SERVICE_LINK;
        public string CATALOG_API_LINK;
        public string EXHIBITION_BUNDLES_CATALOGS_LINK;
    }

    private static Settings _settings;

    /// <summary>
    /// Loaded on the first read of any setting and kept after that; a missing LanrolinSettings
    /// asset throws on that first read.
    /// </summary>
    private static Settings LoadedSettings =>
        _settings ??= JsonConvert.DeserializeObject<Settings>(Resources.Load<TextAsset>("LanrolinSettings").text);

    public static string CLOUD_API_LINK => LoadedSettings.CLOUD_API_LINK;
    public static string RUNTIME_MULTYPLAYER_SERVER_IP => LoadedSettings.RUNTIME_MULTYPLAYER_SERVER_IP;
    public static int RUNTIME_MULTYPLAYER_SERVER_PORT => LoadedSettings.RUNTIME_MULTYPLAYER_SERVER_PORT;
    public static string VOICE_SERVICE_LINK => LoadedSettings.VOICE_SERVICE_LINK;
    public static string CATALOG_API_LINK => LoadedSettings.CATALOG_API_LINK;
    public static string EXHIBITION_BUNDLES_CATALOGS_LINK => LoadedSettings.EXHIBITION_BUNDLES_CATALOGS_LINK;

    [SerializeField] private LanrolinCloudProvider _cloudProvider;
    [SerializeField] private PCInputActionsProvider _inputProvider;
    [SerializeField] private string _exhibitionSceneName = "Exhibition";
    [SerializeField] private bool _enableDebugMode;
    [SerializeField] private bool _isDev;

    private VivoxManager _communicationProvider;

    public LanrolinCloudProvider CloudProvider => _cloudProvider;
    public ICommunicationProvider CommunicationProvider => _communicationProvider;
    /// <summary>
    /// This reads the voice manager, so it needs Awake to have run.
    /// </summary>
    public CommunicationProviderType CommunicationType => _communicationProvider.ProviderType;
    public PCInputActionsProvider InputProvider => _inputProvider;
    public bool EnableDebugMode => _enableDebugMode;
    public bool IsDev => _isDev;

    protected override void Awake()
    {
        base.Awake();
        _communicationProvider = new VivoxManager();
    }

    private void Update()
    {
        _communicationProvider.Process(Time.deltaTime);
    }

    private void OnApplicationQuit()
    {
        _communicationProvider.OnApplicationQuit();
    }

    public async Task<(bool success, string error)> TryAuthorizationInCloud(string login, string password)
    {
        // Cloud login must succeed first, because the voice login needs the local profile it sets.
        var (success, message) = await _cloudProvider.TryInitialize(login, password);
        if (!success)
        {
            return (false, message);
        }

        var profile = _cloudProvider.LocalUserProfile;
        // A failed voice login is only logged; the result still reports success with the cloud's
        // message.
        if (!await _communicationProvider.Initialize(profile.CommunicationId, profile.DisplayName))
        {
            Debug.LogError("Voice chat login failed");
        }

        return (true, message);
    }

    public async void LoadExhibition(ExhibitionData exhibition)
    {
        // Starting waits for the scene load, so the ExhibitionBehaviour singleton used is the one
        // present after loading.
        await SceneManager.LoadSceneAsync(_exhibitionSceneName);
        Singleton<ExhibitionBehaviour>.Instance.StartExhibition(exhibition);
    }

    public async void ChangeEventTo(ExhibitionData exhibition)
    {
        // The current exhibition is left before the next one loads.
        await Singleton<ExhibitionBehaviour>.Instance.LeaveExhibition();
        LoadExhibition(exhibition);
    }

    public static void Quit()
    {
        Application.Quit();
    }
}
