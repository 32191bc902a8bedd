/*
 * A menu window that passes the typed login and password to the scene behaviour's TryAuthorization
 * on submit. The behaviour comes from the inspector or from SetSceneBehaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class AuthorizationWindow : SimpleMenu<AuthorizationWindow>
{
    [SerializeField]
    private LoadingSceneBehaviour _sceneBehaviour;
    [SerializeField]
    private TMP_InputField _loginInput;
    [SerializeField]
    private TMP_InputField _passwordInput;

    public void OnSubmitClick()
    {
        _sceneBehaviour.TryAuthorization(_loginInput.text, _passwordInput.text);
    }

    public void SetSceneBehaviour(LoadingSceneBehaviour behaviour)
    {
        _sceneBehaviour = behaviour;
    }
}
