/*
 * Error dialog shown through a MenuManager. Initialize puts the message in the text field, logs a
 * non-empty message as an error, and makes the OK button close the top menu.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ErrorWindow : SimpleMenu<ErrorWindow>
{
    [SerializeField]
    private TextMeshProUGUI _messageField;
    [SerializeField]
    private Button _buttonOK;

    public void Initialize(MenuManager manager, string message)
    {
        _buttonOK.onClick.AddListener(() =>
        {
            manager.CloseTopMenu();
        });

        _messageField.text = message;
        if (!string.IsNullOrEmpty(message))
        {
            Debug.LogError(message);
        }
    }
}
