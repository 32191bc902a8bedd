/*
 * Fills a chat message row with the sender's display name, the text color and the message text.
 */
using TMPro;
using UnityEngine;

public class TextMessageView : MonoBehaviour
{
    [SerializeField]
    private bool _isSupportCopy;
    [SerializeField]
    private TextMeshProUGUI _senderNameField;
    [SerializeField]
    private TextMeshProUGUI _messageField;

    public void Initialize(TextMessage message)
    {
        _senderNameField.text = message.Sender.DisplayName;
        _messageField.color = message.TextColor;
        // With copy support, the text goes into the nearest TMP_InputField on this text object or
        // its parents so it can be selected. If no such field is found, no text is set.
        if (_isSupportCopy)
        {
            var input = _messageField.GetComponentInParent<TMP_InputField>();
            if (input != null)
            {
                input.text = message.Text;
            }
        }
        else
        {
            _messageField.text = message.Text;
        }
    }
}
