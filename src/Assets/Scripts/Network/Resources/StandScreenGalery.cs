using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// A stand's screen: photos, videos and PDFs of one gallery slot, one shown at a time by its player.
/// With sharing on, the shown item, the video's playback and the PDF's page reach every visitor in the zone.
/// </summary>
public class StandScreenGalery : NetworkContent
{
    /// <summary>
    /// Static, so it is shared by every gallery in the process.
    /// </summary>
    private static readonly Dictionary<string, MediaResource> _galeryesCache = new Dictionary<string, MediaResource>();

    [SerializeField] private StandGaleryPhotoPlayer _photoPlayer;
    [SerializeField] private StandGaleryVideoPlayer _videoPlayer;
    [SerializeField] private StandGaleryPDFPlayer _pdfPlayer;
    [SerializeField] private GameObject _splashScreen;
    [SerializeField] private GameObject _loadingScreen;
    [SerializeField] private GameObject _settingsButton;
    [SerializeField] private RectTransform[] _playersViews;
    [SerializeField] private List<string> _switchResourceTimeVariants = new List<string>();

    private readonly List<MediaResource> _resources = new List<MediaResource>();
    private readonly Dictionary<RectTransform, Transform> _playersViewsParents = new Dictionary<RectTransform, Transform>();
    /// <summary>
    /// -1 means nothing shown. The current index is what is displayed; the pending one is what
    /// Serialize sends.
    /// </summary>
    private int _currentResourceNumber = -1;
    private int _potencialResourceNumber = -1;
    private bool _potencialSynchronizationEnabled;
    private bool _isLocalVisitorStandAdmin;
    private int _standNumber;
    private int _slotNumber;
    private bool _isFullscreen;
    private StandGalerySettingsWindow _settingsWindow;

    public int SlotNumber => _slotNumber;
    public bool IsResourceLoading { get; private set; }
    public MediaResource CurrentResource => _currentResourceNumber >= 0 ? _resources[_currentResourceNumber] : null;

    /// <summary>
    /// Disposes every cached resource. Entries must not be used after this.
    /// </summary>
    public static void ClearGaleryesCache()
    {
        foreach (var resource in _galeryesCache.Values)
        {
            resource.Dispose();
        }
        _galeryesCache.Clear();
    }

    public void Initialize(List<MediaObject2D> media, bool isLocalVisitorStandAdmin, int standId, int slot)
    {
        _isLocalVisitorStandAdmin = isLocalVisitorStandAdmin;
        _standNumber = standId;
        _slotNumber = slot;

        // Initialize may run again. Old resources are unhooked first so they stop calling
        // Resource_SelectStatusChanged.
        foreach (var resource in _resources)
        {
            resource.SelectStatusChanged -= Resource_SelectStatusChanged;
        }
        _resources.Clear();

        foreach (var item in media)
        {
            var resource = CreateResource(item);
            if (resource == null)
            {
                // Skipped items shift indices, so _resources indices can differ from media
                // indices.
                Debug.LogError($"Unsupported galery content {item.url} on stand {standId}, slot {slot}");
                continue;
            }

            resource.SelectStatusChanged += Resource_SelectStatusChanged;
            _resources.Add(resource);
        }

        // Removing before adding keeps one zone subscription across repeated calls.
        _parentZone.OnLocalVisitorColliderEvent.RemoveListener(Zone_OnLocalVisitorEnter);
        _parentZone.OnLocalVisitorColliderEvent.AddListener(Zone_OnLocalVisitorEnter);

        UpdateUIVisibleByRules();

        // An index still in range is kept, even if it now points to a different resource.
        if (_currentResourceNumber >= _resources.Count)
        {
            _currentResourceNumber = -1;
        }

        if (_currentResourceNumber == -1)
        {
            SetActiveSplashAndLoadingScreen(_resources.Count == 0, false);
            if (_resources.Count > 0)
            {
                _potencialResourceNumber = 0;
                // Not awaited; the load continues in the background.
                ChangeResource(0);
            }
        }
    }

    private static MediaResource CreateResource(MediaObject2D item)
    {
        MediaResource resource;
        switch (MediaResource.KnowResourceType(item.url))
        {
            case EMediaResourceType.Image:
                resource = new ImageResource();
                break;
            case EMediaResourceType.Video:
                resource = new VideoResource();
                break;
            case EMediaResourceType.PDF:
                resource = new PDFResource();
                break;
            default:
                return null;
        }

        resource.Initialize(item);
        return resource;
    }

    private void OnDestroy()
    {
        foreach (var resource in _resources)
        {
            resource.SelectStatusChanged -= Resource_SelectStatusChanged;
        }
    }

    #region Zone

    /// <summary>
    /// Leaving the zone turns sharing off locally without sending anything and destroys the
    /// settings window.
    /// </summary>
    private async void Zone_OnLocalVisitorEnter(bool enter)
    {
        if (enter)
        {
            InitializeSettingsWindow();
            return;
        }

        _enableNetworkSynchronization = _potencialSynchronizationEnabled = false;

        if (_settingsWindow != null)
        {
            await _settingsWindow.CloseWindow(0);
            Destroy(_settingsWindow.gameObject);
            _settingsWindow = null;
        }
    }

    #endregion

    #region Resources

    private void Resource_SelectStatusChanged(MediaResource resource, bool selected)
    {
        int index = _resources.IndexOf(resource);
        // Deselections and re-selecting the shown item are ignored.
        if (!selected || index == _currentResourceNumber)
        {
            return;
        }

        _potencialResourceNumber = index;
        // While sharing, only the pending index is sent; the local view is not changed here.
        if (_enableNetworkSynchronization)
        {
            SynchronizeState();
            return;
        }

        ChangeResource(index);
    }

    private async Task ChangeResource(int resourceIndex)
    {
        // Out-of-range indices are ignored.
        if (resourceIndex < 0 || resourceIndex >= _resources.Count)
        {
            return;
        }

        IsResourceLoading = true;
        // Set before any await so a newer call supersedes this one. Any SelectStatusChanged for
        // this resource also hits the early return.
        _currentResourceNumber = resourceIndex;
        for (int i = 0; i < _resources.Count; i++)
        {
            if (i != resourceIndex)
            {
                _resources[i].SetSelectStatus(false);
            }
        }
        _resources[resourceIndex].SetSelectStatus(true);

        // All players are hidden, the video closed and the PDF unloaded before the new one is
        // shown.
        SetActiveSplashAndLoadingScreen(false, true);
        _photoPlayer.SetActiveWindow(false);
        _videoPlayer.SetPlayerActive(false);
        _videoPlayer.SetActiveWindow(false);
        _pdfPlayer.Unload();
        _pdfPlayer.SetActiveWindow(false);

        var resource = _resources[resourceIndex];
        try
        {
            switch (resource)
            {
                case ImageResource image:
                    _photoPlayer.SetActiveWindow(true);
                    await _photoPlayer.LoadImage(image);
                    break;
                case VideoResource video:
                    _videoPlayer.SetActiveWindow(true);
                    _videoPlayer.SetPlayerActive(true);
                    await _videoPlayer.LoadVideo(video);
                    // Seeking is allowed only without sharing, or for the stand admin.
                    _videoPlayer.SetVideoSeekingEnable(!_enableNetworkSynchronization || _isLocalVisitorStandAdmin);
                    break;
                case PDFResource pdf:
                    _pdfPlayer.SetActiveWindow(true);
                    // This returns before the PDF finishes loading, so the loading screen hides
                    // early.
                    await _pdfPlayer.LoadDocument(pdf);
                    break;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // A failed load shows the splash only if no newer change replaced it.
            if (_currentResourceNumber == resourceIndex)
                SetActiveSplashAndLoadingScreen(true, false);
        }
        finally
        {
            if (_currentResourceNumber == resourceIndex)
            {
                _loadingScreen.SetActive(false);
                IsResourceLoading = false;
            }
        }
    }

    public void ReloadCurrentResource()
    {
        if (_currentResourceNumber != -1)
        {
            ChangeResource(_currentResourceNumber);
        }
    }

    #endregion

    #region NetworkSynchronization

    public override byte[] Serialize()
    {
        var frame = new List<byte>();
        // Frame: 4-byte pending index, 1-byte share flag, then video or PDF state. Photos and
        // invalid indices send only these 5 bytes.
        frame.AddRange(BitConverter.GetBytes(_potencialResourceNumber));
        frame.AddRange(BitConverter.GetBytes(_potencialSynchronizationEnabled));

        switch (_potencialResourceNumber >= 0 && _potencialResourceNumber < _resources.Count ? _resources[_potencialResourceNumber] : null)
        {
            case VideoResource _:
                frame.AddRange(_videoPlayer.Serialize());
                break;
            case PDFResource _:
                frame.AddRange(_pdfPlayer.Serialize());
                break;
        }

        return frame.ToArray();
    }

    public override async void Deserialize(ArraySegment<byte> data, int offset)
    {
        // Needs the 5-byte header.
        if (data.Array == null || data.Array.Length - offset < 5)
        {
            return;
        }

        int numberResource = BitConverter.ToInt32(data.Array, offset);
        offset += 4;
        bool syncState = BitConverter.ToBoolean(data.Array, offset++);

        // The share flag is applied even when the index is invalid.
        OnShareModeChangedRemote(syncState);
        // Without sharing, the remote index and player state are ignored.
        if (!_enableNetworkSynchronization || numberResource < 0 || numberResource >= _resources.Count)
        {
            return;
        }

        _potencialResourceNumber = numberResource;
        if (numberResource != _currentResourceNumber)
        {
            await ChangeResource(numberResource);
        }

        // No player state follows, as with photos.
        if (offset >= data.Array.Length)
        {
            return;
        }

        switch (_resources[_currentResourceNumber])
        {
            case VideoResource _:
                // The whole array length is passed as the end of the timestamp.
                await _videoPlayer.Deserialize(data.Array, offset, data.Array.Length);
                break;
            case PDFResource _:
                await _pdfPlayer.Deserialize(data.Array, offset);
                break;
        }
    }

    private void OnShareModeChangedRemote(bool share)
    {
        // Repeated flags do nothing. A change updates both flags, the window, seeking and UI
        // rules.
        if (_enableNetworkSynchronization == share)
        {
            return;
        }

        _enableNetworkSynchronization = _potencialSynchronizationEnabled = share;
        _settingsWindow?.StandScreenGalery_OnSynchronizationChanged(share);
        _videoPlayer.SetVideoSeekingEnable(!share || _isLocalVisitorStandAdmin);
        UpdateUIVisibleByRules();
    }

    #endregion

    #region Players Events

    public void HandlePDFPlayerEvent_ScrollToPage(int pageIndex)
    {
        // While sharing, state is broadcast instead of applied locally; the same holds for the
        // handlers below.
        if (_enableNetworkSynchronization)
        {
            SynchronizeState();
            return;
        }

        _pdfPlayer.ScrollTo(pageIndex);
    }

    public void HandleVideoPlayerEvent_Play()
    {
        if (_enableNetworkSynchronization)
        {
            SynchronizeState();
            return;
        }

        // Local play resumes from the recorded position.
        _videoPlayer.SeekVideoToSynchronizedState();
        _videoPlayer.PlayVideo();
    }

    public void HandleVideoPlayerEvent_Pause()
    {
        if (_enableNetworkSynchronization)
        {
            SynchronizeState();
            return;
        }

        _videoPlayer.PauseVideo();
    }

    public void HandleVideoPlayerEvent_Stop()
    {
        if (_enableNetworkSynchronization)
        {
            SynchronizeState();
            return;
        }

        _videoPlayer.StopVideo();
    }

    public void HandleVideoPlayerEvent_Seek()
    {
        if (_enableNetworkSynchronization)
        {
            SynchronizeState();
            return;
        }

        _videoPlayer.SeekVideoToSynchronizedState();
    }

    public void SetActiveSplashAndLoadingScreen(bool splashActive, bool loadingActive)
    {
        _splashScreen.SetActive(splashActive);
        _loadingScreen.SetActive(loadingActive);
    }

    #endregion

    #region UI Events

    public void OnChangeShareModeClick(bool value)
    {
        if (value == _enableNetworkSynchronization)
        {
            return;
        }

        // Only the pending flag changes here. The real flag changes in OnShareModeChangedRemote.
        _potencialSynchronizationEnabled = value;
        SynchronizeState();
    }

    public void OnUploadFileClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.UI.GetUploadFileWindowInstance().Initialize("present", _standNumber, _slotNumber);
    }

    public void OnOpenSettingsMenuClick()
    {
        InitializeSettingsWindow();
        _settingsWindow.OpenWindow();
    }

    public void OnFullscreenClick()
    {
        // Toggled locally, then sent to the group.
        SetFullscreenMode(!_isFullscreen);
        Singleton<ExhibitionBehaviour>.Instance.SynchronizeGaleryFullscreenStateInGroup(_standNumber, _slotNumber, _isFullscreen);
    }

    public void SetFullscreenModeFromRemote(bool isFullscreen)
    {
        SetFullscreenMode(isFullscreen);
    }

    private void SetFullscreenMode(bool isFullscreen)
    {
        if (_isFullscreen == isFullscreen)
        {
            return;
        }

        _isFullscreen = isFullscreen;
        var fullscreenWindow = Singleton<ExhibitionBehaviour>.Instance.UI.GetGaleryFullscreenWindow();
        if (isFullscreen)
        {
            // Parents are recorded before the views move, so closing can return them.
            RememberViewsParents();
            fullscreenWindow.InitNewGalery(this, _playersViews);
            fullscreenWindow.OpenWindow();
        }
        else
        {
            fullscreenWindow.CloseWindow();
            ReturnViewsToGalery();
        }
    }

    public void EnableGaleryViewsOnAnotherScreen(bool enable, RectTransform screen = null)
    {
        // Disabling, or a null screen, returns the views.
        if (!enable || screen == null)
        {
            ReturnViewsToGalery();
            return;
        }

        RememberViewsParents();
        foreach (var view in _playersViews)
        {
            // Each view is stretched to fill the screen with no offset, scale or rotation.
            view.SetParent(screen, false);
            view.anchorMin = Vector2.zero;
            view.anchorMax = Vector2.one;
            view.offsetMin = Vector2.zero;
            view.offsetMax = Vector2.zero;
            view.localScale = Vector3.one;
            view.anchoredPosition3D = Vector3.zero;
            view.localRotation = Quaternion.identity;
        }
    }

    private void RememberViewsParents()
    {
        foreach (var view in _playersViews)
        {
            // Only the first parent is kept, so repeated moves still return views to the gallery.
            if (!_playersViewsParents.ContainsKey(view))
            {
                _playersViewsParents.Add(view, view.parent);
            }
        }
    }

    private void ReturnViewsToGalery()
    {
        // Destroyed views are skipped. The map is cleared so the next move records fresh parents.
        foreach (var pair in _playersViewsParents.Where(pair => pair.Key != null))
        {
            pair.Key.SetParent(pair.Value, false);
        }
        _playersViewsParents.Clear();
    }

    #endregion

    #region Settings Window

    public async void RefreshSettingsWindow()
    {
        // The window is rebuilt, and reopened only if it was open and this zone is current.
        bool opened = _settingsWindow != null && _settingsWindow.IsOpened;
        if (_settingsWindow != null)
        {
            await _settingsWindow.CloseWindow(0);
            DestroyImmediate(_settingsWindow.gameObject);
            _settingsWindow = null;
        }

        if (_parentZone != null && Singleton<ExhibitionBehaviour>.Instance.CurrentConcreteZone == _parentZone)
        {
            InitializeSettingsWindow();
            if (opened)
            {
                _settingsWindow.OpenWindow(0);
            }
        }
    }

    private void InitializeSettingsWindow()
    {
        if (_settingsWindow != null)
        {
            return;
        }

        _settingsWindow = Singleton<ExhibitionBehaviour>.Instance.UI.GetGalerySettingsWindowInstance();
        _settingsWindow.Initialize(this, _resources, _switchResourceTimeVariants);
        // Created closed. The null check above keeps one instance per gallery.
        _settingsWindow.CloseWindow(0);
        UpdateUIVisibleByRules();
    }

    private void UpdateUIVisibleByRules()
    {
        // Admins always keep settings. Others lose the button and window while sharing.
        if (_isLocalVisitorStandAdmin)
        {
            _settingsWindow?.InitializeUIRuleFilter(true);
            _settingsButton.SetActive(true);
            return;
        }

        if (_enableNetworkSynchronization)
        {
            _settingsWindow?.CloseWindow();
            _settingsButton.SetActive(false);
        }
        else
        {
            _settingsWindow?.InitializeUIRuleFilter(false);
            _settingsButton.SetActive(true);
        }
    }

    #endregion
}
