/*
 * Shows a visitors list for one of three tabs: the world voice channel, the current zone channel,
 * or people with direct-message history. It fills a container with PartisipantView rows.
 * Initialize subscribes to the communication provider, which later hands over channel sessions.
 * The window then listens to each session's participant dictionary and adds or removes rows as
 * people come and go, and toggles speaking markers. Every print path checks IsOpened and
 * _currentActiveTab, so nothing is drawn while closed; the wall is cleared on close and rebuilt on
 * open. Initialize must run before the window is used.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using VivoxUnity;

public class VisitorsListWindow : UICanvasResizableWindow
{
    /// <summary>
    /// Parent of the rows; RemoveParticipant reads a PartisipantView from every child, so nothing
    /// else should be placed here.
    /// </summary>
    [SerializeField]
    private RectTransform _partisipantContainer;
    [SerializeField]
    private PartisipantView _partisipantViewPrefab;

    [SerializeField]
    private LanrolinToggle _globalChannelToggle;
    [SerializeField]
    private LanrolinToggle _concreteZoneChannelToggle;
    [SerializeField]
    private LanrolinToggle _dirrectChannelToggle;

    private ICommunicationProvider _communicationProvider;
    /// <summary>
    /// Tab whose content is on the wall; null until the first tab click. It is kept across close
    /// and open, so reopening restores the same tab.
    /// </summary>
    private LanrolinToggle _currentActiveTab;
    private ExhibitionUI _parentUI;

    /// <summary>
    /// Sessions handed over by the provider's connect events; the zone session is null whenever no
    /// zone is joined.
    /// </summary>
    private IChannelSession _worldChannel;
    private IChannelSession _concreteZoneChannel;

    public void Initialize(ExhibitionUI parent, ICommunicationProvider communicationProvider)
    {
        _parentUI = parent;
        _communicationProvider = communicationProvider;
        _communicationProvider.ConnectedToWorldEvent += OnConnectedToWorld;
        _communicationProvider.ConnectedToConcreteZoneEvent += OnConnectedToConcreteZone;
        _communicationProvider.LeaveConcreteZoneEvent += OnLeaveConcreteZone;

        // Both channel tabs stay hidden until their channel connects, while the direct tab is
        // never hidden here.
        _globalChannelToggle.gameObject.SetActive(false);
        _concreteZoneChannelToggle.gameObject.SetActive(false);

        _globalChannelToggle.onToggleValueChanged.AddListener(OnGlobalChannelTabClick);
        _concreteZoneChannelToggle.onToggleValueChanged.AddListener(OnConcreteZoneChannelTabClick);
        _dirrectChannelToggle.onToggleValueChanged.AddListener(OnDirrectHistoryTabClick);

        AfterOpen += VisitorsListWindow_AfterOpen;
        AfterClose += VisitorsListWindow_AfterClose;
    }

    /// <summary>
    /// Undoes the provider subscriptions and any session bindings made by the connect handlers, so
    /// sessions that outlive the window stop calling into it.
    /// </summary>
    protected override void OnDestroy()
    {
        _communicationProvider.ConnectedToWorldEvent -= OnConnectedToWorld;
        _communicationProvider.ConnectedToConcreteZoneEvent -= OnConnectedToConcreteZone;
        _communicationProvider.LeaveConcreteZoneEvent -= OnLeaveConcreteZone;
        if (_worldChannel != null)
            BindChannelSessionHandlers(false, _worldChannel);
        if (_concreteZoneChannel != null)
            BindChannelSessionHandlers(false, _concreteZoneChannel);

        AfterOpen -= VisitorsListWindow_AfterOpen;
        AfterClose -= VisitorsListWindow_AfterClose;
    }

    private void VisitorsListWindow_AfterClose()
    {
        // Rows are dropped on close because AfterOpen reprints the whole list for the restored
        // tab.
        ClearWall();
    }

    private void VisitorsListWindow_AfterOpen()
    {
        //Если это первоначальное открытие и нет сохраненного состояния, то открываем глобальный чат
        if (_currentActiveTab == null)
        {
            _globalChannelToggle.isOn = true;
        }
        //Если окно открывается и в текущая выбранная вкладка глобально - редравим
        else if (_currentActiveTab == _globalChannelToggle)
        {
            //Обновляем окно
            PrintAllChannelParticipants(_worldChannel);
        }
        else if (_currentActiveTab == _concreteZoneChannelToggle)
        {
            if (_concreteZoneChannel != null)
            {
                PrintAllChannelParticipants(_concreteZoneChannel);
            }
            else
            {
                // The zone tab can still be current with no zone session, so the window falls back
                // to the world tab.
                _globalChannelToggle.isOn = true;
            }
        }
        else if (_currentActiveTab == _dirrectChannelToggle)
        {
            PrintDirectChatHistory();
        }
        else
        {
            Debug.LogError("VisitorsListWindow_BeforeOpening Error");
        }

    }

    /// <summary>
    /// Repeat clicks on the active tab are ignored. Otherwise the tab is recorded before printing,
    /// because PrintParticipant filters rows by _currentActiveTab.
    /// </summary>
    public void OnGlobalChannelTabClick(LanrolinToggle toggle)
    {
        if (_currentActiveTab == toggle)
        {
            return;
        }
        _currentActiveTab = toggle;

        ClearWall();
        PrintAllChannelParticipants(_worldChannel);
    }

    public void OnConcreteZoneChannelTabClick(LanrolinToggle toggle)
    {
        if (_currentActiveTab == toggle)
        {
            return;
        }
        _currentActiveTab = toggle;

        ClearWall();
        PrintAllChannelParticipants(_concreteZoneChannel);
    }

    public void OnDirrectHistoryTabClick(LanrolinToggle toggle)
    {
        if (_currentActiveTab == toggle)
        {
            return;
        }
        _currentActiveTab = toggle;

        ClearWall();
        PrintDirectChatHistory();
    }

    private void OnLeaveConcreteZone(IChannelSession channel)
    {
        // The session being left is the one passed in, so unbinding uses the argument rather than
        // the field just cleared.
        _concreteZoneChannel = null;
        BindChannelSessionHandlers(false, channel);
        _concreteZoneChannelToggle.gameObject.SetActive(false);
        // A zone tab left open would show a stale list, so the world tab is selected instead.
        if(_currentActiveTab == _concreteZoneChannelToggle)
        {
            _globalChannelToggle.isOn = true;
        }
    }


    private void OnConnectedToConcreteZone(IChannelSession channel)
    {
        _concreteZoneChannel = channel;
        BindChannelSessionHandlers(true, channel);
        _concreteZoneChannelToggle.gameObject.SetActive(true);
    }

    private void OnConnectedToWorld(IChannelSession channel)
    {
        _worldChannel = channel;

        BindChannelSessionHandlers(true, channel);
        _globalChannelToggle.gameObject.SetActive(true);
        _globalChannelToggle.isOn = true;
        // If setting isOn already ran this handler through the toggle listener, this call returns
        // at its equality guard; otherwise it prints the world list itself.
        OnGlobalChannelTabClick(_globalChannelToggle);
    }


    /// <summary>
    /// Adds or removes the same three handlers, so a session bound with true must later get false
    /// on the same instance to stop its callbacks.
    /// </summary>
    private void BindChannelSessionHandlers(bool doBind, IChannelSession channelSession)
    {
        if (doBind)
        {
            channelSession.Participants.AfterKeyAdded += OnParticipantAdded;
            channelSession.Participants.BeforeKeyRemoved += OnParticipantRemoved;
            channelSession.Participants.AfterValueUpdated += OnParticipantValueUpdated;
        }
        else
        {
            channelSession.Participants.AfterKeyAdded -= OnParticipantAdded;
            channelSession.Participants.BeforeKeyRemoved -= OnParticipantRemoved;
            channelSession.Participants.AfterValueUpdated -= OnParticipantValueUpdated;
        }
    }

    private void OnParticipantAdded(object sender, KeyEventArg<string> keyEventArg)
    {
        ValidateArgs(new object[] { sender, keyEventArg });
        // Dictionary events pass the participants dictionary as sender, so the participant is
        // looked up in it by the event key.
        var participant = ((VivoxUnity.IReadOnlyDictionary<string, IParticipant>)sender)[keyEventArg.Key];
        PrintParticipant(participant);
    }

    private void OnParticipantRemoved(object sender, KeyEventArg<string> keyEventArg)
    {
        // BeforeKeyRemoved fires while the entry is still present, which is what lets this lookup
        // by key succeed.
        ValidateArgs(new object[] { sender, keyEventArg });
        var participant = ((VivoxUnity.IReadOnlyDictionary<string, IParticipant>)sender)[keyEventArg.Key];
        RemoveParticipant(participant);
    }

    private void OnParticipantValueUpdated(object sender, ValueEventArg<string, IParticipant> valueEventArg)
    {
        ValidateArgs(new object[] { sender, valueEventArg });
        var participant = ((VivoxUnity.IReadOnlyDictionary<string, IParticipant>)sender)[valueEventArg.Key];
        string name = valueEventArg.Value.Account.Name;

        string propertyName = valueEventArg.PropertyName;
        switch (propertyName)
        {
            case "LocalMute":
                if (name != _communicationProvider.LocalId.Name)
                {
                }
                break;
            // The speaking marker follows participant.SpeechDetected; if no Visitor has this
            // communication id yet, the change is dropped.
            case "SpeechDetected":
                Visitor visitor = ExhibitionBehaviour.Instance.GetVisitorByCommunicationId(name);
                if (visitor != null)
                {
                    if (participant.SpeechDetected)
                    {
                        visitor.SetActiveSpeakSign(true);
                    }
                    else
                    {
                        visitor.SetActiveSpeakSign(false);
                    }

                }
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Throws ArgumentNullException naming objs when any element is null; an empty array passes.
    /// </summary>
    private static void ValidateArgs(object[] objs)
    {
        foreach (var obj in objs)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(objs), "Specify a non-null/non-empty argument.");
        }
    }

    /// <summary>
    /// The local user is never listed. A participant flagged as direct is drawn only on the direct
    /// tab. Otherwise, one whose channel name contains the world channel's name is drawn only on
    /// the global tab, and any other channel goes to the zone tab.
    /// </summary>
    private void PrintParticipant(IParticipant participant, bool dirrectParticipant = false)
    {
        if (!IsOpened)
        {
            return;
        }

        if (_communicationProvider.LocalId.Name == participant.Account.Name)
        {
            return;
        }
        if (dirrectParticipant && _currentActiveTab == _dirrectChannelToggle)
        {
            PrintParticipantInternal(participant);
        }
        else if (participant.ParentChannelSession.Channel.Name.Contains(_worldChannel.Channel.Name))
        {
            if (_currentActiveTab == _globalChannelToggle)
            {
                PrintParticipantInternal(participant);
            }
        }
        else
        {
            if (_currentActiveTab == _concreteZoneChannelToggle)
            {
                PrintParticipantInternal(participant);
            }
        }
    }

    /// <summary>
    /// The Visitor may not exist yet when the participant appears, so the lookup is retried every
    /// 100 ms. After each wait the loop ends without a row if the window was destroyed, closed,
    /// switched away from the tab captured at the start, or the participant left its channel.
    /// </summary>
    private async void PrintParticipantInternal(IParticipant participant)
    {
        var tab = _currentActiveTab;
        Visitor participantVisitorView = null;
        while (participantVisitorView == null)
        {
            participantVisitorView = ExhibitionBehaviour.Instance.GetVisitorByCommunicationId(participant.Account.Name);
            await Task.Delay(100);
            if (this == null || !IsOpened || _currentActiveTab != tab || !participant.ParentChannelSession.Participants.ContainsKey(participant.Key))
                return;
        }

        PartisipantView partisipantView = Instantiate(_partisipantViewPrefab, _partisipantContainer);
        var visitorProfile = participantVisitorView.Profile;
        partisipantView.Initialize(participant, _communicationProvider, () => _parentUI.ShowVisitorProfile(visitorProfile));
    }

    private void RemoveParticipant(IParticipant participant)
    {
        if (!IsOpened)
        {
            return;
        }

        // Direct-tab rows are never removed by channel events.
        if (_currentActiveTab == _dirrectChannelToggle)
        {
            return;
        }
        else if (participant.ParentChannelSession.Channel.Name.Contains(_worldChannel.Channel.Name))
        {
            if (_currentActiveTab != _globalChannelToggle)
            {
                return;
            }
        }
        else
        {
            if (_currentActiveTab != _concreteZoneChannelToggle)
            {
                return;
            }
        }

        // Destroy takes effect at the end of the frame, so childCount and indices stay stable
        // during this loop; every row with a matching account name goes.
        for (int i = 0; i < _partisipantContainer.childCount; i++)
        {
            var child = _partisipantContainer.GetChild(i).GetComponent<PartisipantView>();
            if (participant.Account.Name == child.Participant.Account.Name)
            {
                Destroy(child.gameObject);
            }
        }
    }

    private void PrintAllChannelParticipants(IChannelSession channel)
    {
        if (!IsOpened)
        {
            return;
        }
        foreach (IParticipant participant in channel.Participants)
        {
            PrintParticipant(participant);
        }
    }

    private void PrintDirectChatHistory()
    {
        if (!IsOpened)
        {
            return;
        }
        // Only direct-message partners who are also in the world channel are listed. AccountId's
        // string form is used as their participant key there.
        foreach (KeyValuePair<AccountId, DirrectMessageChannel> directMessageChannel in _communicationProvider.DirrectChanels)
        {
            string sip = directMessageChannel.Key.ToString();

            if (_worldChannel.Participants.ContainsKey(sip))
            {
                PrintParticipant(_worldChannel.Participants[sip], true);
            }
        }
    }

    private void ClearWall()
    {
        for (int i = 0; i < _partisipantContainer.childCount; i++)
        {
            Destroy(_partisipantContainer.GetChild(i).gameObject);
        }

        // Destroyed children linger until the end of the frame, so detaching empties the container
        // at once. Rows printed in the same frame are then not counted alongside the dying ones.
        _partisipantContainer.DetachChildren();
    }

    public void OnCloseCLick()
    {
        // Closing goes through the parent UI, which owns the open state.
        _parentUI.SetVisitorsListsWindowOpened(false);
    }
}
