/*
 * Connects the loading scene's UI to the LanrolinApplication singleton. A login result either
 * opens the main window or shows an error. Loading an exhibition is redirected to the avatar
 * editor while the local profile has no avatar data. A changed avatar is stored locally, sent
 * through the cloud provider, and followed by the main window.
 */
using UnityEngine;

public class LoadingSceneBehaviour : MonoBehaviour
{
    [SerializeField]
    private LoadingSceneMenuManager _menuManager;

    private ExhibitionData _selectedExhibitionInfo;

    private void Start()
    {
    }

    public async void TryAuthorization(string login, string password)
    {
        HandleAuthorizationResult(await Singleton<LanrolinApplication>.Instance.TryAuthorizationInCloud(login, password));
    }

    private async void HandleAuthorizationResult((bool success, string error) result)
    {
        if (result.success)
        {
            _menuManager.OpenMainWindow(true);
        }
        else
        {
            _menuManager.ShowError(result.error);
        }
    }

    public void OpenAvatarEditor()
    {
        _menuManager.OnAvatarEditorClick(true);
    }

    public void LoadExhibition(ExhibitionData selectedInfo)
    {
        _selectedExhibitionInfo = selectedInfo;
        if (string.IsNullOrEmpty(Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.avatar_data))
        {
            OpenAvatarEditor();
            return;
        }

        Singleton<LanrolinApplication>.Instance.LoadExhibition(_selectedExhibitionInfo);
    }

    public void OnAvatarChanged(string avatarUrl)
    {
        // The local profile is set before UpdateAvatar, so a following LoadExhibition no longer
        // detours to the avatar editor.
        Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.avatar_data = avatarUrl;
        Singleton<LanrolinApplication>.Instance.CloudProvider.UpdateAvatar(avatarUrl);
        _menuManager.OpenMainWindow(true);
    }
}
