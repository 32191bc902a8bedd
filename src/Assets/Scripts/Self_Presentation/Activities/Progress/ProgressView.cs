/*
 * Shows an operation's progress on screen. The setters only store the operation type, object name
 * and fill value, and Update copies them into the text field and the image fill every frame, so
 * any direct text write is overwritten on the next frame. Show clears the state and activates the
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressView : MonoBehaviour, IProgressView
{
    [SerializeField] private Text _textField;
    [SerializeField] private Image _progressImage;
    private string _currentOperationType = string.Empty;
    private string _currentProgressObjectName = string.Empty;

    private float _currentProgressValue;

    public void SetProcessType(string value)
    {
        _currentOperationType = value;
    }

    public void SetProgressObjectName(string name)
    {
        _currentProgressObjectName = name;
        // Each new object restarts the bar at zero.
        Debug.Log(_textField.text = $"{_currentOperationType} \n {_currentProgressObjectName}");
        _currentProgressValue = 0;
    }

    public void SetProgressValue(float progress)
    {
        _currentProgressValue = progress;
    }

    public void SetError(string error)
    {
        _textField.color = Color.red;
        // The error is appended to the stored name, not only to the text, because Update rebuilds
        // the text from the name every frame.
        _currentProgressObjectName = $"{_currentProgressObjectName} \n {error}";
        Debug.LogError(_textField.text = $"{_currentOperationType} \n {_currentProgressObjectName}");
    }

    public void Show()
    {
        _textField.text = string.Empty;
        _textField.color = Color.white;
        _currentOperationType = string.Empty;
        _progressImage.fillAmount = 0;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        _textField.text = $"{_currentOperationType} \n {_currentProgressObjectName}";
        _progressImage.fillAmount = _currentProgressValue;
    }
}
