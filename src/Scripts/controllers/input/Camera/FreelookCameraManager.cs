/*
 * Adapts a CinemachineFreeLook camera to the CameraManager interface: it follows a target, takes
 * look deltas, and zooms by scaling all three orbits. Awake stores the starting height and radius
 * of each orbit. Every zoom is then worked out against those stored values, not the current ones,
 * so repeated zooms don't compound. A zoom stops any running smoothing coroutine and starts a new
 * one from the orbits' current values. ResetPosition uses the last requested distance to put the
 * camera behind the target.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

[RequireComponent(typeof(CinemachineFreeLook))]
public class FreeLookCameraManager : CameraManager, AxisState.IInputAxisProvider
{
    [SerializeField, Range(0.01f, 1f)]
    private float _horizontalDeltaKoefficient = 0.1f;

    [SerializeField, Range(0.0001f, 0.1f)]
    private float _verticalDeltaKoefficient = 0.1f;

    [SerializeField]
    private CinemachineFreeLook _freelookCameraProperties;

    private CinemachineFreeLook.Orbit[] _originalOrbits;
    private float _currentDistance;

    private Coroutine _zoomRoutine;

    private void Awake()
    {
        _freelookCameraProperties = GetComponent<CinemachineFreeLook>();

        // Snapshot of each orbit's starting height and radius. Zoom targets are scaled from this
        // snapshot.
        _originalOrbits = new CinemachineFreeLook.Orbit[_freelookCameraProperties.m_Orbits.Length];

        for (int i = 0; i < _freelookCameraProperties.m_Orbits.Length; i++)
        {
            _originalOrbits[i].m_Height = _freelookCameraProperties.m_Orbits[i].m_Height;
            _originalOrbits[i].m_Radius = _freelookCameraProperties.m_Orbits[i].m_Radius;
        }

        // The middle orbit's radius is the reference distance for zoom and for ResetPosition.
        _currentDistance = _originalOrbits[1].m_Radius;
    }

    public override void Initialize(Transform cameraTarget)
    {
        base.Initialize(cameraTarget);

        _freelookCameraProperties.Follow = cameraTarget;
        _freelookCameraProperties.LookAt = cameraTarget;
    }

    public override void SetActive(bool active)
    {
        // The horizontal axis is recentred on both enable and disable.
        _freelookCameraProperties.m_XAxis.m_Recentering.RecenterNow();
        _freelookCameraProperties.enabled = active;
    }

    public void ApplyLookDirection(Vector2 delta)
    {
        _freelookCameraProperties.m_XAxis.Value += (delta.x * _horizontalDeltaKoefficient);
        // Vertical input is inverted, so moving the pointer up lowers the Y axis value.
        _freelookCameraProperties.m_YAxis.Value += (delta.y * (-1f) * _verticalDeltaKoefficient);
    }

    public float GetAxisValue(int axis)
    {
        // Returns zero for every axis, so Cinemachine reads no input through this provider; the
        // axes move only through ApplyLookDirection.
        return 0;
    }

    /// <summary>
    /// The value is an absolute camera distance, not a delta.
    /// </summary>
    public override void ApplyZoom(float value)
    {
        UpdateOrbit(value);
    }

    [ContextMenu("Reset")]
    public override void ResetPosition()
    {
        // Places the camera _currentDistance behind the target along its local back direction,
        // then sets the vertical axis to 0.65.
        Vector3 forwardDir = _cameraTarget.rotation * new Vector3(0, 0, -(_currentDistance));
        _freelookCameraProperties.ForceCameraPosition(_cameraTarget.position + forwardDir, _cameraTarget.rotation);
        _freelookCameraProperties.m_YAxis.Value = 0.65f;
    }

    private void UpdateOrbit(float distance)
    {
        // Example: with a reference radius of 4, distance 6 gives 1.5, and every orbit is scaled
        // to 1.5 times its stored height and radius.
        float zoomPercent = distance / _originalOrbits[1].m_Radius;

        if (_zoomRoutine != null)
        {
            StopCoroutine(_zoomRoutine);
            _zoomRoutine = null;
        }

        _zoomRoutine = StartCoroutine(SmoothUpdateOrbit(zoomPercent));

        _currentDistance = distance;
    }

    private IEnumerator SmoothUpdateOrbit(float zoomPercent)
    {
        // Smoothing counts frames, not time: 30 steps with t = (n + 1) / 30, so the target is
        // reached exactly on the 30th frame, whatever the frame rate.
        float frameCount = 0;
        float[] originalHeights = new float[3];
        float[] originalRadius = new float[3];

        float deltaTime = 1f / 30f;

        for (int i = 0; i < 3; i++)
        {
            // Starting values are read from the live orbits, so an interrupted zoom continues
            // smoothly from wherever the previous coroutine left them.
            originalHeights[i] = _freelookCameraProperties.m_Orbits[i].m_Height;
            originalRadius[i] = _freelookCameraProperties.m_Orbits[i].m_Radius;
        }

        while (frameCount < 30)
        {
            for (int i = 0; i < _freelookCameraProperties.m_Orbits.Length; i++)
            {
                _freelookCameraProperties.m_Orbits[i].m_Height = Mathf.Lerp(originalHeights[i], _originalOrbits[i].m_Height * zoomPercent, (frameCount + 1) * deltaTime);
                _freelookCameraProperties.m_Orbits[i].m_Radius = Mathf.Lerp(originalRadius[i], _originalOrbits[i].m_Radius * zoomPercent, (frameCount + 1) * deltaTime);
            }

            frameCount++;
            yield return new WaitForEndOfFrame();
        }
    }
}
