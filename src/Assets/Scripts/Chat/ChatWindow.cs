/*
 * Keeps one toggle tab and one unread counter per direct channel, both keyed by the channel
 * object. Initialize must run before channels activate: it subscribes to DirrectChannelActivated,
 * which creates the tab the first time a channel appears, then selects it and opens the window.
 * Selecting a channel redraws the message wall from that channel's last messages, up to
 * _concurentMessagesCount, and zeroes its counter. After each change, the sum of all counters goes
 * to ExhibitionUI.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>The direct messages: a tab per visitor talked to, the active tab's messages, unread counts for the toolbar.</summary>
public class ChatWindow : UICanvasResizableWindow
{
    [SerializeField] private LanrolinToggle _channelTabPrefab;
    [SerializeField] private Transform _channelTabsContainer;
    [SerializeField] private TextMessageView _messagePrefab;
    [SerializeField] private Transform _messagesContainer;
    [SerializeField] private TMP_InputField _messageInput;
    /// <summary>
    /// Caps both the messages loaded on select and the views kept on the wall; with 30, the 31st
    /// printed message removes the oldest.
    /// </summary>
    [SerializeField] private int _concurentMessagesCount = 30;

    private ExhibitionUI _ui;
    private ICommunicationProvider _communicationProvider;
    private readonly Dictionary<DirrectMessageChannel, LanrolinToggle> _tabs = new Dictionary<DirrectMessageChannel, LanrolinToggle>();
    private readonly Dictionary<DirrectMessageChannel, int> _unreaded = new Dictionary<DirrectMessageChannel, int>();
    private DirrectMessageChannel _activeChannel;

    public DirrectMessageChannel ActiveChannel => _activeChannel;

    public void Initialize(ExhibitionUI ui, ICommunicationProvider communicationProvider)
    {
        _ui = ui;
        _communicationProvider = communicationProvider;
        _communicationProvider.DirrectChannelActivated += OnDirrectChannelActivated;
        AfterOpen += OnAfterOpen;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (_communicationProvider != null)
        {
            _communicationProvider.DirrectChannelActivated -= OnDirrectChannelActivated;
        }
    }

    private void OnDirrectChannelActivated(DirrectMessageChannel channel)
    {
        // A tab, a zero counter and a message subscription are made once per channel; a second
        // activation of the same channel only reselects it.
        if (!_tabs.ContainsKey(channel))
        {
            var tab = Instantiate(_channelTabPrefab, _channelTabsContainer);
            var label = tab.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                label.text = channel.RemotePartisipantName;
            }
            tab.onToggleValueChanged.AddListener(toggle =>
            {
                if (toggle.isOn)
                {
                    SelectChannel(channel);
                }
            });
            _tabs.Add(channel, tab);
            _unreaded.Add(channel, 0);
            // The handler captures the channel, so each message lands in that channel's counter.
            channel.MessageReceivedEvent += message => OnMessageReceived(channel, message);
        }

        SelectChannel(channel);
        _ui.SetChatWindowOpened(true);
    }

    public void SelectChannel(DirrectMessageChannel channel)
    {
        if (_activeChannel != null)
        {
            _activeChannel.IsTabActivated = false;
        }

        _activeChannel = channel;
        _activeChannel.IsTabActivated = true;

        foreach (var tab in _tabs)
        {
            // This is done without notify, so setting the other tabs does not fire their listeners
            // and call SelectChannel again.
            tab.Value.SetIsOnWithoutNotify(tab.Key == channel);
        }

        CleanupMessageWall();
        foreach (var message in channel.GetLastMessages(_concurentMessagesCount))
        {
            PrintMessage(message);
        }

        _unreaded[channel] = 0;
        ReportUnreaded();
    }

    private void OnMessageReceived(DirrectMessageChannel channel, TextMessage message)
    {
        if (channel == _activeChannel)
        {
            PrintMessage(message);
        }

        // Counts a message unless it reached the active tab while the window was open. For
        // example, with A active and the window closed, two messages to A and one to B report 3;
        // reopening zeroes A and reports 1.
        if (channel != _activeChannel || !IsOpened)
        {
            _unreaded[channel]++;
            ReportUnreaded();
        }
    }

    private void OnAfterOpen()
    {
        if (_activeChannel != null)
        {
            _unreaded[_activeChannel] = 0;
            ReportUnreaded();
        }
    }

    private void ReportUnreaded()
    {
        _ui.OnUnreadedDirectMessageCountChanged(_unreaded.Values.Sum());
    }

    private void PrintMessage(TextMessage message)
    {
        var view = Instantiate(_messagePrefab, _messagesContainer);
        view.Initialize(message);

        if (_messagesContainer.childCount > _concurentMessagesCount)
        {
            // Destroy waits for the end of the frame, so GetChild(0) still returns the same oldest
            // view, which SetParent(null) pulls out so childCount is right at once.
            Destroy(_messagesContainer.GetChild(0).gameObject);
            _messagesContainer.GetChild(0).SetParent(null);
        }
    }

    private void CleanupMessageWall()
    {
        for (int i = 0; i < _messagesContainer.childCount; i++)
        {
            Destroy(_messagesContainer.GetChild(i).gameObject);
        }
        // Detaching empties the container now, before the new messages are printed and counted
        // against the cap.
        _messagesContainer.DetachChildren();
    }

    public void OnSendClick()
    {
        if (_activeChannel == null || string.IsNullOrEmpty(_messageInput.text))
        {
            return;
        }

        // The input is cleared only after a send; empty text or no active channel sends nothing.
        _activeChannel.SendMessage(_messageInput.text);
        _messageInput.text = string.Empty;
    }

    public void OnCloseClick()
    {
        _ui.SetChatWindowOpened(false);
    }
}
