using UnityEngine;
using VivoxUnity;

/// <summary>A chat message as the chat windows show it: the local visitor's own messages in their own colour.</summary>
public class TextMessage
{
    private static readonly Color LocalMessageColor = new Color(0.55f, 0.8f, 1f);

    public AccountId Sender { get; }
    public string Text { get; }
    public Color TextColor { get; }

    public TextMessage(AccountId sender, string text)
    {
        Sender = sender;
        Text = text;
        var localId = LanrolinApplication.Instance?.CommunicationProvider?.LocalId;
        TextColor = localId != null && localId.Equals(sender) ? LocalMessageColor : Color.white;
    }
}
