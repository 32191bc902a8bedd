/*
 * Extends the first-person strategy into free-flying operator control, where look input turns the
 * owner in both pitch and yaw and vertical input adds up/down movement. Unlike its base, it
 * ignores sitting and uses raw, unsmoothed look deltas. Both accumulated deltas are applied as one
 * turn per frame and then cleared.
 */
using UnityEngine;

public class OperatorWorldview : FirstPersonWorldview
{
    /// <summary>
    /// Pitch input gathered since the last frame, the counterpart of the inherited yaw accumulator.
    /// </summary>
    protected float _accumulatedVerticalAngleDelta = 0;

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
        var moveDir = _cameraTargetOwner.Owner.TransformDirection(this._currentInputDirection);  
        _cameraTargetOwner.OwnerMoveBehaviour.ApplyMove(moveDir,this._currentInputDirection, this._accelerationPercent);
        // Both accumulated angles are applied to the owner in one rotation, then cleared so each
        // delta counts once.
        _cameraTargetOwner.OwnerMoveBehaviour.ApplyTurn(Quaternion.Euler(this._accumulatedVerticalAngleDelta, this._accumulatedHorizontalAngleDelta, 0f));
        this._accumulatedHorizontalAngleDelta = 0;
        this._accumulatedVerticalAngleDelta = 0;
    }

    public override void ApplyLookChange(Vector2 value)
    {
        // Deltas are summed without lerp and kept within ±360 by ClampAngle.
        var tempVerticalAngle = this._accumulatedVerticalAngleDelta + value.y * (this._invertY ? -1 : 1);
        this._accumulatedVerticalAngleDelta = ClampAngle(tempVerticalAngle, -360, 360);
        var accumulatedHorizontalTempAngle = this._accumulatedHorizontalAngleDelta + value.x;
        this._accumulatedHorizontalAngleDelta = ClampAngle(accumulatedHorizontalTempAngle, -360, 360);
    }

    public override void ApplyVerticalDirectionChange(float direction)
    {
        // Only y changes, so vertical and horizontal input can be held together;
        // ApplyHorizontalDirectionChange likewise keeps y.
        this._currentInputDirection = new Vector3(this._currentInputDirection.x, direction, this._currentInputDirection.z);
    }

    public override void ApplyHorizontalDirectionChange(Vector2 direction)
    {
        this._currentInputDirection = new Vector3(direction.x, this._currentInputDirection.y, direction.y);
    }
}
