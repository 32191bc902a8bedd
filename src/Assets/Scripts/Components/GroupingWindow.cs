/*
 * Runs the group management window. Depending on whether a group exists and whether the local
 * visitor created it, the window shows a create page, a not-in-group page, an add-users page or a
 * control page. Once the group's concrete zone voice channel is stored, the window listens to that
 * channel's participant add and remove events and, in the creator's window, mirrors them into the
 * group. Participant rows are built asynchronously from the world exhibition channel, and each row
 * waits for a matching visitor. A clear counter lets builds still in progress drop out after the
 * list is redrawn.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using LanrolinSDK;
using VivoxUnity;

public class GroupingWindow : UICanvasResizableWindow
{
    [SerializeField] private TMP_InputField _groupNameInput;
    [SerializeField] private TMP_Text _groupNameText;

    [SerializeField] private GameObject _createGroupPage;

    [SerializeField] private GameObject _controlGroupPage;

    [SerializeField] private GameObject _loadingPage;

    [SerializeField] private GameObject _addUsersPage;

    [SerializeField] private GameObject _selectPointPanel;

    [SerializeField] private GameObject _selectLocationPanel;

    [SerializeField] private GameObject _noInGroupPage;

    /// <summary>
    /// Opened by OnChangeLocationClick with a callback that routes the chosen event into
    /// OnTryEventChange.
    /// </summary>
    [SerializeField] private EventTeleportWindow _eventPage;

    /// <summary>
    /// Holds the control page rows; _partisipantAddContainer holds the add page rows. ClearWall
    /// empties both.
    /// </summary>
    [SerializeField] private RectTransform _partisipantContainer;
    [SerializeField] private PartisipantView _partisipantViewPrefab;

    [SerializeField] private RectTransform _partisipantAddContainer;
    [SerializeField] private PartisipantView _partisipantAddPrefab;

    [SerializeField] private RectTransform _interestPointsContainer;
    [SerializeField] InterestPointRow _interestPointPrefab;

    [SerializeField] TMP_Text _groupSizeText;

    /// <summary>
    /// OpenControlPage shows exactly one of these two, chosen by whether the local visitor created
    /// the group.
    /// </summary>
    [SerializeField] private GameObject _adminControls;
    [SerializeField] private GameObject _userControls;


    private ExhibitionUI _parentUI;
    private ICommunicationProvider _communicationProvider;

    /// <summary>
    /// Voice channel of the group's concrete zone, null until OnConnectedToConcreteZone runs.
    /// OnCreateGroupClick waits for it to become non-null, and PrintVisitors draws nothing while it
    /// is null.
    /// </summary>
    private IChannelSession _concreteZoneChannel;
    /// <summary>
    /// Generation counter that every ClearWall increments. Async row builders capture it at start
    /// and give up if it changed while they waited, so rows from an older redraw never land in a
    /// freshly cleared list.
    /// </summary>
    private int _printsCleared;

    /// <summary>
    /// Interest points of the current location, loaded on the first open. While this is null, the
    /// interest point panel has not been built yet.
    /// </summary>
    private List<VSDK_InterestPoint> _interstPoints;
    /// <summary>
    /// Must run before the window is used, because OnCreateGroupClick subscribes to the provider
    /// and the close and profile actions call into the parent UI.
    /// </summary>
    public void Initialize(ExhibitionUI parent, ICommunicationProvider communicationProvider)
    {
        _parentUI = parent;
        _communicationProvider = communicationProvider;
    }
    public void OnCloseCLick()
    {
        _parentUI.SetActiveGroupingWindow(false);
    }
    /// <summary>
    /// Resets every page and row before the base open, then picks one page. Without a group,
    /// exhibition admins get the create page and others get the not-in-group page. With a group but
    /// no stored channel, the window adopts the current concrete zone channel and adds that
    /// channel's existing participants to the group before the control page is shown.
    /// </summary>
    public override async Task OpenWindow(float duration = 0)
    {
        CloseAllPages();
        ClearWall();
        await base.OpenWindow(duration);

        if (Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group == null)
        {
            if (Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.Profile.IsExhibitionAdmin)
            {
                _createGroupPage.SetActive(true);
            }

            else
            {
                _noInGroupPage.SetActive(true);
            }
        }
        else
        {
            // Adopting the channel also binds its participant events. The loop then adds the
            // participants who are already present, because those events only report later
            // changes.
            if (_concreteZoneChannel == null)
            {
                OnConnectedToConcreteZone(Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.CurrentConcreteZoneChannel);
                foreach (var participant in Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.CurrentConcreteZoneChannel.Participants)
                {
                    ChangeGroupVisitorsList(participant, true);
                }
            }
            OpenControlPage(Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group.IsLocalVisitorCreator);
        }
        UpdateGroupNameVisual();
        // The interest point rows are built only on the first open; later opens reuse them.
        if (_interstPoints == null)
        {
            _interstPoints = Singleton<ExhibitionBehaviour>.Instance.CurrentLocation.InterstPoints;
            InitializeInterestPointsPanel();
           
        }
    }

    private void UpdateGroupNameVisual()
    {
        if (Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group == null)
        {
            _groupNameText.text = "";
        }
        else
        {
            _groupNameText.text = Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group.Name;
        }        
    }
    
   


    /// <summary>
    /// Ignores an empty name. The handler is subscribed before CreateGroup so the window is already
    /// listening if the connection event fires during the call. The loading page then polls every
    /// 100 ms, for at most 10000 ms (100 checks), until the channel is stored. On timeout it still
    /// moves on to the add-users page, where PrintVisitors draws nothing without a channel.
    /// </summary>
    public async void OnCreateGroupClick()
    {
        if (String.IsNullOrEmpty(_groupNameInput.text))
        {
            return;
        }
        _communicationProvider.ConnectedToConcreteZoneEvent += OnConnectedToConcreteZone;

        Singleton<ExhibitionBehaviour>.Instance.GroupManager.CreateGroup(_groupNameInput.text);

        _groupNameInput.text = string.Empty;

        CloseAllPages();
        _loadingPage.SetActive(true);

        int timer = 0;

        while (_concreteZoneChannel == null && timer < 10000)
        {
            await Task.Delay(100);
            timer += 100;
        }
        CloseAllPages();
        OpenAddUsersPage();

        UpdateGroupNameVisual();
    }

    public void OnDeleteGroupClick()
    {


        // After confirmation, the window is closed and reopened so that OpenWindow rebuilds it for
        // the group-less state. OpenWindow is not awaited here.
        Singleton<ExhibitionBehaviour>.Instance.UI.ShowQuestion(
            "Хотите удалить группу?",
            () => { 

                // Unbind to avoid infinity loop
                if (_concreteZoneChannel != null)
                {
                    _concreteZoneChannel.Participants.AfterKeyAdded -= GroupChannelParticipants_AfterKeyAdded;
                    _concreteZoneChannel.Participants.BeforeKeyRemoved -= GroupChannelParticipants_BeforeKeyRemoved;
                }

                Singleton<ExhibitionBehaviour>.Instance.GroupManager.CloseGroup();

                CloseWindow();
                OpenWindow();
            },
            () => { return; });
    }

    public void OnTeleportAllToMeClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.GroupManager.TeleportAllToMe();
    }

    public void OnAddMoreUsersClick()
    {
        OpenAddUsersPage();
    }

    /// <summary>
    /// Sets the local mute toggle on every row in the control list. SetMuteStatus skips rows that
    /// are already in the requested state.
    /// </summary>
    public void OnMuteAllClick()
    {
        for (int i = 0; i < _partisipantContainer.childCount; i++)
        {
            _partisipantContainer
                .GetChild(i)
                .GetComponent<PartisipantView>()
                .SetMuteStatus(true);
        }
    }

    /// <summary>
    /// Same as OnMuteAllClick, with the toggles turned off.
    /// </summary>
    public void OnUnmuteAllClick()
    {
        for (int i = 0; i < _partisipantContainer.childCount; i++)
        {
            _partisipantContainer
                .GetChild(i)
                .GetComponent<PartisipantView>()
                .SetMuteStatus(false);
        }
    }

    /// <summary>
    /// Toggles the interest point panel; CloseAllPages hides it again.
    /// </summary>
    public void OnTeleportToPointClick()
    {
        _selectPointPanel.SetActive(!_selectPointPanel.activeSelf);
    }

    /// <summary>
    /// Toggles the location panel but opens the event list only when it is not already open. The
    /// chosen event goes to OnTryEventChange, which asks for confirmation.
    /// </summary>
    public void OnChangeLocationClick()
    {
        _selectLocationPanel.SetActive(!_selectLocationPanel.activeSelf);

        if (!_eventPage.IsOpened)
        {
            _eventPage.OpenWindowWithCustomCallback((eventData) =>
            {
                OnTryEventChange(eventData);
            });
        }
    }

    /// <summary>
    /// After confirmation, leaves the group and closes the window without reopening it.
    /// </summary>
    public void OnExitFromGroupClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.UI.ShowQuestion(
            "Хотите выйти из группы?",
            () =>
            {
                Singleton<ExhibitionBehaviour>.Instance.GroupManager.ExitFromGroup();
                
                CloseWindow();
                
            },
            () => { return; });
    }

    #region AddUsersPageMethods

    /// <summary>
    /// Only switches the toggles on. AddUserPage_OnAddClick later reads IsAddToGroupToggleEnabled
    /// to decide which users are actually added.
    /// </summary>
    public void AddUserPage_OnSelectAllClick()
    {
        for (int i = 0; i < _partisipantAddContainer.childCount; i++)
        {
            _partisipantAddContainer
                .GetChild(i)
                .GetComponent<PartisipantView>()
                .IsAddToGroupToggleEnabled = true;
        }
    }

    /// <summary>
    /// Walks the add list in order. For each row with its toggle on, it polls every 100 ms for up
    /// to 3000 ms for the row's visitor, then reports that visitor as entering the group; rows
    /// whose visitor never appears are skipped. The polling is sequential, so five selected rows
    /// that all time out keep the loading page up for about 15 s, plus the final 1 s pause, before
    /// the admin control page opens.
    /// </summary>
    public async void AddUserPage_OnAddClick()
    {
        _loadingPage.SetActive(true);
        for (int i = 0; i < _partisipantAddContainer.childCount; i++)
        {
            PartisipantView participantView = _partisipantAddContainer
               .GetChild(i)
               .GetComponent<PartisipantView>();


            if (participantView.IsAddToGroupToggleEnabled)
            {
                Visitor visitor = null;
                int timer = 0;
                while (visitor == null && timer < 3000)
                {
                    visitor = Singleton<ExhibitionBehaviour>
                      .Instance.GetVisitorByCommunicationId(participantView.Participant.Account.Name);
                    await Task.Delay(100);
                    timer += 100;
                }

                if (visitor != null)
                    OnVisitorGroupStatusChanged(visitor, true);

            }
        }

        await Task.Delay(1000);
        CloseAllPages();
        OpenControlPage(true);
    }

    #endregion
    #region Helpers

    private void OpenAddUsersPage()
    {
        CloseAllPages();
        _addUsersPage.SetActive(true);
        PrintVisitors(true);
    }

    /// <summary>
    /// Always redraws the participant list after switching pages.
    /// </summary>
    private void OpenControlPage(bool isLocalVisitorGroup)
    {
        CloseAllPages();
        if (isLocalVisitorGroup)
        {
            _adminControls.SetActive(true);
            _userControls.SetActive(false);
        }
        else
        {
            _adminControls.SetActive(false);
            _userControls.SetActive(true);
        }

        _controlGroupPage.SetActive(true);

        PrintVisitors();
    }

    /// <summary>
    /// One-shot handler. It stores the channel, unsubscribes itself so that later zone connections
    /// do not reach it, and binds participant events on the stored channel. OpenWindow also calls
    /// it directly with the current channel.
    /// </summary>
    private void OnConnectedToConcreteZone(IChannelSession channel)
    {
        _concreteZoneChannel = channel;

        _communicationProvider.ConnectedToConcreteZoneEvent -= OnConnectedToConcreteZone;

        BindToChannelParticipantsChangeEvents(true);
    }

    /// <summary>
    /// Runs before a participant leaves the concrete zone channel, so the sender dictionary still
    /// holds e.Key and the leaving participant can be looked up. Every window redraws its visible
    /// control list, but only the creator's window removes the participant from the group. Group
    /// must be non-null here.
    /// </summary>
    private void GroupChannelParticipants_BeforeKeyRemoved(object sender, KeyEventArg<string> e)
    {
        if (_controlGroupPage.activeSelf)
        {
            PrintVisitors();
        }

        if (Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group.IsLocalVisitorCreator)
        {
            IParticipant p = ((VivoxUnity.IReadOnlyDictionary<string, IParticipant>)sender)[e.Key];

            ChangeGroupVisitorsList(p, false);
        }
    }

    /// <summary>
    /// Counterpart of the removal handler for a participant who joins the concrete zone channel:
    /// the creator's window adds them to the group.
    /// </summary>
    private void GroupChannelParticipants_AfterKeyAdded(object sender, KeyEventArg<string> e)
    {
        if (_controlGroupPage.activeSelf)
        {
            PrintVisitors();
        }

        if (Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group.IsLocalVisitorCreator)
        {
            IParticipant p = ((VivoxUnity.IReadOnlyDictionary<string, IParticipant>)sender)[e.Key];
            ChangeGroupVisitorsList(p, true);
        }
    }

    private void ChangeGroupVisitorsList(IParticipant participant, bool add)
    {
        if (add)
        {
            Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group.AddVisitor(participant);
        }
        else
        {
            Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group.RemoveVisitor(participant);
        }
    }

    /// <summary>
    /// After confirmation, asks each non-null group visitor to move to the chosen event and sets up
    /// the group transfer. Participant events are unbound before this client switches events
    /// itself.
    /// </summary>
    private void OnTryEventChange(ExhibitionData eventData)
    {
        Singleton<ExhibitionBehaviour>.Instance.UI.ShowQuestion(
           "Перейти в другую локацию?",
           () =>
           {
               foreach (Visitor visitor in Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group.Visitors)
               {
                   if (visitor == null)
                   {
                       continue;
                   }
                   else
                   {
                       Singleton<ExhibitionBehaviour>.Instance.SendChangeLocationForGroup(visitor, eventData.Id);
                   }
               }
               Singleton<ExhibitionBehaviour>.Instance.CreateGroupTransfer();
               BindToChannelParticipantsChangeEvents(false);
               Singleton<LanrolinApplication>.Instance.ChangeEventTo(eventData);
           },
           () =>
           {
               return;
           });
    }

    /// <summary>
    /// Redraws the active list. Rows come from the world exhibition channel, not the concrete zone
    /// channel; each row builder then checks concrete zone membership itself. Group must be
    /// non-null, because its creator flag is read first.
    /// </summary>
    private void PrintVisitors(bool forAddPage = false)
    {
        ClearWall();

        bool forGroupAdmin = Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group.IsLocalVisitorCreator;

        if (_concreteZoneChannel != null)
        {
            PrintAllChannelParticipants(Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.WorldExhibitionChannel, forAddPage, forGroupAdmin);
        }
    }

    /// <summary>
    /// Destroy only takes effect at the end of the frame, so DetachChildren empties the containers
    /// at once. Without it, a redraw in the same frame would still count and iterate the doomed
    /// rows. Incrementing _printsCleared invalidates every row builder that is still waiting.
    /// </summary>
    private void ClearWall()
    {
        _printsCleared++;
        for (int i = 0; i < _partisipantContainer.childCount; i++)
        {
            Destroy(_partisipantContainer.GetChild(i).gameObject);
        }
        _partisipantContainer.DetachChildren();

        for (int i = 0; i < _partisipantAddContainer.childCount; i++)
        {
            Destroy(_partisipantAddContainer.GetChild(i).gameObject);
        }
        _partisipantAddContainer.DetachChildren();
    }

    /// <summary>
    /// Does nothing while the window is closed. The local counter starts at zero and is shown as
    /// count / 12. In add mode, each world participant already in the concrete zone adds one, and
    /// each add toggle change adds or subtracts one. Example: 3 members present and 2 toggles
    /// turned on gives 5 / 12.
    /// </summary>
    private void PrintAllChannelParticipants(IChannelSession channel, bool forAddPage, bool forGroupAdmin)
    {
        if (!IsOpened)
        {
            return;
        }

        int inGroupVisitorsCount = 0;

        void OnVisitorInGroupChanged(int changedOnValue)
        {
            inGroupVisitorsCount += changedOnValue;

            _groupSizeText.text = $"{inGroupVisitorsCount} / {12}";
        }

        // Writes the starting 0 / 12 before any async builder reports.
        OnVisitorInGroupChanged(0);

        foreach (IParticipant participant in channel.Participants)
        {
            if (forAddPage)
            {
                PrintParticipantForAdd(participant, OnVisitorInGroupChanged);
            }
            else
            {
                PrintParticipant(participant, forGroupAdmin);
            }
        }
    }
    
    /// <summary>
    /// Control-list row builder. It polls for up to 3000 ms for the participant's visitor, then
    /// drops out if the list was cleared in the meantime. A participant with no visitor is shown
    /// only if it is the local user; that row is marked as self and gets no admin controls.
    /// </summary>
    private async void PrintParticipant(IParticipant participant, bool forGroupAdmin)
    {
        Debug.Log("PrintParticipant");
        int timer = 0;
        int printsCleared = _printsCleared;
        
        Visitor visitor = null;

       
        while (visitor == null && timer<3000)
        {
            visitor = Singleton<ExhibitionBehaviour>.Instance.GetVisitorByCommunicationId(participant.Account.Name);
            await Task.Delay(100);
            timer += 100;
        }

        bool isSelf = false;

        if (printsCleared != _printsCleared)
            return;

        if (visitor == null)
        {
            if(Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.Profile.CommunicationId == participant.Account.Name)
            {
                visitor = Singleton<ExhibitionBehaviour>.Instance.LocalVisitor;
                forGroupAdmin = false;
                isSelf = true;
            }
            else
            {
                return;
            }            
        }

        // This check limits the control list to concrete zone members.
        if(!_concreteZoneChannel.Participants.ContainsKey(participant.Key))
        {
            return;
        }

        PartisipantView view = Instantiate(_partisipantViewPrefab, _partisipantContainer);

        UserProfile visitorProfile = visitor.Profile;
        // The remove callback ignores the toggle value. Confirming reports the visitor as leaving
        // and locks the toggle. Cancelling redraws the list so the rows are rebuilt from the
        // current state.
        view.InitializeForGroupWindow(participant, _communicationProvider, () =>
         {
             _parentUI.ShowVisitorProfile(visitorProfile);
         }, isSelf, (enter) =>
         {
             Singleton<ExhibitionBehaviour>.Instance.UI.ShowQuestion(
             "Удалить пользователя из группы?",
             () =>
             {
               
                 OnVisitorGroupStatusChanged(visitor, false);
                 view.SetToggleInteractable(false);
             },
             () => {
                 PrintVisitors();
             });
         }, forGroupAdmin);
    }

    private void PrintSelf()
    {
    }

    /// <summary>
    /// Add-list row builder with the same polling and stale check as PrintParticipant, except that
    /// a missing visitor always drops the participant. Concrete zone members get no row and only
    /// add one to the group count. Everyone else gets a row whose toggle moves the count up or down
    /// by one.
    /// </summary>
    private async void PrintParticipantForAdd(IParticipant participant, Action<int> visitorInGroupCountChange)
    {
        int timer = 0;
        int printsCleared = _printsCleared;

        Visitor visitor = null;


        while (visitor == null && timer < 3000)
        {
            visitor = Singleton<ExhibitionBehaviour>.Instance.GetVisitorByCommunicationId(participant.Account.Name);
            await Task.Delay(100);
            timer += 100;
        }

        if (visitor == null || printsCleared != _printsCleared)
        {
            return;
        }

        if (_concreteZoneChannel.Participants.ContainsKey(participant.Key))
        {
            visitorInGroupCountChange?.Invoke(1);
        }
        else
        {
            PartisipantView view = Instantiate(_partisipantAddPrefab, _partisipantAddContainer);
            UserProfile visitorProfile = visitor.Profile;
            view.InitializeForAddToGroupWindow(participant, _communicationProvider, () =>
            {
                _parentUI.ShowVisitorProfile(visitorProfile);
            }, (added) =>
            {
                visitorInGroupCountChange?.Invoke(added ? 1 : -1);
            });
        }
    }

    private void OnVisitorGroupStatusChanged(Visitor visitor, bool enter)
    {
        Singleton<ExhibitionBehaviour>.Instance.GroupManager.VisitorGroupStatusChanged(visitor, enter);   
    }

    /// <summary>
    /// Hides every page and both panels. The admin and user control objects and the event page are
    /// left as they are.
    /// </summary>
    private void CloseAllPages()
    {
        _createGroupPage.SetActive(false);
        _controlGroupPage.SetActive(false);
        _loadingPage.SetActive(false);
        _addUsersPage.SetActive(false);
        _noInGroupPage.SetActive(false);
        _selectPointPanel.SetActive(false);
        _selectLocationPanel.SetActive(false);
    }

    /// <summary>
    /// Builds one row per interest point. Each row reports its sibling index, which matches the
    /// point's list index only while the container holds these rows alone and in list order.
    /// </summary>
    private void InitializeInterestPointsPanel()
    {
        foreach (var point in _interstPoints)
        {
            InterestPointRow row = Instantiate(_interestPointPrefab, _interestPointsContainer);
            row.Initialize(point, OnClicked);
        }
        // After confirmation, teleports the local visitor to the point's guide point, then sends
        // every non-null group visitor to the point's visitor spots in round robin.
        void OnClicked(VSDK_InterestPoint clickedPoint, int index)
        {
            Singleton<ExhibitionBehaviour>.Instance.UI.ShowQuestion(
            $"Перейти на точку {clickedPoint.Name}?",
            () =>
            {
                // Teleport self
                Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.TeleportTo(
                    clickedPoint.GuidePoint);

                var visitorsList = Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group.Visitors;

                int visitorsPointCounter = 0;

                // Teleport visitors
                foreach (var visitor in visitorsList)
                {
                    if (visitor == null)
                    {
                        continue;
                    }
                    else
                    {
                        // Example: with 3 visitor points and 5 visitors, the spots go 0, 1, 2, 0,
                        // 1. Null entries are skipped without taking a spot.
                        int n = visitorsPointCounter % clickedPoint.VisitorsPoints.Length;
                        visitorsPointCounter++;

                        Singleton<ExhibitionBehaviour>.Instance.SendTeleportToInterestPoint(
                            visitor.Profile.RemoteId,
                            index,
                            n);
                    }
                }
            },
            () =>
            {
                return;
            });

            
        }
    }

    /// <summary>
    /// Does nothing until a channel is stored. Adding the handlers twice would register them twice,
    /// and in this class only OnConnectedToConcreteZone binds them.
    /// </summary>
    private void BindToChannelParticipantsChangeEvents(bool bind)
    {
        if (_concreteZoneChannel == null)
        {
            return;
        }

        if (bind)
        {
            _concreteZoneChannel.Participants.AfterKeyAdded += GroupChannelParticipants_AfterKeyAdded;
            _concreteZoneChannel.Participants.BeforeKeyRemoved += GroupChannelParticipants_BeforeKeyRemoved;
        }
        else
        {
            _concreteZoneChannel.Participants.AfterKeyAdded -= GroupChannelParticipants_AfterKeyAdded;
            _concreteZoneChannel.Participants.BeforeKeyRemoved -= GroupChannelParticipants_BeforeKeyRemoved;
        }
    }

    /// <summary>
    /// Unbinds so the channel no longer calls into the destroyed window.
    /// </summary>
    protected override void OnDestroy()
    {
        BindToChannelParticipantsChangeEvents(false);
        base.OnDestroy();
    }

    #endregion
}
