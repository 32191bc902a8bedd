/*
 * Controls a Cinemachine virtual camera that follows a target through its third-person follow
 * component. Zoom sets the follow distance directly.
 */
using Cinemachine;
using UnityEngine;

[RequireComponent(typeof(CinemachineVirtualCamera))]
public class VirtualCameraManager : CameraManager
{

    private CinemachineVirtualCamera _virtualCameraProperties;
    private Cinemachine3rdPersonFollow _followComponent;

    private void Awake()
    {
        // Components are cached in Awake, so Initialize and ApplyZoom rely on Awake having run.
        // _followComponent comes from the camera's configured body component.
        _virtualCameraProperties = GetComponent<CinemachineVirtualCamera>();

        _followComponent = _virtualCameraProperties.GetCinemachineComponent<Cinemachine3rdPersonFollow>();
    }

    public override void Initialize(Transform cameraTarget)
    {
        base.Initialize(cameraTarget);

        _virtualCameraProperties.Follow = cameraTarget;
    }

    public override void SetActive(bool active)
    {
        // Only the camera component is toggled, not the GameObject, unlike the FreeLook mover.
        _virtualCameraProperties.enabled = active;
    }

    public override void ApplyZoom(float value) {
        // The value is an absolute distance, not a delta.
        _followComponent.CameraDistance = value;
    }

    public override void ResetPosition()
    {
        _virtualCameraProperties.ForceCameraPosition(_cameraTarget.position, _cameraTarget.rotation);
    }
}
