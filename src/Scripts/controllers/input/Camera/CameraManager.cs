/*
 * Base for components that control one camera. Subclasses enable or disable it, set its zoom, and
 * snap it to the target stored by Initialize.
 */
using Cinemachine;
using UnityEngine;

public abstract class CameraManager : MonoBehaviour
{
    protected Transform _cameraTarget;

    public abstract void SetActive(bool active);

    public abstract void ApplyZoom(float value);

    public abstract void ResetPosition();

    public virtual void Initialize(Transform cameraTarget)
    {
        _cameraTarget = cameraTarget;
    }
}
