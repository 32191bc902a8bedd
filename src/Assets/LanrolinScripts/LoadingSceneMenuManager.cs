/*
 * Drives the loading scene's menus on the MenuManager stack. Start wires the avatar editor's
 * submit event, hides the editor and shows the authorization window bound to the scene behaviour.
 * The main window lists the cloud provider's exhibitions and hands the chosen one to the scene
 * behaviour. Errors open over whatever is shown, and opening the avatar editor first empties the
 * menu stack.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

/// <summary>The loading scene's menus: log in first, then the exhibitions list; errors on top; the avatar editor.</summary>
public class LoadingSceneMenuManager : MenuManager
{
    [SerializeField]
    private LoadingSceneBehaviour _sceneBehaviour;
    [SerializeField]
    private Avatar3DSceneBehaviour _avatarEditor;

    private void Start()
    {
        _avatarEditor.OnAvatarSubmit.AddListener(OnAvatarSubmit);
        _avatarEditor.gameObject.SetActive(false);
        AuthorizationWindow.Show();
        AuthorizationWindow.Instance.SetSceneBehaviour(_sceneBehaviour);
    }

    public void OpenMainWindow(bool closeOtherMenus)
    {
        if (closeOtherMenus)
        {
            while (TopMenu != null)
            {
                // Menus are popped one at a time until the stack is empty, so the exhibitions list
                // ends up alone.
                CloseTopMenu();
            }
        }

        MainWindow.Show();
        MainWindow.Instance.Initialize(LanrolinApplication.Instance.CloudProvider.AvaliableExhibitions, _sceneBehaviour.LoadExhibition);
    }

    public void ShowError(string message)
    {
        ErrorWindow.Show();
        ErrorWindow.Instance.Initialize(this, message);
    }

    public void OnAvatarEditorClick(bool open)
    {
        _avatarEditor.gameObject.SetActive(open);
        // Closing only hides the editor; the menus are cleared and the editor refilled with the
        // profile's avatar data only when it opens.
        if (!open)
        {
            return;
        }

        while (TopMenu != null)
        {
            CloseTopMenu();
        }

        _avatarEditor.Initialize(LanrolinApplication.Instance.CloudProvider.LocalUserProfile.avatar_data,
            () => Debug.Log("Avatar editor: all avatars loaded"));
    }

    private void OnAvatarSubmit(string avatarUrl)
    {
        _avatarEditor.gameObject.SetActive(false);
        _sceneBehaviour.OnAvatarChanged(avatarUrl);
    }
}
