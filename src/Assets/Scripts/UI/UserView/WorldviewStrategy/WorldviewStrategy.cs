/*
 * Base for Unity components that each represent one worldview, linking a serialized camera manager
 * to a camera target owner. Initialize must run first, because every other member dereferences the
 * stored owner. Activation resets the target and the subclass parameters, tells the owner the new
 * worldview, and repositions the camera before enabling it. Input handling is left to subclasses.
 */
using UnityEngine;

public abstract class WorldviewStrategy : MonoBehaviour
{
    [SerializeField] private EWorldviewType _worldview;

    [SerializeField] protected CameraManager _cameraManager;

    protected ICameraTargetOwner _cameraTargetOwner;

    public EWorldviewType RepresentedWorldview => _worldview;

    public virtual void Initialize(ICameraTargetOwner cameraTargetOwner)
    {
        _cameraTargetOwner = cameraTargetOwner;
        // The owner is stored first because the camera manager is initialized from that owner's
        // CameraTarget.
        this._cameraManager.Initialize(this._cameraTargetOwner.CameraTarget);
    }

    public virtual void SetActiveStrategyBehaviour(bool active)
    {
        if (active)
        {
            this._cameraTargetOwner.ResetCameraTarget();
            this.ResetParameters();
            this._cameraTargetOwner.OnWorldviewChanged(this._worldview);
            this._cameraManager.ResetPosition();
        }
        // When deactivating, no reset runs and the camera is only disabled.
        this._cameraManager.SetActive(active);
    }
    protected abstract void ResetParameters();
    public abstract void ApplyHorizontalDirectionChange(Vector2 direction);
    public abstract void ApplyLookChange(Vector2 value);
    public abstract void ApplyBoostChange(bool enabled);
    public abstract void ApplyJump();

    public abstract void OnFrameUpdate();

    public virtual void ApplyVerticalDirectionChange(float direction)
    {
    }

    public virtual void ApplyZoom(float value)
    {
        this._cameraTargetOwner.ApplyZoom(value);
        this._cameraManager.ApplyZoom(value);
    }

    public void ResetView()
    {
        this._cameraTargetOwner.ResetCameraTarget();
        this._cameraManager.ResetPosition();
    }

}
