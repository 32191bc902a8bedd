/*
 * Builds the ExpoHall location in code. It makes a floor collider, a respawn point at the origin,
 * two stands and a conference hall in a row at z = 15, and a meeting-room voice zone in the first
 * stand. It adds two interest points, two hall seats, a gift and one global screen. The helpers
 * below give each zone a trigger box, an enter point and its gallery and podium anchors, and Build
 * stores every piece in the matching VSDK_Location list.
 */
using System.Collections.Generic;
using LanrolinSDK;
using UnityEngine;
using static LanrolinPlayer.SceneKit;

namespace LanrolinPlayer
{
    /// <summary>
    /// The location bundle "ExpoHall" (the Addressables key its cloud data gives): a VSDK_Location with the layout the
    /// bundle would hold: two stands and a conference hall, a respawn point, interest points, seats, a meeting room and
    /// a global screen.
    /// </summary>
    public static class LocationScene
    {
        public const string Name = "ExpoHall";

        public static void Build()
        {
            var location = Add<VSDK_Location>(Name);
            Transform root = location.transform;

            var floor = Object("Floor", root);
            floor.layer = LayerMask.NameToLayer("Floor");
            var floorBox = floor.AddComponent<BoxCollider>();
            // The 100 × 1 × 100 box centred half a metre down has its top face at y = 0, the
            // height the points below stand on.
            floorBox.size = new Vector3(100, 1, 100);
            floorBox.center = new Vector3(0, -0.5f, 0);

            var respawn = Object("Respawn", root).transform;
            respawn.position = Vector3.zero;
            location.RespawnPoints = new List<Transform> { respawn };

            // Zones sit 15 m apart at x = -15, 0 and 15; with 10 m wide triggers this leaves 5 m
            // gaps between them.
            var armour = Stand("Stand1", root, new Vector3(-15, 0, 15));
            var sky = Stand("Stand2", root, new Vector3(0, 0, 15));
            var hall = Hall("ConferenceHall", root, new Vector3(15, 0, 15));
            location.StandPoints = new List<VSDK_ZoneBase> { armour, sky, hall };

            var meetingRoom = Add<VSDK_VoiceZone>("MeetingRoom", armour.transform);
            // Local (3, 0, 3) in Stand1 is world (-12, 0, 18). Its 3 m trigger spans local x and z
            // 1.5 to 4.5, inside the stand's ±5 m trigger.
            meetingRoom.transform.localPosition = new Vector3(3, 0, 3);
            Trigger(meetingRoom.gameObject, new Vector3(3, 3, 3));
            meetingRoom.ZoneName = "MeetingRoom";
            meetingRoom.ZoneDescription = "The stand's meeting room";
            meetingRoom.ParentZone = armour.gameObject;

            // The Hall point at z = 8 stands 2 m in front of the conference hall's trigger, which
            // spans z 10 to 20.
            location.InterestPoints = new List<VSDK_InterestPoint> { InterestPoint("Entrance", root, new Vector3(0, 0, 2)), InterestPoint("Hall", root, new Vector3(15, 0, 8)) };

            location.Seats = new List<VSDK_Seat>();
            for (int i = 0; i < 2; i++)
            {
                var seat = Add<VSDK_Seat>($"Seat{i + 1}", hall.transform);
                // i = 0 gives x = -1 and i = 1 gives x = 1: two seats 2 m apart at local z = 2 in
                // the hall.
                seat.transform.localPosition = new Vector3(-1 + 2 * i, 0, 2);
                location.Seats.Add(seat);
            }

            var gift = Add<Gifter>("Gift", root);
            gift.transform.position = new Vector3(3, 0, 3);
            // A new BoxCollider has size 1, so centring it 0.5 up makes the box span y 0 to 1
            // above the gift's origin.
            gift.gameObject.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
            gift.Hide("_boom");

            var screen = Add<VSDK_GlobalScreen>("GlobalScreen", root);
            screen.transform.position = new Vector3(0, 5, 30);
            screen.ConflictObjects = new[] { Object("Poster", root) };
            // The screen is stored as holder "Main", then one slot, then one screen; the poster is
            // listed as the screen's conflict object.
            var slot = new VSDK_GlobalScreensSlot();
            slot.Screens.Add(screen);
            var holder = new VSDK_GlobalScreensHolder { PositionTypeName = "Main" };
            holder.Slots.Add(slot);
            location.GlobalScreens = new List<VSDK_GlobalScreensHolder> { holder };
        }

        /// <summary>
        /// Adds a trigger box that sits on the object's origin instead of being centred on it: a
        /// size of (10, 4, 10) spans y 0 to 4. Being a trigger, it reports entry without blocking
        /// movement.
        /// </summary>
        static void Trigger(GameObject go, Vector3 size)
        {
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = size;
            box.center = new Vector3(0, size.y / 2, 0);
        }

        static VSDK_Stand Stand(string name, Transform root, Vector3 position)
        {
            var stand = Add<VSDK_Stand>(name, root);
            stand.transform.position = position;
            Trigger(stand.gameObject, new Vector3(10, 4, 10));
            // The enter point is 4 m toward -z, inside the 5 m half-width of the stand's trigger.
            stand.EnterPoint.localPosition = new Vector3(0, 0, -4);
            stand.Color1Renderer = new[] { Add<MeshRenderer>("Walls", stand.transform) };
            stand.Color2Renderer = new[] { Add<MeshRenderer>("Floor", stand.transform) };
            stand.Color3Renderer = new[] { Add<MeshRenderer>("Roof", stand.transform) };
            var galery = Object("Galery1", stand.transform).transform;
            galery.localPosition = new Vector3(0, 1.5f, 4);
            stand.Galeries = new Component[] { galery };
            stand.Podiums = new[] { Podium("Podium1", stand.transform, new Vector3(2, 0, 0)) };
            var interior = Object("InteriorA", stand.transform);
            var interiorGalery = Object("Galery2", interior.transform).transform;
            interiorGalery.localPosition = new Vector3(-3, 1.5f, 4);
            stand.SupportedInteriorTypes = new[]
            {
                new VSDK_Stand.InteriorType
                {
                    TypeName = "StandTypeA", TypeObjectsRoot = interior, Galeries = new Component[] { interiorGalery },
                    Podiums = new[] { Podium("Podium2", interior.transform, new Vector3(-2, 0, 0)) }
                }
            };
            return stand;
        }

        static VSDK_ConferenceHall Hall(string name, Transform root, Vector3 position)
        {
            var hall = Add<VSDK_ConferenceHall>(name, root);
            hall.transform.position = position;
            Trigger(hall.gameObject, new Vector3(10, 4, 10));
            hall.EnterPoint.localPosition = new Vector3(0, 0, -4);
            hall.GalerySlot1 = Object("GalerySlot1", hall.transform).transform;
            hall.GalerySlot2 = Object("GalerySlot2", hall.transform).transform;
            hall.GalerySlot3 = Object("GalerySlot3", hall.transform).transform;
            hall.PodiumSlot = Podium("PodiumSlot", hall.transform, new Vector3(0, 0, 3));
            return hall;
        }

        /// <summary>
        /// Makes a 2 m gallery box. Its UI anchor at local (0, 1, -1) sits at mid-height on the -z
        /// face, since the half-size is 1 m.
        /// </summary>
        static VSDK_Galery3D Podium(string name, Transform parent, Vector3 position)
        {
            var podium = Add<VSDK_Galery3D>(name, parent);
            podium.transform.localPosition = position;
            podium.Size = new Vector3(2, 2, 2);
            podium.GaleryUI.localPosition = new Vector3(0, 1, -1);
            return podium;
        }

        static VSDK_InterestPoint InterestPoint(string name, Transform root, Vector3 position)
        {
            var point = Add<VSDK_InterestPoint>(name, root);
            point.transform.position = position;
            point.Name = name;
            point.GuidePoint.localPosition = Vector3.zero;
            // Each interest point gets two visitor places, 1 m to either side and 1 m toward -z of
            // the point.
            point.VisitorsPoints = new[] { Object("Place1", point.transform).transform, Object("Place2", point.transform).transform };
            point.VisitorsPoints[0].localPosition = new Vector3(-1, 0, -1);
            point.VisitorsPoints[1].localPosition = new Vector3(1, 0, -1);
            return point;
        }
    }
}
