/*
 * UI row for one voice channel participant, set up in one of three modes: a general row with local
 * and mute-for-all toggles, a group control row, or an add-to-group row. In group control mode, an
 * admin row waits for the participant's visitor before wiring the teleport button, and its mute
 * toggle sends group-wide mute messages. Other group rows hide the admin controls. Toggle states
 * are written back without notification, so syncing the view never re-triggers the handlers.
 */
using TMPro;
using UnityEngine;
using LanrolinSDK;
using VivoxUnity;
using UnityEngine.UI;
using System.Threading.Tasks;
using UnityEngine.Events;



public class PartisipantView : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _displayName;
    [SerializeField] private LanrolinToggle _isMuted;
    [SerializeField] private LanrolinToggle _isMutedForAll;

    [Header("Only for group window")]
    [SerializeField] private Image _profileImage;
    [SerializeField] private LanrolinToggle _addRemoveToggle;
    [SerializeField] private LanrolinButton _teleportToMeButton;

    [SerializeField] private GameObject _goToDirectChatWindow;

    private IParticipant _participant;


    private ICommunicationProvider _communicationProvider;

    private System.Action _showProfileCallback;

    /// <summary>
    /// Set only in admin group mode, once polling finds it. The teleport and group mute handlers
    /// need it.
    /// </summary>
    private Visitor _visitor;

    /// <summary>
    /// Guards OnLocalMuteChangeClick against overlapping runs while it waits for the mute to take
    /// effect.
    /// </summary>
    private bool _localMuteBlock;

    public IParticipant Participant
    {
        get
        {
            return _participant; 
        }
    }

    public bool IsAddToGroupToggleEnabled
    {
        get => _addRemoveToggle.isOn;
        set => _addRemoveToggle.isOn = value;
    }

    public void Initialize(IParticipant participant, ICommunicationProvider communicationProvider, System.Action showProfileCallback)
    {
        _participant = participant;
        _displayName.text = participant.Account.DisplayName;
        _communicationProvider = communicationProvider;

        _showProfileCallback = showProfileCallback;
        _isMuted.onValueChanged.AddListener(OnLocalMuteChangeClick);
        _isMutedForAll.onValueChanged.AddListener(OnMuteForAllChangeClick);

        UpdateTogglesView();       
    }

    /// <summary>
    /// Channels whose name ends in ".World" get no mute toggles. Otherwise the toggles mirror the
    /// participant's current mute states without firing their listeners.
    /// </summary>
    public void UpdateTogglesView()
    {
        if (_participant.ParentChannelSession.Channel.Name.EndsWith(".World"))
        {
            _isMuted.gameObject.SetActive(false);
            _isMutedForAll.gameObject.SetActive(false);
            return;
        }

        _isMuted.SetIsOnWithoutNotify(_participant.LocalMute);
        _isMutedForAll.SetIsOnWithoutNotify(_participant.IsMutedForAll);
    }

    public void SetToggleInteractable(bool isOn)
    {
        _addRemoveToggle.interactable = isOn;
    }

    public void SetMuteStatus(bool muted)
    {
        if (_isMuted.isOn != muted)
        {
            _isMuted.isOn = muted;
        }
    }

    /// <summary>
    /// Admin rows poll every 100 ms, with no time limit, for the visitor. Unity's overloaded null
    /// check on this ends the loop once the row is destroyed, for example by ClearWall. The
    /// add/remove listener is attached before the wait, and the add/remove toggle is set on without
    /// notification after it.
    /// </summary>
    public async void InitializeForGroupWindow(IParticipant participant, ICommunicationProvider communicationProvider, System.Action showProfileCallback, bool isSelf, UnityAction<bool> addRemoveCallback, bool forGroupAdmin)
    {
        _participant = participant;
        _displayName.text = participant.Account.DisplayName; 
        _communicationProvider = communicationProvider;

        _showProfileCallback = showProfileCallback;

        if (forGroupAdmin)
        {
            _addRemoveToggle.onValueChanged.AddListener(addRemoveCallback);
            _isMuted.onToggleValueChanged.RemoveAllListeners();
            _isMuted.onValueChanged.AddListener(OnMuteForAllInGroupChangeClick);


            while (this._visitor == null)
            {
                this._visitor = Singleton<ExhibitionBehaviour>
                        .Instance.GetVisitorByCommunicationId(_participant.Account.Name);
                await Task.Delay(100);
                if (this == null)
                    return;
            }

            _teleportToMeButton.onClick.AddListener(() =>
            {
                Singleton<ExhibitionBehaviour>.Instance.SendTeleportToAdmin(_visitor.Profile.RemoteId);
            });
            UpdateViewForGroup();
        }
        else
        {
            _addRemoveToggle.gameObject.SetActive(false);
            _isMuted.gameObject.SetActive(false);
            _teleportToMeButton.gameObject.SetActive(false);
            
                // The own row hides the direct chat button.
                _goToDirectChatWindow.SetActive(!isSelf);
            

        }
        
    }

    public void InitializeForAddToGroupWindow(IParticipant participant, ICommunicationProvider communicationProvider, System.Action showProfileCallback, System.Action<bool> onAddStatusChanged)
    {
        _participant = participant;
        _displayName.text = participant.Account.DisplayName;
        _communicationProvider = communicationProvider;

        _showProfileCallback = showProfileCallback;

        _addRemoveToggle.onValueChanged.AddListener((status) =>
        {
            onAddStatusChanged.Invoke(status);
        });
    }

    private void UpdateViewForGroup()
    {
        _addRemoveToggle.SetIsOnWithoutNotify(true);
    }

    public void OnDirrectChatClick()
    {
        _communicationProvider.ActivateDirrectChannel(_participant.Account);
    }

    public void OnShowProfileClick()
    {
        if (_showProfileCallback != null)
        {
            _showProfileCallback();
        }
    }

    /// <summary>
    /// Asks for the new local mute up to three times, 500 ms apart, stopping as soon as the
    /// participant reports it, so it can take about 1.5 s. The toggles are then resynced to the
    /// real state, which undoes the click if the change never took effect.
    /// </summary>
    private async void OnLocalMuteChangeClick(bool muted)
    {
        if(_localMuteBlock)
        {
            return;
        }

        _localMuteBlock = true;

        if (_participant.ParentChannelSession.Channel.Name.EndsWith(".World"))
        {
            _localMuteBlock = false;
            return;
        }

        int count = 0;
        while(_participant.LocalMute != muted && count < 3)
        {
            _participant.LocalMute = muted;
            await Task.Delay(500);
            count++;
        }

        UpdateTogglesView();
        _localMuteBlock = false;
    }

    /// <summary>
    /// The value is ignored; the toggle is simply reset to the participant's actual mute-for-all
    /// state.
    /// </summary>
    private void OnMuteForAllChangeClick(bool muted)
    {
        UpdateTogglesView();
    }

    /// <summary>
    /// Waits for the visitor while the row exists, then sends mute or unmute for all by the
    /// visitor's remote id and sets the add/remove toggle back on without notification.
    /// </summary>
    private async void OnMuteForAllInGroupChangeClick(bool muted)
    {
        while (_visitor == null && this != null)
            await Task.Delay(100);
        if (_visitor == null)
            return;

        if (muted)
        {
            Singleton<ExhibitionBehaviour>.Instance.SendMuteForAll(_visitor.Profile.RemoteId);
        }
        else
        {
            Singleton<ExhibitionBehaviour>.Instance.SendUnmuteForAll(_visitor.Profile.RemoteId);
        }
        UpdateViewForGroup();
    }
}
