/*
 * Shows the questions chat of the current zone and sends typed questions to it. Initialize
 * subscribes to the provider's text-channel connection changes. While the window is active, it
 * adopts a channel named after the zone's voice zone plus ".Questions", and that channel's message
 * log feeds PrintMessage, which keeps at most _concurentMessagesCount rows.
 * SetActiveBehaviour(false) drops the channel, closes the window and clears the rows. Both the
 * Enter key and the send button go through OnSendClick.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using VivoxUnity;

public class ConferenceQuestionsWindow : UICanvasResizableWindow
{
    [SerializeField] private int _concurentMessagesCount = 30;
    [SerializeField] private RectTransform _messagesContainer;
    [SerializeField] private TextMessageView _messagePrefab;
    [SerializeField] private TMP_InputField _messageInputField;
    private ExhibitionUI _parentUI;
    private ICommunicationProvider _communicationProvider;
    private bool _isActive;

    private List<TextMessage> _questionsChannelMessageLog = new List<TextMessage>();

    private IChannelSession _channel;

    protected override void Start()
    {
        base.Start();

        CleanupMessageWall();
        // Submitting the input field sends the same way as the send button. The submitted text
        // argument is ignored because OnSendClick reads the field itself.
        _messageInputField.onSubmit.AddListener((msg) => { OnSendClick(); });
    }

    public void Initialize(ExhibitionUI parent, ICommunicationProvider communicationProvider)
    {
        _parentUI = parent;
        _communicationProvider = communicationProvider;
        _communicationProvider.ConnectionToTextOnlyChannelStateChangedEvent += OnConnectionToTextOnlyChannelStateChangedEvent;
    }

    public void SetActiveBehaviour(bool active)
    {
        _isActive = active;

        if (!active)
        {
            BindChannelSessionHandlers(false, _channel);
            _channel = null;
            OnCloseChatCLick();
            CleanupMessageWall();
        }
    }

    private void OnConnectionToTextOnlyChannelStateChangedEvent(IChannelSession channel, bool connected)
    {
        if (!_isActive)
        {
            return;
        }

        // For a zone whose VoiceZoneName is "HallA", only the channel "HallA.Questions" is taken.
        if (channel.Channel.Name == Singleton<ExhibitionBehaviour>.Instance.CurrentConcreteZone.VoiceZoneName + ".Questions")
        {
            // Unbinding the old session before binding the new one keeps a reconnect of the same
            // channel from subscribing the handler twice. On disconnect, _channel becomes null and
            // sends are skipped.
            BindChannelSessionHandlers(false, _channel);
            _channel = connected ? channel : null;
            BindChannelSessionHandlers(true, _channel);
        }
    }

    protected override void OnDestroy()
    {
        if (_communicationProvider != null)
        {
            _communicationProvider.ConnectionToTextOnlyChannelStateChangedEvent -= OnConnectionToTextOnlyChannelStateChangedEvent;
        }
    }

    public void OnCloseChatCLick()
    {
        _parentUI.SetConferenceHallQuestionsChatWindowOpened(false);
    }

    private void BindChannelSessionHandlers(bool doBind, IChannelSession channelSession)
    {
        // Returning on null lets callers pass _channel whether or not a channel is held.
        if (channelSession == null)
        {
            return;
        }

        if (doBind)
        {
            channelSession.MessageLog.AfterItemAdded += OnChannelMessageReceived;
        }
        else
        {
            channelSession.MessageLog.AfterItemAdded -= OnChannelMessageReceived;
        }
    }

    private void OnChannelMessageReceived(object sender, QueueItemAddedEventArgs<IChannelTextMessage> queueItemAddedEventArgs)
    {
        TextMessage textMessage = new TextMessage(queueItemAddedEventArgs.Value.Sender, queueItemAddedEventArgs.Value.Message);

        HandleIncomingMessage(textMessage);
    }

    private void CleanupMessageWall()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed during the loop.
        // DetachChildren then empties the container at once.
        for (int i = 0; i < _messagesContainer.childCount; i++)
        {
            Destroy(_messagesContainer.GetChild(i).gameObject);
        }
        _messagesContainer.DetachChildren();
    }

    private void SendMessageChanel(string message, AccountId sender)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        // The send completes asynchronously and errors are only logged, so a failure never reaches
        // the caller.
        _channel.BeginSendText(message, delegate(System.IAsyncResult ar)
        {
            try
            {
                _channel.EndSendText(ar);
            }
            catch (System.Exception e)
            {
                Debug.LogError("Send Message Error: " + e.Message);
            }
        });
    }

    public void HandleIncomingMessage(TextMessage message)
    {
        PrintMessage(message);
    }

    private void PrintMessage(TextMessage message)
    {
        TextMessageView newMessage = Instantiate(_messagePrefab, _messagesContainer);
        newMessage.Initialize(message);

        // Rows are added in arrival order, so child 0 is the oldest. With the default of 30, the
        // 31st message removes the first row.
        if (_messagesContainer.childCount > _concurentMessagesCount)
        {
            Destroy(_messagesContainer.GetChild(0).gameObject);
        }

        _messagesContainer.anchoredPosition = new Vector2(_messagesContainer.anchoredPosition.x, _messagesContainer.rect.height);
    }

    public void OnSendClick()
    {
        if (_channel == null)
        {
            return;
        }

        SendMessageChanel(_messageInputField.text, _communicationProvider.LocalId);
        // The field is cleared as soon as the send starts, without waiting for it to succeed.
        _messageInputField.text = string.Empty;
    }
}
