/*
 * Drives the main toolbar. Each toggle opens or closes a window through ExhibitionUI, or mutes
 * audio through ICommunicationProvider, and each matching event from those sources sets the toggle
 * back, so the buttons reflect state changed elsewhere. Initialize must be called before use,
 * because it stores both sources that OnDestroy later unsubscribes from. The microphone and voices
 * toggles are inverted: on means unmuted. The conference-hall buttons sit in a CanvasGroup that is
 * shown or hidden with the extension methods at the end, and the active zone's name and
 * description are written to two labels.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GeneralWindow : UICanvasWindow
{
    [Header("LeftColumn")]
    [SerializeField] private LanrolinToggle _micVisual;
    [SerializeField] private LanrolinToggle _voicesVisual;
    [SerializeField] private LanrolinToggle _chatVisual;
    [SerializeField] private LanrolinToggle _visitorsListsVisual;
    [SerializeField] private LanrolinToggle _settingsVisual;
    [SerializeField] private LanrolinToggle _mapVisual;
    [SerializeField] private LanrolinToggle _helpVisual;
    [SerializeField] private LanrolinToggle _bagVisual;
    [SerializeField] private LanrolinToggle _teleportVisual;
    [SerializeField] private LanrolinToggle _groupingVisual;
    [SerializeField] private Image _hasUnreadMessagesSign;
    
    [Header("ConferenceHall")]
    [SerializeField] private CanvasGroup _conferenceHallControlsGroup;
    [SerializeField] private LanrolinToggle _handUpVisual;
    [SerializeField] private LanrolinToggle _questionsChatVisual;
    [SerializeField] private LanrolinToggle _speakerMenuVisual;
    
    [Header("Other")]
    [SerializeField] private TMP_Text _currentChannelLabel;
    [SerializeField] private TMP_Text _currentChannelDescription;
    
    private ExhibitionUI _parentUI;
    private ICommunicationProvider _communicationProvider;
    
    /// <summary>
    /// Wires events in both directions: parent and provider events update the toggles, and toggle
    /// changes call back into the parent and provider. The conference-hall group starts hidden
    /// until SetActiveConferenceHallControlsGroup(true, …) is called.
    /// </summary>
    public void Initialize(ExhibitionUI parent, ICommunicationProvider communicationProvider)
    {
        _parentUI = parent;
        _communicationProvider = communicationProvider;

        communicationProvider.LocalMicrophoneMuteStatusChanged += OnLocalUserMuteStatusChanged;
        communicationProvider.LocalMicrophoneMuteChangesBlocked += OnLocalUserMuteChangeBlocked;
        communicationProvider.OtherSpeakerMuteStatusChanged += OnOtherUserMuteStatusChanged;
        
        parent.ChatVisibleChanged += OnChatWindowOpenedChanged;
        parent.VisitorsListsVisibleChanged += OnVisitorsListsWindowOpenedChanged;
        parent.SettingsVisibleChanged += OnSettingsWindowOpenedChanged;
        parent.MapVisibleChanged += OnMapWindowOpenedChanged;
        parent.BagVisibleChanged += OnBagWindowOpenedChanged;
        parent.TeleportEventVisualChanged += OnTeleportEventWindowOpenedChanged;
        parent.GroupingVisualChanged += OnGroupingWindowOpenedChanged;
        
        _micVisual.onValueChanged.AddListener(OnLocalMicrophoneClick);
        _chatVisual.onValueChanged.AddListener(OnChatClick);
        _visitorsListsVisual.onValueChanged.AddListener(OnPeoplesClick);
        _settingsVisual.onValueChanged.AddListener(OnSettingsClick);
        _mapVisual.onValueChanged.AddListener(OnMapClick);
        _voicesVisual.onValueChanged.AddListener(OnOtherSpeakerClick);
        _bagVisual.onValueChanged.AddListener(OnBagClick);
        _teleportVisual.onValueChanged.AddListener(OnTeleportEventClick);
        _groupingVisual.onValueChanged.AddListener(OnGroupingClick);
        
        parent.ConferenceHallQuestionsChatVisibleChanged += OnConferenceHallQuestionsChatWindowOpenedChanged;
        parent.ConferenceHallSpeakerWindowVisibleChanged += OnConferenceHallSpeakerWindowOpenedChanged;
        _questionsChatVisual.onValueChanged.AddListener(OnConferenceHallQuestionsChatClick);
        _speakerMenuVisual.onValueChanged.AddListener(OnConferenceHallSpeakerWindowClick);
        SetActiveConferenceHallControlsGroup(false, false);
        
        Singleton<ExhibitionBehaviour>.Instance.ActiveZoneChangedEvent += OnActiveChatChanged;

        // Runs once per device. When no key is stored, the help toggle is switched off, then the
        // key is written and saved so that later launches skip this block.
        if (!PlayerPrefs.HasKey("show_help_on_first_enter"))
        {
            _helpVisual.isOn = false;
			
            PlayerPrefs.SetInt("show_help_on_first_enter", 1);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Only the Image component is enabled or disabled; its GameObject stays active.
    /// </summary>
    public void SetActiveUnreadDirectMessagesSign(bool value)
    {
        _hasUnreadMessagesSign.enabled = value;
    }

    /// <summary>
    /// Assumes Initialize has run, since _communicationProvider and _parentUI are not null-checked.
    /// The singleton is checked because it may already be gone when the scene is torn down.
    /// </summary>
    protected override void OnDestroy()
    {
        _communicationProvider.LocalMicrophoneMuteStatusChanged -= OnLocalUserMuteStatusChanged;
        _communicationProvider.LocalMicrophoneMuteChangesBlocked -= OnLocalUserMuteChangeBlocked;
        _communicationProvider.OtherSpeakerMuteStatusChanged -= OnOtherUserMuteStatusChanged;
        
        _parentUI.ChatVisibleChanged -= OnChatWindowOpenedChanged;
        _parentUI.VisitorsListsVisibleChanged -= OnVisitorsListsWindowOpenedChanged;
        _parentUI.SettingsVisibleChanged -= OnSettingsWindowOpenedChanged;
        _parentUI.MapVisibleChanged -= OnMapWindowOpenedChanged;
        _parentUI.BagVisibleChanged -= OnBagWindowOpenedChanged;
        _parentUI.ConferenceHallQuestionsChatVisibleChanged -= OnConferenceHallQuestionsChatWindowOpenedChanged;
        _parentUI.ConferenceHallSpeakerWindowVisibleChanged -= OnConferenceHallSpeakerWindowOpenedChanged;
        _parentUI.TeleportEventVisualChanged -= OnTeleportEventWindowOpenedChanged;
        _parentUI.GroupingVisualChanged -= OnGroupingWindowOpenedChanged;

        if (Singleton<ExhibitionBehaviour>.Instance != null)
            Singleton<ExhibitionBehaviour>.Instance.ActiveZoneChangedEvent -= OnActiveChatChanged;
    }

    /// <summary>
    /// asSpeaker decides which of the two buttons shows: the speaker menu for a speaker, and
    /// hand-up for everyone else. Hiding only hides the group and leaves those children as they
    /// were.
    /// </summary>
    public void SetActiveConferenceHallControlsGroup(bool value, bool asSpeaker)
    {
        if (value)
        {
            _speakerMenuVisual.gameObject.SetActive(asSpeaker);
            _handUpVisual.gameObject.SetActive(!asSpeaker);
            _conferenceHallControlsGroup.Show();
        }
        else
        {
            _conferenceHallControlsGroup.Hide();
        }
    }

    public void OnExitClick()
    {
        _parentUI.OpenExitWindow();
    }

    public void OnShowLocalProfileClick()
    {
        _parentUI.ShowVisitorProfile(Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.Profile);
    }

    private void OnConferenceHallQuestionsChatClick(bool value)
    {
        _parentUI.SetConferenceHallQuestionsChatWindowOpened(value);
    }
    
    private void OnConferenceHallSpeakerWindowClick(bool value)
    {
        _parentUI.SetConferenceHallSpeakerWindowOpened(value);
    }

    private void OnChatClick(bool value)
    {
        _parentUI.SetChatWindowOpened(value);
    }
    
    private void OnBagClick(bool value)
    {
        _parentUI.SetBagWindowOpened(value);
    }

    private void OnTeleportEventClick(bool value)
    {
        _parentUI.SetTeleportEventWindowOpened(value);
    }

    private void OnMapClick(bool value)
    {
        _parentUI.SetMapWindowOpened(value);
    }

    private void OnPeoplesClick(bool value)
    {
        _parentUI.SetVisitorsListsWindowOpened(value);
    }

    private void OnSettingsClick(bool value)
    {
        _parentUI.SetActiveSettingsWindow(value);
    }

    /// <summary>
    /// The toggle shows "microphone on", so its value is inverted into a mute flag: turning the
    /// toggle off calls SetLocalMute(true, …).
    /// </summary>
    private void OnLocalMicrophoneClick(bool value)
    {
        _communicationProvider.SetLocalMute(!value, false);
    }

    /// <summary>
    /// Uses the same inversion for other speakers: the voices toggle being on means they are not
    /// muted.
    /// </summary>
    private void OnOtherSpeakerClick(bool value)
    {
        _communicationProvider.SetOtherMute(!value);
    }

    private void OnGroupingClick(bool value)
    {
        _parentUI.SetActiveGroupingWindow(value);
    }

    /// <summary>
    /// value is true when muted. The alert is shown on every event, but the toggle is written only
    /// when it differs. For example, mute true with the toggle on sets the toggle off. Assigning
    /// isOn may raise onValueChanged and reach OnLocalMicrophoneClick, and the guard keeps a toggle
    /// that already matches from being touched.
    /// </summary>
    private void OnLocalUserMuteStatusChanged(bool value)
    {
        if (value)
        {
            _parentUI.ShowAllert("Microphone deactivated");
        }
        else
        {
            _parentUI.ShowAllert("Microphone activated");
        }

        if (_micVisual.isOn != !value)
            _micVisual.isOn = !value;
    }

    private void OnOtherUserMuteStatusChanged(bool value)
    {
        if (_voicesVisual.isOn != !value)
            _voicesVisual.isOn = !value;
    }

    /// <summary>
    /// While mute changes are blocked (true), the microphone toggle cannot be clicked; false makes
    /// it clickable again.
    /// </summary>
    private void OnLocalUserMuteChangeBlocked(bool value)
    {
        _micVisual.interactable = !value;
    }

    /// <summary>
    /// All the window-state handlers below use the same guard. isOn is written only when it differs
    /// from the reported state, because assigning it can raise onValueChanged and send the value
    /// back to the parent.
    /// </summary>
    private void OnChatWindowOpenedChanged(bool value)
    {
        if(_chatVisual.isOn == value)
            return;

        _chatVisual.isOn = value;
    }
    
    private void OnBagWindowOpenedChanged(bool value)
    {
        if(_bagVisual.isOn == value)
            return;

        _bagVisual.isOn = value;
    }

    private void OnTeleportEventWindowOpenedChanged(bool value)
    {
        if(_teleportVisual.isOn == value)
            return;

        _teleportVisual.isOn = value;
    }
    
    private void OnConferenceHallQuestionsChatWindowOpenedChanged(bool value)
    {
        if(_questionsChatVisual.isOn == value)
            return;

        _questionsChatVisual.isOn = value;
    }
    private void OnConferenceHallSpeakerWindowOpenedChanged(bool value)
    {
        if(_speakerMenuVisual.isOn == value)
            return;

        _speakerMenuVisual.isOn = value;
    }

    private void OnVisitorsListsWindowOpenedChanged(bool value)
    {
        if(_visitorsListsVisual.isOn == value)
            return;

        _visitorsListsVisual.isOn = value;
    }

    private void OnSettingsWindowOpenedChanged(bool value)
    {
        if(_settingsVisual.isOn == value)
            return;

        _settingsVisual.isOn = value;
    }

    private void OnMapWindowOpenedChanged(bool value)
    {
        if(_mapVisual.isOn == value)
            return;

        _mapVisual.isOn = value;
    }

    /// <summary>
    /// Both labels are overwritten on every zone change. description defaults to empty, which
    /// clears the previous text when it is omitted.
    /// </summary>
    private void OnActiveChatChanged(string chatName, string description = "")
    {
        _currentChannelLabel.text = chatName;
        _currentChannelDescription.text = description;
    }
    
    private void OnGroupingWindowOpenedChanged(bool value)
    {
        if(_groupingVisual.isOn == value)
            return;

        _groupingVisual.isOn = value;
    }

    /// <summary>
    /// Opens a fixed page through Application.OpenURL.
    /// </summary>
    public void OnFaqClick()
    {
        Application.OpenURL("https://community.example/faq");
    }

    public void OnSupportClick()
    {
        Application.OpenURL("https://community.example/support");
    }
}

/// <summary>
/// Show and Hide switch a CanvasGroup between fully visible and clickable, and invisible with input
/// passing through, without deactivating its GameObject.
/// </summary>
public static class CanvasGroupExtensions
{
    public static void Show(this CanvasGroup group)
    {
        group.alpha = 1f;
        group.blocksRaycasts = true;
        group.interactable = true;
    }

    public static void Hide(this CanvasGroup group)
    {
        // Turning off blocksRaycasts as well as alpha keeps an invisible group from catching
        // clicks meant for elements behind it.
        group.alpha = 0f;
        group.blocksRaycasts = false;
        group.interactable = false;
    }
}
