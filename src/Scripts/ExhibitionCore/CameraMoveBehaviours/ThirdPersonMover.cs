/*
 * Runs a Cinemachine third-person camera for the local visitor. It binds the follow target on
 * first use; on later UpdateCameraTransform calls it applies the stored pitch and zoom distance
 * and hides the visitor when the camera gets very close. OnMouseMove and OnMouseScroll only update
 * _verticalAngle and _nextDistance, which take effect on the next UpdateCameraTransform call. The
 * call that binds returns early, so pitch and distance are first applied on the following call.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

public class ThirdPersonCameraMover : MonoBehaviour, ICameraMoveBehaviour
{
    [SerializeField] private CinemachineVirtualCamera _cinemachineCamera;
    [SerializeField] private bool _invertY = true;
    [SerializeField] private float _vericalCameraRotateSpeed = 3.5f;
    [SerializeField] private float _cameraSpeed = 8;
    [SerializeField] private float _minZoomDistance = 1.5f;
    [SerializeField] private float _maxZoomDistance = 4;
    [SerializeField] private float _scrollSensivity = 5;

    /// <summary>
    /// Distance applied on the next update; it starts at 2.
    /// </summary>
    private float _nextDistance  = 2f;
    private float _verticalAngle = 0;
    private Transform _cameraTarget;
    private Cinemachine3rdPersonFollow followComponent;
    private Visitor _localVisitor;
    private ExhibitionDefaultInputStrategy _defaultInput;
    
    private void Start()
    {
        // Used to ignore scrolling while the pointer is over UI.
        _defaultInput = FindObjectOfType<ExhibitionDefaultInputStrategy>();
    }

    public void UpdateCameraTransform()  
    {
        if (_cinemachineCamera.Follow == null)
        {
            _localVisitor = Singleton<ExhibitionBehaviour>.Instance?.LocalVisitor;
            if (_localVisitor != null)
            {
                Transform camTargetTransform = _localVisitor.transform.Find("CameraTarget");
                if (camTargetTransform == null)
                {
                    camTargetTransform = (new GameObject("CameraTarget")).transform;
                    camTargetTransform.parent = _localVisitor.transform;
                    camTargetTransform.localRotation = Quaternion.identity;
                    // A newly created target sits 1.7 units above the visitor's origin, with no
                    // rotation.
                    camTargetTransform.localPosition = Vector3.up * 1.7f;
                }
                _cameraTarget = camTargetTransform;
                _cinemachineCamera.Follow = camTargetTransform;
                followComponent = _cinemachineCamera.GetCinemachineComponent<Cinemachine3rdPersonFollow>();
            }
            return;
        }

        // Only pitch is set here; the target keeps its yaw and roll.
        _cameraTarget.rotation = Quaternion.Euler(_verticalAngle, _cameraTarget.rotation.eulerAngles.y, _cameraTarget.rotation.eulerAngles.z);
        followComponent.CameraDistance = _nextDistance;
        
        // Within 0.25 units (0.0625 squared) the visitor is hidden, otherwise it is shown;
        // visibility changes only when it differs from the current state.
        if(Vector3.SqrMagnitude(_cinemachineCamera.transform.position - _cameraTarget.position) <= 0.25 * 0.25)
        {
            if(_localVisitor.IsVisible == true)
            {
                _localVisitor.SetVisiblity(false);
            }
        }
        else
        {
            if(_localVisitor.IsVisible == false)
            {
                _localVisitor.SetVisiblity(true);
            }
        }
    }
    
    public void OnMouseMove(Vector2 delta)
    {
        // Pitch is limited to −30..45 degrees and lerped with factor deltaTime × speed, as in the
        // first-person view.
        float tempVerticalAngle = _verticalAngle + delta.y * (_invertY ? -1 : 1);
        tempVerticalAngle = ClampAngle(tempVerticalAngle, -30, 45);
        _verticalAngle = Mathf.LerpAngle(_verticalAngle, tempVerticalAngle, Time.deltaTime * _vericalCameraRotateSpeed);
    }
    
    private float ClampAngle(float lfAngle, float lfMin, float lfMax)
    {
        if (lfAngle < -360)
        {
            lfAngle += 360;
        }
        if (lfAngle > 360)
        {
            lfAngle -= 360;
        }
        return Mathf.Clamp(lfAngle, lfMin, lfMax);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void OnMouseScroll(float scroll)
    {
        // Ignored until binding has found the follow component, and while the pointer is over UI.
        if (followComponent) 
        {
            if(_defaultInput.IsPointerOnUI)
            {
               return;
            }

            // New distance is current plus scroll × sensitivity, clamped to [1.5, 4] by default;
            // for example, distance 2 with scroll 0.2 gives 3, and with scroll 1 gives 7, clamped
            // to 4.
            scroll *= _scrollSensivity;
            float newDistance = followComponent.CameraDistance + scroll;
            if (newDistance < _minZoomDistance)
                newDistance = _minZoomDistance;
            if (newDistance > _maxZoomDistance)
                newDistance = _maxZoomDistance;

            _nextDistance = newDistance;
        }
    }

    /// <summary>
    /// Requires a target bound by UpdateCameraTransform.
    /// </summary>
    public void ResetCameraToHead()
    {
        _cinemachineCamera.ForceCameraPosition(_cameraTarget.position, _cameraTarget.rotation);
    }
}
