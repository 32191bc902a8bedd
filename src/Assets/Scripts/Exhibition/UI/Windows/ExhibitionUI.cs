/*
 * Acts as the exhibition scene's UI hub: it holds windows that live in the scene and prefabs for
 * windows built on demand, and routes open/close requests, alerts and bag actions to them.
 * Initialize must run first, since it hands this object and the communication provider to most of
 * the scene windows. Each Set...Opened or SetActive... method changes a window only when its
 * IsOpened differs from the request. Most of them then raise their visibility event with the
 * requested value, even when nothing changed. Pointer enter/exit over this element is forwarded to
 * the hover handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ExhibitionUI : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// These prefabs are instantiated under this transform on each request, while the fields after
    /// the header are scene instances that are reused.
    /// </summary>
    [SerializeField] private VisitorProfileWindow _profileWindowPrefab;
    [SerializeField] private StandGalerySettingsWindow _galerySettingsWindowPrefab;
    [SerializeField] private PodiumSettingsWindow _podiumSettingsWindowPrefab;
    [SerializeField] private UploadFileWindow _uploadFileWindowPrefab;
    [SerializeField] private ArmamentPage _catalogArmamentPage;
    [Header("Always instanced Windows")]
    [SerializeField] private BagWindow _bagWindow;
    [SerializeField] private ChatWindow _chatWindow;
    [SerializeField] private VisitorsListWindow _visitorsListWindow;
    [SerializeField] private GeneralWindow _generalUiWindow;
    [SerializeField] private ExhibitionLoadingWindow _exhibitionLoadingWindow;
    [SerializeField] private SettingsWindow _settingsWindow;
    [SerializeField] private StandGaleryFullscreenWindow _standGaleryFullscreenWindow;
    [SerializeField] private MapWindow _mapWindow;
    [SerializeField] private ExitWindow _exitWindow;
    [SerializeField] private AllertWindow _allertWindow;
    [SerializeField] private ConferenceQuestionsWindow _conferenceQuestionsWindow;
    [SerializeField] private ConferensHallSpeakerWindow _conferenceHallSpeakerWindow;
    [SerializeField] private EventTeleportWindow _teleportEventWindow;
    [SerializeField] private GroupingWindow _groupingWindow;

    /// <summary>
    /// Both are null until Initialize runs.
    /// </summary>
    private ICommunicationProvider _communicationProvider;
    private IPointerHoverUiHandler _uiHoverHandler;

    public event Action<bool> ChatVisibleChanged; 
    public event Action<bool> BagVisibleChanged; 
    public event Action<bool> VisitorsListsVisibleChanged; 
    public event Action<bool> SettingsVisibleChanged; 
    public event Action<bool> MapVisibleChanged;
    public event Action<bool> ConferenceHallQuestionsChatVisibleChanged;
    public event Action<bool> ConferenceHallSpeakerWindowVisibleChanged;
    public event Action<bool> TeleportEventVisualChanged;
    public event Action<bool> GroupingVisualChanged;
    public IPointerHoverUiHandler UiHoverHandler => _uiHoverHandler;

    /// <summary>
    /// Holds the communication ids of profile windows now open; an id is added when a window is
    /// created and removed by that window's close callback.
    /// </summary>
    private List<string> _openedProfiles = new List<string>();
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Null-conditional because pointer events can arrive before Initialize has set the
        // handler.
        _uiHoverHandler?.SetPointerOnUIStatus(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _uiHoverHandler?.SetPointerOnUIStatus(false);
    }

    /// <summary>
    /// The map, loading, fullscreen gallery, exit and alert windows are not initialized here; the
    /// map gets its location later through InitializeLocationMap.
    /// </summary>
    public void Initialize(ICommunicationProvider communicationProvider, IPointerHoverUiHandler uiHoverHandler)
    {
        _communicationProvider = communicationProvider;
        _uiHoverHandler = uiHoverHandler;
        
        _generalUiWindow.Initialize(this, communicationProvider);
        _chatWindow.Initialize(this, communicationProvider);
        _visitorsListWindow.Initialize(this, communicationProvider);
        _settingsWindow.Initialize(this, communicationProvider);
        _conferenceQuestionsWindow.Initialize(this, communicationProvider);
        _conferenceHallSpeakerWindow.Initialize(this);
        _bagWindow.Initialize(this);
        _teleportEventWindow.Initialize(this);
        _groupingWindow.Initialize(this, communicationProvider);
    }

    public void OnUnreadedDirectMessageCountChanged(int count)
    {
        // Only shows or hides a sign: a count of 3 shows it, while 0 or a negative count hides it.
        _generalUiWindow.SetActiveUnreadDirectMessagesSign(count > 0);
    }

    public void SetActiveConferenceHallControlsGroup(bool value, bool asSpeaker)
    {
        _generalUiWindow.SetActiveConferenceHallControlsGroup(value, asSpeaker);
        _conferenceQuestionsWindow.SetActiveBehaviour(value);
        
        // Turning conference controls off also closes the speaker window through its close
        // handler; turning them on does not open it.
        if (!value)
        {
            _conferenceHallSpeakerWindow.OnCloseClick();
        }
    }
    
    public void SetChatWindowOpened(bool open)
    {
        // The check avoids opening an open window or closing a closed one, yet the event below
        // still fires so listeners always receive the requested state.
        if (_chatWindow.IsOpened != open)
        {
            if (open)
                _chatWindow.OpenWindow();
            else
                _chatWindow.CloseWindow();
        }
        
        ChatVisibleChanged?.Invoke(open);
    }

    public void SetBagWindowOpened(bool open)
    {
        if (_bagWindow.IsOpened != open)
        {
            if (open)
                _bagWindow.OpenWindow();
            else
                _bagWindow.CloseWindow();
        }
        
        BagVisibleChanged?.Invoke(open);
    }
    public void SetTeleportEventWindowOpened(bool open)
    {
        if (_teleportEventWindow.IsOpened != open)
        {
            if (open)
                _teleportEventWindow.OpenWindow();
            else
                _teleportEventWindow.CloseWindow();
        }
        
        TeleportEventVisualChanged?.Invoke(open);
    }

    public void SetConferenceHallQuestionsChatWindowOpened(bool open)
    {
        if (_conferenceQuestionsWindow.IsOpened != open)
        {
            if (open)
                _conferenceQuestionsWindow.OpenWindow();
            else
                _conferenceQuestionsWindow.CloseWindow();
        }

        ConferenceHallQuestionsChatVisibleChanged?.Invoke(open);
    }
    
    public void SetConferenceHallSpeakerWindowOpened(bool open)
    {
        if (_conferenceHallSpeakerWindow.IsOpened != open)
        {
            if (open)
                _conferenceHallSpeakerWindow.OpenWindow();
            else
                _conferenceHallSpeakerWindow.CloseWindow();
        }

        ConferenceHallSpeakerWindowVisibleChanged?.Invoke(open);
    }

    public void SetMapWindowOpened(bool open)
    {
        if (_mapWindow.IsOpened != open)
        {
            if (open)
                _mapWindow.OpenWindow();
            else
                _mapWindow.CloseWindow();
        }
        
        MapVisibleChanged?.Invoke(open);
    }

    public void SetVisitorsListsWindowOpened(bool open)
    {
        if (_visitorsListWindow.IsOpened != open)
        {
            if (open)
                _visitorsListWindow.OpenWindow();
            else
                _visitorsListWindow.CloseWindow();
        }
        
        VisitorsListsVisibleChanged?.Invoke(open);
    }

    /// <summary>
    /// Raises no event; instead returns the loading window so the caller can drive it directly.
    /// </summary>
    public ExhibitionLoadingWindow SetActiveExhibitionLoadingWindow(bool open)
    {
        if (_exhibitionLoadingWindow.IsOpened != open)
        {
            if (open)
                _exhibitionLoadingWindow.OpenWindow();
            else
                _exhibitionLoadingWindow.CloseWindow();
        }

        return _exhibitionLoadingWindow;
    }

    public void SetActiveSettingsWindow(bool open)
    {
        if (_settingsWindow.IsOpened != open)
        {
            if (open)
                _settingsWindow.OpenWindow();
            else
                _settingsWindow.CloseWindow();
        }

        SettingsVisibleChanged?.Invoke(open);
    }
    public void SetActiveGroupingWindow(bool open)
    {
        if (_groupingWindow.IsOpened != open)
        {
            if (open)
                _groupingWindow.OpenWindow();
            else
                _groupingWindow.CloseWindow();
        }

        GroupingVisualChanged?.Invoke(open);
    }

    public void ShowVisitorProfile(UserProfile profile)
    {
        // A second request for an id whose window is still open returns without creating another
        // window.
        if(_openedProfiles.Contains(profile.CommunicationId))
            return;

        // Parented to this transform, like every on-demand window.
        var visitorProfile = Instantiate(_profileWindowPrefab, transform);
        
        // The window invokes this callback to drop the id, which lets the same profile be opened
        // again.
        visitorProfile.Initialize(profile, () =>
        {
            _openedProfiles.Remove(profile.CommunicationId);
        });
        
        // Added only after Initialize has been called on the new window.
        _openedProfiles.Add(profile.CommunicationId);
    }

    /// <summary>
    /// Returns the shared scene instance rather than a new copy.
    /// </summary>
    public StandGaleryFullscreenWindow GetGaleryFullscreenWindow()
    {
        return _standGaleryFullscreenWindow;
    }

    /// <summary>
    /// Each call creates a new instance; the caller owns it and must close or destroy it.
    /// </summary>
    public StandGalerySettingsWindow GetGalerySettingsWindowInstance()
    {
        return Instantiate(_galerySettingsWindowPrefab, transform);
    }

    public UploadFileWindow GetUploadFileWindowInstance()
    {
        return Instantiate(_uploadFileWindowPrefab, transform);
    }

    public PodiumSettingsWindow GetPodiumSettingsWindowInstance()
    {
        return Instantiate(_podiumSettingsWindowPrefab, transform);
    }

    public ArmamentPage GetCatalogArmamentWindowInstance()
    {
        return Instantiate(_catalogArmamentPage, transform);
    }
    
    /// <summary>
    /// The map window is initialized here rather than in Initialize because it needs the current
    /// location.
    /// </summary>
    public void InitializeLocationMap(Location location)
    {
        _mapWindow.Initialize(this, location);
    }

    /// <summary>
    /// Opens without an IsOpened check and raises no visibility event.
    /// </summary>
    public void OpenExitWindow()
    {
        _exitWindow.OpenWindow();
    }

    /// <summary>
    /// The duration defaults to 3 and is passed unchanged to the alert window.
    /// </summary>
    public void ShowAllert(string info, float duration = 3f)
    {
        _allertWindow.ShowAllert(info, duration);
    }

    /// <summary>
    /// The yes and no callbacks go to the alert window unchanged, and it decides when to invoke
    /// them.
    /// </summary>
    public void ShowQuestion(string info, Action yesAnswer, Action noAnswer)
    {
        _allertWindow.ShowQuestion(info, yesAnswer, noAnswer);
    }

    /// <summary>
    /// Bag actions are delegated to the bag window, which holds the picked-up object.
    /// </summary>
    public void PickUpBunny(GameObject bunny)
    {
        _bagWindow.PickUpBunny(bunny);
    }

    public void SetBunnyOwn()
    {
        _bagWindow.SetBunnyOwn();
    }
}
