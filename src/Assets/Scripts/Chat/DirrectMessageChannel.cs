/*
 * Keeps a one-to-one text conversation with a single remote account over a login session. Outgoing
 * text goes through BeginSendDirectedMessage, and incoming text is passed to
 * OnChannelMessageReceived, which appends it to an in-memory log and raises MessageReceivedEvent.
 */
using VivoxUnity;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public class DirrectMessageChannel
{
	public event Action<TextMessage> MessageReceivedEvent;

    public string RemotePartisipantName
	{
		get
		{
			return _remoteParticipant.DisplayName;
		}
	}
	
	public bool IsTabActivated { get; set; }

	private AccountId _remoteParticipant;
	private AccountId _self;
	private ILoginSession _channel;
	private List<TextMessage> _messageLog = new List<TextMessage>();

	public DirrectMessageChannel(AccountId remoteParticipant, AccountId self, ILoginSession channel)
	{
		_remoteParticipant = remoteParticipant;
		_channel = channel;
        _self = self;
    }

	public void OnChannelMessageReceived(AccountId sender, string text)
	{
		var messageData = new TextMessage(sender, text);
		_messageLog.Add(messageData);
		MessageReceivedEvent?.Invoke(messageData);
	}
	
	/// <summary>
	/// Returns only the newest N entries: a log of 10 with count 3 yields a new list of entries 7
	/// to 9, but a log that already fits is returned as the live list itself.
	/// </summary>
	public List<TextMessage> GetLastMessages(int concurentMessagesCount)
	{
		if (_messageLog.Count > concurentMessagesCount)
		{
			return _messageLog.Skip(_messageLog.Count - concurentMessagesCount).ToList();
		}
		return _messageLog;
	}

	public void SendMessage(string text)
	{
		_channel.BeginSendDirectedMessage(_remoteParticipant, text, ar =>
		{
			try
			{
				_channel.EndSendDirectedMessage(ar);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return;
			}

			// The visitor's own message joins the log only after the send ends without an
			// exception.
			OnChannelMessageReceived(_self, text);
		});
	}
}
