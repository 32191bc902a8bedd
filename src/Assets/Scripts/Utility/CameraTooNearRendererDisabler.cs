/*
 * Hides the visitor while the main camera is closer or farther than the working range from a point
 * 1.7 units above this object, and shows it again inside the range.
 */
using UnityEngine;

public class CameraTooNearRendererDisabler : MonoBehaviour
{
    public Visitor ControlableVisitor;
    public float MinCameraWorkingDistance = 1.5f;
    public float MaxCameraWorkingDistance = 100f;

    private Transform _cameraTransform;

    private float _minCameraWorkingDistanceSqr;
    private float _maxCameraWorkingDistanceSqr;
    void Start()
    {
        _cameraTransform = Camera.main.transform;
        // Squared limits let Update compare squared distances without a square root.
        _minCameraWorkingDistanceSqr = (MinCameraWorkingDistance*MinCameraWorkingDistance);
        _maxCameraWorkingDistanceSqr = (MaxCameraWorkingDistance*MaxCameraWorkingDistance);
    }

    void Update()
    {
        // This is a squared distance: for a camera 1 unit from the point it is 1, below the
        // default minimum of 2.25, so the visitor is hidden.
        float distance = (_cameraTransform.position - (transform.position + Vector3.up * 1.7f)).sqrMagnitude;
        if (distance < _minCameraWorkingDistanceSqr || distance > _maxCameraWorkingDistanceSqr)
        {
            // Visibility is only set when it must change, not every frame.
            if (ControlableVisitor.IsVisible)
            {
                 ControlableVisitor.SetVisiblity(false);
            }
        }
        else
        {
            if (!ControlableVisitor.IsVisible)
            {
                ControlableVisitor.SetVisiblity(true);
            }
        }
    }
}
