/*
 * Builds the exhibition scene in code. One root named after the scene carries ExhibitionBehaviour,
 * and the runtime client, UI, sounds, main camera and worldview builder are added as its children.
 * The UI work reparents chosen controls under panels and hides those panels, fills the language
 * dropdown and the slider ranges, and adds five emoji buttons. Strategy makes one worldview
 * strategy per EWorldviewType, each with its own camera manager. The final Set chain hands every
 * object made earlier to ExhibitionBehaviour, so it must stay the last step.
 */
using System;
using System.Linq;
using Cinemachine;
using UnityEngine;
using static LanrolinPlayer.SceneKit;

namespace LanrolinPlayer
{
    /// <summary>
    /// The exhibition scene: ExhibitionBehaviour with its runtime client, UI, sounds, worldview strategies and the main
    /// camera, all under one root that stays while the location scene loads.
    /// </summary>
    public static class ExhibitionScene
    {
        public const string Name = "Exhibition";

        public static void Build()
        {
            var root = Object(Name);
            var exhibition = root.AddComponent<ExhibitionBehaviour>();

            var client = Add<ApplicationClientBehaviour>("RuntimeClient", root.transform)
                .Set("_networkPortTCP", LanrolinApplication.RUNTIME_MULTYPLAYER_SERVER_PORT);
            var ui = Add<ExhibitionUI>("UI", root.transform).Realize("_catalogArmamentPage");
            // the code never opens these three: their prefabs show them from the start
            var upload = ui.Get<UploadFileWindow>("_uploadFileWindowPrefab").Set("_isHideOnAwake", false);
            // The URL field is moved under the enter-URL panel first, so hiding the panel on the
            // next line hides the field with it. The profile's admin controls and the bag's bunny
            // toggle below use the same reparent-then-hide order.
            upload.Part("_urlInputField").transform.SetParent(upload.Part("_enterUrlPanel").transform);
            upload.Hide("_enterUrlPanel");
            var profile = ui.Get<VisitorProfileWindow>("_profileWindowPrefab").Set("_isHideOnAwake", false);
            foreach (string field in new[] { "_muteForAllToggle", "_refreshButton" }) profile.Part(field).transform.SetParent(profile.Part("_adminControls").transform);
            profile.Hide("_adminControls");
            ui.Get<GeneralWindow>("_generalUiWindow").Set("_isHideOnAwake", false);
            ui.Get<VisitorsListWindow>("_visitorsListWindow").Get<PartisipantView>("_partisipantViewPrefab").Hide("_profileImage", "_addRemoveToggle", "_teleportToMeButton");
            var bag = ui.Get<BagWindow>("_bagWindow");
            bag.Get<LanrolinToggle>("_bunnyToggle").onValueChanged.AddListener(bag.OnBunnyToggleChanged);
            bag.Part("_bunnyToggle").transform.SetParent(bag.Part("_bunnyToggleGO").transform);
            bag.Hide("_bunnyToggleGO");
            ui.Get<ArmamentPage>("_catalogArmamentPage").Get<RectTransform>("_twixTthRowsContainer").gameObject.AddComponent<CanvasGroup>();
            var settings = ui.Get<SettingsWindow>("_settingsWindow");
            // Option 0 is English and option 1 is Russian, so a typed dropdown value of 1 or the
            // text "Russian" selects the same entry.
            settings.Get<TMPro.TMP_Dropdown>("_languageDropdown").AddOptions(new System.Collections.Generic.List<string> { "English", "Russian" });
            foreach (string slider in new[] { "_mouseVerticalSensivitySlider", "_mouseHorizontalSensivitySlider" })
            {
                settings.Get<UnityEngine.UI.Slider>(slider).minValue = 0.1f;
                settings.Get<UnityEngine.UI.Slider>(slider).maxValue = 3f;
            }
            var emojiPanel = Object("EmojiPanel", ui.transform);
            // Button i gets sprite ID i (0 to 4), which lines up with index i of the five textures
            // in _supportedEmojies built at the end, named Emoji1 to Emoji5.
            for (int i = 0; i < 5; i++) Add<EmojiButton>($"Emoji{i + 1}", emojiPanel.transform).Set("_emojiSpriteID", i);
            // AudioClip.Create takes a length in samples: 44100 × 60 samples at 44100 Hz is a
            // one-minute stereo ambient clip, and 4410 samples is a 0.1-second mono hover or click
            // sound.
            var sounds = Add<ExhibitionSoundEffectsController>("Sounds", root.transform)
                .Set("_defaultAmbientSound", AudioClip.Create("Ambient", 44100 * 60, 2, 44100, false))
                .Set("_buttonHover", AudioClip.Create("ButtonHover", 4410, 1, 44100, false))
                .Set("_buttonClick", AudioClip.Create("ButtonClick", 4410, 1, 44100, false));

            var camera = Object("Main Camera", root.transform);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<CinemachineBrain>().enabled = false;

            var worldview = Add<UserWorldviewBuilder>("Worldview", root.transform)
                .Set("HandlableInputActions", Enum.GetValues(typeof(EInputActionType)).Cast<EInputActionType>().ToArray());
            worldview.Set("_viewBehaviours", new WorldviewStrategy[]
            {
                Strategy<FirstPersonWorldview, VirtualCameraManager>(worldview, EWorldviewType.FirstPerson),
                Strategy<ThirdPersonWorldview, VirtualCameraManager>(worldview, EWorldviewType.ThirdPerson),
                Strategy<FreeLookAutorotate, FreeLookCameraManager>(worldview, EWorldviewType.FreeLookAutorotate),
                Strategy<PhotoModeWorldview, VirtualCameraManager>(worldview, EWorldviewType.PhotoMode),
                Strategy<OperatorWorldview, VirtualCameraManager>(worldview, EWorldviewType.Operator)
            });

            exhibition.Set("_lanrolinNetworkClient", client).Set("_ui", ui).Set("_soundPlayer", sounds).Set("_worldviewBuilder", worldview)
                .Set("_supportedEmojies", Enumerable.Range(1, 5).Select(i => new Texture2D(64, 64) { name = $"Emoji{i}" }).ToList());
        }

        /// <summary>
        /// Names the strategy after its worldview type, e.g. "FirstPerson", with a camera-manager
        /// child "FirstPersonCamera", and stores the type and the camera manager on the strategy.
        /// </summary>
        static WorldviewStrategy Strategy<TStrategy, TCamera>(UserWorldviewBuilder builder, EWorldviewType type)
            where TStrategy : WorldviewStrategy where TCamera : CameraManager
        {
            var strategy = Add<TStrategy>(type.ToString(), builder.transform);
            var camera = Add<TCamera>(type + "Camera", strategy.transform);
            // its virtual camera is live only while its worldview is active
            foreach (var vcam in camera.GetComponentsInChildren<CinemachineVirtualCameraBase>(true)) vcam.enabled = false;
            // Only virtual-camera managers get a Cinemachine3rdPersonFollow "Body" child; the
            // FreeLookAutorotate strategy, whose manager is a FreeLookCameraManager, gets none.
            if (camera is VirtualCameraManager) Add<Cinemachine3rdPersonFollow>("Body", camera.transform);
            return strategy.Set("_worldview", type).Set("_cameraManager", camera);
        }
    }
}
