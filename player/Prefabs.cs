/*
 * Registers functions under Resources paths that build the prefabs the game loads. These are the
 * two avatar preloader bodies, the name canvas, the emoji emitter, the bunny, the stand and podium
 * content, the global screen, the sitting place and the event teleport. Small ones are built
 * inline in Register, the larger ones in their own methods below. Each function returns the
 * prefab's root GameObject.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityStandIn;
using static LanrolinPlayer.SceneKit;

namespace LanrolinPlayer
{
    /// <summary>The prefabs the code loads from Resources: what their files would hold, no more.</summary>
    public static class Prefabs
    {
        public static void Register()
        {
            Host.RegisterResource("AvatarPreloaderMan", () => Avatar("AvatarPreloaderMan"));
            Host.RegisterResource("AvatarPreloaderWoman", () => Avatar("AvatarPreloaderWoman"));
            Host.RegisterResource("NameCanvas", NameCanvas);
            Host.RegisterResource("EmojiParticleEmitter", () =>
            {
                var emitter = Prefab<ParticleSystem>("EmojiParticleEmitter");
                emitter.gameObject.AddComponent<ParticleSystemRenderer>();
                return emitter.gameObject;
            });
            Host.RegisterResource("Bunny", () => Host.NewPrefab("Bunny")); // its model is missing art: a blank placeholder
            Host.RegisterResource("ExhibitionContent/StandScreenGalery", StandScreenGalery);
            Host.RegisterResource("ExhibitionContent/PodiumContent", PodiumContent);
            Host.RegisterResource("ExhibitionContent/GlobalScreen", () => Prefab<GlobalScreenView>("GlobalScreen").gameObject);
            Host.RegisterResource("ExhibitionContent/SittingPlace", () =>
            {
                var seat = Prefab<SittingPlace>("SittingPlace");
                // The box is 0.6 × 1 × 0.6 with the default centre, so it spans half a metre above
                // and below the seat's origin.
                seat.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.6f, 1f, 0.6f);
                seat.Hide("_tooltip");
                return seat.gameObject;
            });
            Host.RegisterResource("EventTeleport", () =>
            {
                var teleport = Prefab<EventTeleport>("EventTeleport");
                var trigger = teleport.gameObject.AddComponent<BoxCollider>();
                trigger.isTrigger = true;
                // A 2.5 m tall trigger centred at 1.25 m starts at the teleport's origin and
                // reaches 2.5 m up.
                trigger.size = new Vector3(1.5f, 2.5f, 1.5f);
                trigger.center = new Vector3(0, 1.25f, 0);
                return teleport.gameObject;
            });
        }

        /// <summary>A body that waits for the avatar's model: the rig's bones, a skinned mesh, an animator.</summary>
        static GameObject Avatar(string name)
        {
            var body = Host.NewPrefab(name);
            body.AddComponent<Animator>();
            // The bones form Armature/Hips, with SitPlace under Hips and Spine/Head above it.
            var hips = Object("Hips", Object("Armature", body.transform).transform);
            Object("SitPlace", hips.transform);
            Object("Head", Object("Spine", hips.transform).transform);
            var mesh = Add<SkinnedMeshRenderer>("Renderer_Avatar", body.transform);
            // The bounds are centred at y = 0.9 with a height of 1.8, so the mesh spans y 0 to 1.8
            // from the body's origin; it is 0.6 m wide and 0.4 m deep.
            mesh.sharedMesh = new Mesh { name = name, bounds = new Bounds(new Vector3(0, 0.9f, 0), new Vector3(0.6f, 1.8f, 0.4f)) };
            mesh.sharedMaterial = new Material { name = name };
            return body;
        }

        static GameObject NameCanvas()
        {
            var canvas = Host.NewPrefab("NameCanvas");
            canvas.AddComponent<Canvas>();
            Add<TextMeshProUGUI>("DisplayName", canvas.transform);
            Add<Animator>("SpeakingSign", canvas.transform);
            return canvas;
        }

        static GameObject StandScreenGalery()
        {
            var galery = Prefab<StandScreenGalery>("StandScreenGalery").Realize();
            // The three player views are collected in the order photo, video, PDF, each as the
            // RectTransform of that part.
            galery.Set("_playersViews", new[] { "_photoPlayer", "_videoPlayer", "_pdfPlayer" }
                .Select(field => galery.Part(field).GetComponent<RectTransform>()).ToArray());
            galery.Hide("_loadingScreen");
            return galery.gameObject;
        }

        static GameObject PodiumContent()
        {
            var podium = Prefab<ModelPodium>("PodiumContent").Set("_contentLayer", 1);
            var panel = Object("Panel", Object("UI", podium.transform).transform);
            // The settings button object sits under UI/Panel on the podium and is stored in
            // _settingsButton.
            podium.Set("_settingsButton", Object("SettingsButton", panel.transform));
            return podium.gameObject;
        }
    }
}
