/*
 * Drives a Cinemachine FreeLook camera for the local visitor. It attaches the camera to a child
 * transform of the visitor, zooms by scaling every orbit, and can snap the camera back to that
 * target. Start records each orbit's height and radius once, and OnZoom rescales those recorded
 * values by a clamped factor, so repeated zooms never compound. ResetCameraToHead reads
 * _cameraTarget, so UpdateCameraTransform must have found a target first.
 */
using Cinemachine;
using UnityEngine;

public class FreeLookCameraMover : MonoBehaviour, ICameraMoveBehaviour
{
    [SerializeField]
    private float _scrollSensivity = 0.25f;

    [SerializeField]
    private float _zoomMin = 0.5f;

    [SerializeField]
    private float _zoomMax = 4f;

    [SerializeField]
    private CinemachineFreeLook _cameraProperties;

    private Transform _cameraTarget;
    /// <summary>
    /// Zoom factor applied to the recorded orbits. A value of 1 keeps the inspector sizes, and
    /// OnZoom keeps it between _zoomMin and _zoomMax.
    /// </summary>
    private float _zoom = 1f;

    private CinemachineFreeLook.Orbit[] originalOrbits;

    public void OnZoom(float zoomDelta)
    {
        // Example: with sensitivity 0.25, a delta of 2 raises zoom from 1 to 1.5. A delta of 20
        // would give 6, which the clamp cuts to 4.
        _zoom += zoomDelta * _scrollSensivity;
        _zoom = Mathf.Clamp(_zoom, _zoomMin, _zoomMax);
        UpdateOrbit(_zoom);
    }

    public void ResetCameraToHead()
    {
        _cameraProperties.ForceCameraPosition(_cameraTarget.position, _cameraTarget.rotation);
    }

    public void UpdateCameraTransform()
    {
        // Binding happens only while Follow is unset, so later calls leave an existing binding
        // alone. With no local visitor yet, nothing changes and the call can simply be repeated.
        if (_cameraProperties.Follow == null)
        {
            var visitor = ExhibitionBehaviour.Instance?.LocalVisitor;

            if (visitor != null)
            {
                var target = visitor.transform.Find("CameraTarget");

                if (target == null)
                {
                    // Creates the target 1.7 units above the visitor's origin, parented to the
                    // visitor so it moves with it.
                    target = new GameObject("CameraTarget").transform;
                    target.parent = visitor.transform;
                    target.localRotation = Quaternion.identity;
                    target.localPosition = new Vector3(0f, 1.7f, 0f);
                }

                _cameraProperties.Follow = target;
                _cameraProperties.LookAt = target;
                _cameraTarget = target;
            }
        }
    }

    public void SetActive(bool active) {
        gameObject.SetActive(active);
    }

    private void Start()
    {
        // Only height and radius are copied, because UpdateOrbit needs just these base values.
        // OnZoom relies on Start having filled this array.
        originalOrbits = new CinemachineFreeLook.Orbit[_cameraProperties.m_Orbits.Length];

        for (int i = 0; i < _cameraProperties.m_Orbits.Length; i++)
        {
            originalOrbits[i].m_Height = _cameraProperties.m_Orbits[i].m_Height;
            originalOrbits[i].m_Radius = _cameraProperties.m_Orbits[i].m_Radius;
        }
    }

    private void UpdateOrbit(float zoomPercent)
    {
        for (int i = 0; i < _cameraProperties.m_Orbits.Length; i++)
        {
            // Scales from the recorded originals rather than the current values, so a factor of 2
            // always gives twice the inspector height and radius, whatever earlier zooms did.
            _cameraProperties.m_Orbits[i].m_Height = originalOrbits[i].m_Height * zoomPercent;
            _cameraProperties.m_Orbits[i].m_Radius = originalOrbits[i].m_Radius * zoomPercent;
        }
    }
}
