/*
 * Binds a Cinemachine virtual camera to a CameraTarget child of the local visitor and can snap the
 * camera back to it. UpdateCameraTransform only does work while the camera has no Follow target:
 * it finds or creates the child at the visitor's origin, follows it, and forces the camera onto
 * its pose. Once the camera is bound, later calls return without change.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

public class OperatorCameraMover : MonoBehaviour, ICameraMoveBehaviour
{
    [SerializeField] private CinemachineVirtualCamera _cinemachineCamera;
 
    private Transform _cameraTarget;

    public void UpdateCameraTransform()  
    {
        if (_cinemachineCamera.Follow == null)
        {
            var visitorTransform = Singleton<ExhibitionBehaviour>.Instance?.LocalVisitor?.transform;
            if (visitorTransform != null)
            {
                Transform camTargetTransform = visitorTransform.Find("CameraTarget");
                if (camTargetTransform == null)
                {
                    camTargetTransform = new GameObject("CameraTarget").transform;
                    camTargetTransform.parent = visitorTransform;
                    camTargetTransform.localRotation = Quaternion.identity;
                    camTargetTransform.localPosition = Vector3.zero;
                }
                _cameraTarget = camTargetTransform;
                _cinemachineCamera.Follow = camTargetTransform;                
                // Forcing the pose places the camera on the target at once instead of moving it
                // there from its previous position.
                _cinemachineCamera.ForceCameraPosition(camTargetTransform.position, camTargetTransform.rotation);
            }

            return;
        }
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    /// <summary>
    /// Requires UpdateCameraTransform to have bound _cameraTarget first.
    /// </summary>
    public void ResetCameraToHead()
    {
        _cinemachineCamera.ForceCameraPosition(_cameraTarget.position, _cameraTarget.rotation);
    }
}
