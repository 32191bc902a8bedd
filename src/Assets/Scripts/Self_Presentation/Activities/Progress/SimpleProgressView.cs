/*
 * Stores the same type, name and value as the on-screen view but draws nothing: Show and Hide are
 * empty, and only SetError produces output, as one error log joining type, name and error.
 */
using UnityEngine;

public class SimpleProgressView : IProgressView
{
    private string _currentOperationType = string.Empty;
    private string _currentProgressObjectName = string.Empty;

    private float _currentProgressValue;

    public void Show()
    {
    }

    public void Hide()
    {
    }

    public void SetError(string error)
    {
        Debug.LogError($"{_currentOperationType} \n {_currentProgressObjectName} \n {error}");
    }

    public void SetProcessType(string value)
    {
        _currentOperationType = value;
    }

    public void SetProgressObjectName(string name)
    {
        _currentProgressObjectName = name;
        _currentProgressValue = 0;
    }

    public void SetProgressValue(float progress)
    {
        _currentProgressValue = progress;
    }
}
