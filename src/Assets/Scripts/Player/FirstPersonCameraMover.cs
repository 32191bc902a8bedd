/*
 * Drives a Cinemachine first-person camera. Until the camera has a Follow target, each
 * UpdateCameraTransform looks for the local visitor, attaches a CameraTarget child to it and snaps
 * the camera there. After that, each call writes the pitch accumulated by OnMouseMove into the
 * target while keeping its yaw and roll.
 */
using Cinemachine;
using UnityEngine;

public class FirstPersonCameraMover : MonoBehaviour, ICameraMoveBehaviour
{
    [SerializeField]
    private CinemachineVirtualCamera _cinemachineCamera;
    [SerializeField]
    private bool _invertY = true;
    [SerializeField]
    private float _vericalCameraRotateSpeed = 3.5f;
    private float _verticalAngle;
    private Transform _cameraTarget;
    private Visitor _localVisitor;

    public void UpdateCameraTransform()
    {
        if (_cinemachineCamera.Follow == null)
        {
            _localVisitor = ExhibitionBehaviour.Instance?.LocalVisitor;
            if (_localVisitor != null)
            {
                var cameraTarget = _localVisitor.transform.Find("CameraTarget");
                if (cameraTarget == null)
                {
                    cameraTarget = new GameObject("CameraTarget").transform;
                    cameraTarget.parent = _localVisitor.transform;
                    cameraTarget.localRotation = Quaternion.identity;
                    // The target is created 1.7 units above the visitor's origin only when the
                    // visitor has no CameraTarget child.
                    cameraTarget.localPosition = Vector3.up * 1.7f;
                }
                _cameraTarget = cameraTarget;
                _cinemachineCamera.Follow = cameraTarget;
                _cinemachineCamera.ForceCameraPosition(cameraTarget.position, cameraTarget.rotation);
            }
        }
        else
        {
            _cameraTarget.rotation = Quaternion.Euler(_verticalAngle, _cameraTarget.rotation.eulerAngles.y,
                       _cameraTarget.rotation.eulerAngles.z);
        }
    }

    public void OnMouseMove(Vector2 delta)
    {
        // Example: with _verticalAngle 0, delta.y 10 and _invertY set, the target is -10. At
        // deltaTime 0.02 and speed 3.5 the lerp factor is 0.07, so the angle becomes -0.7. The
        // result then stays within -40..45.
        var targetAngle = _verticalAngle + delta.y * (_invertY ? -1 : 1);
        targetAngle = ClampAngle(targetAngle, -40.0f, 45.0f);
        _verticalAngle = Mathf.LerpAngle(_verticalAngle, targetAngle, Time.deltaTime * _vericalCameraRotateSpeed);
    }

    private float ClampAngle(float lfAngle, float lfMin, float lfMax)
    {
        if (lfAngle < -360)
            lfAngle += 360;
        if (lfAngle > 360)
            lfAngle -= 360;
        return Mathf.Clamp(lfAngle, lfMin, lfMax);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void ResetCameraToHead()
    {
        // Needs _cameraTarget, which is set only after UpdateCameraTransform has found the local
        // visitor.
        _cinemachineCamera.ForceCameraPosition(_cameraTarget.position, _cameraTarget.rotation);
    }

}
