/*
 * Builds the first scene. On the first load it also creates the application object with its cloud
 * and input providers. It then adds the scene behaviour, a menu manager with the authorization,
 * main and error screens, and the avatar editor with its model lists. These three objects are
 * linked through field Sets at the end.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using static LanrolinPlayer.SceneKit;

namespace LanrolinPlayer
{
    /// <summary>The first scene: the application object (kept across scenes), log in, the exhibitions list, the avatar editor.</summary>
    public static class LoadingScene
    {
        public const string Name = "Loading";

        public static void Build()
        {
            // Instance is checked so that a later reload of this scene does not add a second
            // application object.
            if (LanrolinApplication.Instance == null) BuildApplication();

            var sceneBehaviour = Add<LoadingSceneBehaviour>("LoadingSceneBehaviour");
            var menuManager = Add<LoadingSceneMenuManager>("Menus");
            sceneBehaviour.Set("_menuManager", menuManager);

            var exhibitionCard = Prefab<ExhibitionView>("ExhibitionView");
            Add<TextMeshProUGUI>("Label", exhibitionCard.Part("_invitationOnlyMark").transform).text = "Invitation only";
            Add<TextMeshProUGUI>("Label", exhibitionCard.Part("_demoMark").transform).text = "Demo";
            exhibitionCard.Hide("_invitationOnlyMark", "_demoMark");
            var mainWindow = Prefab<MainWindow>("MainWindow").Set("_exhibitionViewPrefab", exhibitionCard);
            menuManager.MenuScreens = new Menu[]
            {
                Prefab<AuthorizationWindow>("AuthorizationWindow"),
                mainWindow,
                Prefab<ErrorWindow>("ErrorWindow")
            };

            var avatarEditor = Add<Avatar3DSceneBehaviour>("AvatarEditor");
            // Because "/avatars/" starts with a slash, it resolves against the host root of
            // CLOUD_API_LINK and drops any path that link has. AbsoluteUri keeps the trailing
            // slash, so file names can simply be appended.
            string avatars = new Uri(new Uri(LanrolinApplication.CLOUD_API_LINK), "/avatars/").AbsoluteUri;
            avatarEditor.Set("_menAvatars", new List<string> { avatars + "man1.glb", avatars + "man2.glb" });
            avatarEditor.Set("_womenAvatars", new List<string> { avatars + "woman1.glb", avatars + "woman2.glb" });
            avatarEditor.Get<Toggle>("_femaleToggle").onValueChanged.AddListener(avatarEditor.OnSetFemaleGender);
            menuManager.Set("_sceneBehaviour", sceneBehaviour).Set("_avatarEditor", avatarEditor);
        }

        static void BuildApplication()
        {
            var go = Object("LanrolinApplication");
            var cloud = go.AddComponent<LanrolinCloudProvider>();
            var input = go.AddComponent<PCInputActionsProvider>().Set("_mouseScrollSpeed", 30f)
                .Set("_raycastMask", (LayerMask)~(LayerMask.GetMask("Ignore Raycast", "Player", "Areas")));
            go.AddComponent<LanrolinApplication>().Set("_cloudProvider", cloud).Set("_inputProvider", input);
        }
    }
}
