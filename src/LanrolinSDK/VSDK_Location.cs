using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LanrolinSDK
{
    /// <summary>The root of a location bundle's scene: where its stands, respawn and interest points, seats and global screens stand.</summary>
    public class VSDK_Location : MonoBehaviour
    {
        public List<VSDK_GlobalScreensHolder> GlobalScreens = new List<VSDK_GlobalScreensHolder>();
        public List<VSDK_ZoneBase> StandPoints = new List<VSDK_ZoneBase>();
        public List<Transform> RespawnPoints = new List<Transform>();
        public List<VSDK_InterestPoint> InterestPoints = new List<VSDK_InterestPoint>();
        public List<VSDK_Seat> Seats = new List<VSDK_Seat>();
    }

    [Serializable]
    public class VSDK_GlobalScreensHolder
    {
        public string PositionTypeName;
        public List<VSDK_GlobalScreensSlot> Slots = new List<VSDK_GlobalScreensSlot>();
    }

    [Serializable]
    public class VSDK_GlobalScreensSlot
    {
        public List<VSDK_GlobalScreen> Screens = new List<VSDK_GlobalScreen>();
    }

    /// <summary>The place of a global screen; the objects that give way when the screen shows its media.</summary>
    public class VSDK_GlobalScreen : MonoBehaviour
    {
        public GameObject[] ConflictObjects = new GameObject[0];
    }

    public class VSDK_Seat : MonoBehaviour
    {
        public int SeatId { get; private set; } = -1;

        /// <summary>The seat's number is its place in the location's list, the same in every visitor's scene.</summary>
        public void SetId()
        {
            var location = GetComponentInParent<VSDK_Location>() ?? FindObjectOfType<VSDK_Location>();
            SeatId = location != null ? location.Seats.IndexOf(this) : -1;
        }
    }

    public abstract class VSDK_ZoneBase : MonoBehaviour
    {
        public ZoneSoundType ZoneSoundType = ZoneSoundType.Default;
        public bool IsIntranceZone;
    }

    public class VSDK_Stand : VSDK_ZoneBase
    {
        [Serializable]
        public class InteriorType
        {
            public string TypeName;
            public GameObject TypeObjectsRoot;
            public Component[] Galeries = new Component[0];
            public VSDK_Galery3D[] Podiums = new VSDK_Galery3D[0];
        }

        public Transform EnterPoint;
        public MeshRenderer[] Color1Renderer = new MeshRenderer[0];
        public MeshRenderer[] Color2Renderer = new MeshRenderer[0];
        public MeshRenderer[] Color3Renderer = new MeshRenderer[0];
        public Image Logo;
        public Image Mark;
        public Component[] Galeries = new Component[0];
        public VSDK_Galery3D[] Podiums = new VSDK_Galery3D[0];
        public InteriorType[] SupportedInteriorTypes = new InteriorType[0];
    }

    public class VSDK_ConferenceHall : VSDK_ZoneBase
    {
        public Transform EnterPoint;
        public GameObject ConferenseHallSceneVisitorBlocker;
        public Component GalerySlot1;
        public Component GalerySlot2;
        public Component GalerySlot3;
        public VSDK_Galery3D PodiumSlot;
    }

    /// <summary>A voice room inside a zone (its parent zone's stand or hall).</summary>
    public class VSDK_VoiceZone : MonoBehaviour
    {
        public string ZoneName;
        public string ZoneDescription;
        public GameObject ParentZone;
    }

    public class VSDK_InterestPoint : MonoBehaviour
    {
        public string Name;
        public Transform GuidePoint;
        public Transform[] VisitorsPoints = new Transform[0];
    }

    /// <summary>The place of a 3D podium: the size its model fits in and where its settings UI stands.</summary>
    public class VSDK_Galery3D : MonoBehaviour
    {
        public Vector3 Size = Vector3.one;
        public bool CustomDefaultScale;
        public float DefaultScaleMultiplayer = 1f;
        public Transform GaleryUI;
    }
}
