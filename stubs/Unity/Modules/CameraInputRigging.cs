// Stand-ins for Cinemachine 2 (virtual and free-look cameras, AxisState, CinemachineBrain: plain holders that place the
// camera transform at what they follow), UnityEngine.InputSystem (PlayerInput with its action map, CallbackContexts the
// host builds with a phase and a value) and UnityEngine.Animations.Rigging (rig components as holders).
using System;
using UnityEngine;

namespace Cinemachine
{
    /// <summary>Puts its camera where the live virtual camera (enabled, active, of the highest priority) stands.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
        void LateUpdate()
        {
            CinemachineVirtualCameraBase live = null;
            foreach (var camera in FindObjectsOfType<CinemachineVirtualCameraBase>())
                if (camera.isActiveAndEnabled && (live == null || camera.m_Priority >= live.m_Priority)) live = camera;
            if (live == null) return;
            // The camera jumps straight to the live camera's pose each frame, while Cinemachine's
            // brain blends between cameras by default.
            live.UpdatePose();
            transform.position = live.transform.position;
            transform.rotation = live.transform.rotation;
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public int m_Priority = 10;
        public virtual Transform Follow { get; set; }
        public virtual Transform LookAt { get; set; }
        /// <summary>Follows its target, as its body places it.</summary>
        internal virtual void UpdatePose() { }
        public virtual void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            transform.position = pos;
            transform.rotation = rot;
        }
    }

    public class CinemachineComponentBase : MonoBehaviour { }

    public class Cinemachine3rdPersonFollow : CinemachineComponentBase
    {
        public float CameraDistance = 2f;
        public Vector3 ShoulderOffset;
        public float VerticalArmLength;
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        [SerializeField] Transform m_Follow;
        [SerializeField] Transform m_LookAt;
        public override Transform Follow { get => m_Follow; set => m_Follow = value; }
        public override Transform LookAt { get => m_LookAt; set => m_LookAt = value; }
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);
        internal override void UpdatePose()
        {
            if (m_Follow == null) return;
            var body = GetCinemachineComponent<Cinemachine3rdPersonFollow>();
            transform.rotation = m_Follow.rotation;
            // VerticalArmLength is ignored, and there is no damping or collision handling, unlike
            // Cinemachine's third-person body.
            transform.position = m_Follow.position + (body == null ? Vector3.zero : m_Follow.rotation * (body.ShoulderOffset + Vector3.back * body.CameraDistance));
        }
    }

    [Serializable]
    public struct AxisState
    {
        public interface IInputAxisProvider { float GetAxisValue(int axis); }

        [Serializable]
        public struct Recentering
        {
            public bool m_enabled;
            public bool Requested { get; internal set; }
            /// <summary>
            /// The free-look camera serves the request at its next pose update, ignoring m_enabled
            /// and any recentering time.
            /// </summary>
            public void RecenterNow() => Requested = true;
        }

        /// <summary>
        /// Nothing here moves Value by input at m_MaxSpeed or keeps it within m_MinValue and
        /// m_MaxValue, as Cinemachine's AxisState update does.
        /// </summary>
        public float Value;
        public float m_MaxSpeed;
        public float m_MinValue;
        public float m_MaxValue;
        public Recentering m_Recentering;
    }

    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        [Serializable]
        public struct Orbit
        {
            public float m_Height;
            public float m_Radius;
            public Orbit(float h, float r) { m_Height = h; m_Radius = r; }
        }

        [SerializeField] Transform m_Follow;
        [SerializeField] Transform m_LookAt;
        public Orbit[] m_Orbits = { new Orbit(4.5f, 1.75f), new Orbit(2.5f, 3f), new Orbit(0.4f, 1.3f) };
        public AxisState m_XAxis;
        public AxisState m_YAxis = new AxisState { Value = 0.5f, m_MaxValue = 1f };
        public override Transform Follow { get => m_Follow; set => m_Follow = value; }
        public override Transform LookAt { get => m_LookAt; set => m_LookAt = value; }
        /// <summary>
        /// On the middle orbit at the X axis's heading around what it follows (in the world's frame: the target's turning
        /// does not turn it; a recentering puts it behind the target), looking at its target.
        /// </summary>
        internal override void UpdatePose()
        {
            if (m_Follow == null) return;
            if (m_XAxis.m_Recentering.Requested)
            {
                m_XAxis.Value = m_Follow.eulerAngles.y;
                m_XAxis.m_Recentering.Requested = false;
            }
            // Only the middle orbit is used and m_YAxis is ignored, while Cinemachine blends the
            // three orbits by the Y axis value.
            transform.position = m_Follow.position + Quaternion.Euler(0, m_XAxis.Value, 0) * new Vector3(0, m_Orbits[1].m_Height, -m_Orbits[1].m_Radius);
            if (m_LookAt != null) transform.rotation = Quaternion.LookRotation(m_LookAt.position - transform.position);
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled = 0, Waiting = 1, Started = 2, Performed = 3, Canceled = 4 }

    public sealed class InputActionMap
    {
        public InputActionMap(string name) { this.name = name; }
        public string name { get; }
    }

    public sealed class InputAction
    {
        public InputAction(string name) { this.name = name; }
        public string name { get; }

        public struct CallbackContext
        {
            readonly object _value;
            internal CallbackContext(InputAction action, InputActionPhase phase, object value) { this.action = action; this.phase = phase; _value = value; }
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            /// <summary>
            /// A value of another type gives default here, where the Input System throws.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct => _value is TValue v ? v : default;
            public bool ReadValueAsButton() => _value is bool b ? b : _value is float f && f > 0.5f;
        }

        /// <summary>The host's way to build what a device would send (the start's typed input and the tests).</summary>
        public static CallbackContext Context<TValue>(string actionName, InputActionPhase phase, TValue value) where TValue : struct =>
            new CallbackContext(new InputAction(actionName), phase, value);
    }

    public class PlayerInput : MonoBehaviour
    {
        public string defaultActionMap = "";
        InputActionMap _current;
        public InputActionMap currentActionMap { get => _current ??= new InputActionMap(defaultActionMap); set => _current = value; }
        public void SwitchCurrentActionMap(string mapNameOrId) => _current = new InputActionMap(mapNameOrId);
    }
}

namespace UnityEngine.Animations.Rigging
{
    public interface IRigConstraint { }

    public class Rig : MonoBehaviour
    {
        public float weight = 1f;
    }

    [Serializable]
    public class RigLayer
    {
        public Rig rig;
        public bool active;
        public RigLayer(Rig rig, bool active = true) { this.rig = rig; this.active = active; }
    }

    public class RigBuilder : MonoBehaviour
    {
        public System.Collections.Generic.List<RigLayer> layers = new System.Collections.Generic.List<RigLayer>();
        /// <summary>
        /// Does nothing here, so layers, weights and constraints never change a pose, while
        /// Animation Rigging builds the rig's playable graph.
        /// </summary>
        public void Build() { }
    }

    [Serializable]
    public struct MultiParentConstraintData
    {
        public Transform constrainedObject;
    }

    public class MultiParentConstraint : MonoBehaviour, IRigConstraint
    {
        MultiParentConstraintData m_Data;
        public ref MultiParentConstraintData data => ref m_Data;
    }

    [Serializable]
    public struct TwoBoneIKConstraintData
    {
        public Transform root;
        public Transform mid;
        public Transform tip;
        public Transform target;
        public Transform hint;
    }

    public class TwoBoneIKConstraint : MonoBehaviour, IRigConstraint
    {
        TwoBoneIKConstraintData m_Data;
        public ref TwoBoneIKConstraintData data => ref m_Data;
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public string url = "";
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only the flag changes: no media is loaded from url and nothing plays, unlike Unity's
        /// VideoPlayer.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
