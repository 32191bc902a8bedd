/*
 * Operator-style control that starts from the main camera's current pose and moves relative to the
 * camera target's own orientation instead of the owner's.
 */
using UnityEngine;

public class PhotoModeWorldview : OperatorWorldview
{
    protected override void ResetParameters()
    {
        base.ResetParameters();
        // After the base reset, the target is snapped to the main camera's rotation and position
        // so that entering photo mode does not make the view jump.
        this._cameraTargetOwner.CameraTarget.rotation = Camera.main.transform.rotation;
        this._cameraTargetOwner.CameraTarget.position = Camera.main.transform.position;
    }

    public override void OnFrameUpdate()
    {
        if (_boostEnabled)
        {
            this._accelerationPercent +=  Time.deltaTime * this._boostMultiplayer;
            if (this._accelerationPercent > 1)
            {
                this._accelerationPercent = 1;
            }
        }
        else
        {
            this._accelerationPercent -=  Time.deltaTime * this._boostMultiplayer;
            if (this._accelerationPercent < 0)
            {
                this._accelerationPercent = 0;
            }
        }
        // Movement is oriented by the camera target instead of the owner, so forward follows the
        // target's facing.
        var moveDir = _cameraTargetOwner.CameraTarget.TransformDirection(this._currentInputDirection);  
        _cameraTargetOwner.OwnerMoveBehaviour.ApplyMove(moveDir,this._currentInputDirection, this._accelerationPercent);
        _cameraTargetOwner.OwnerMoveBehaviour.ApplyTurn(Quaternion.Euler(this._accumulatedVerticalAngleDelta, this._accumulatedHorizontalAngleDelta, 0f));
        this._accumulatedHorizontalAngleDelta = 0;
        this._accumulatedVerticalAngleDelta = 0;
    }
}
