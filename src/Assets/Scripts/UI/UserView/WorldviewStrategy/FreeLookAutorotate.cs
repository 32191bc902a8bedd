/*
 * Drives a third-person free-look view in which movement is relative to the main camera and the
 * owner turns to face its movement direction. Look input goes straight to the
 * FreeLookCameraManager. Movement and boost are recorded and then applied in OnFrameUpdate through
 * OwnerMoveBehaviour. While the owner sits, frame updates do nothing, and directional input or
 * jump stands it up.
 */
using UnityEngine;

public class FreeLookAutorotate : WorldviewStrategy
{
    [SerializeField] protected float _boostMultiplayer = 3f;

    private Vector3 _currentInputDirection = Vector3.zero;
    private bool _boostEnabled;
    private float _accelerationPercent;
    private FreeLookCameraManager _freeLookCameraManager;
    protected ISitable _targetOwnerAsSitable;
    protected override void ResetParameters()
    {
        // Cached cast of the base camera manager; look input is sent to it.
        this._freeLookCameraManager = this._cameraManager as FreeLookCameraManager;
        this._currentInputDirection = Vector3.zero;
        this._boostEnabled = false;
        this._accelerationPercent = 0f;
        this._targetOwnerAsSitable = _cameraTargetOwner as ISitable;
    }

    public override void OnFrameUpdate()
    {
        // While seated there is no movement, turning or acceleration ramp, so acceleration stays
        // at its last value.
        if (_targetOwnerAsSitable.IsSitting)
        {
            return;
        }

        if (_boostEnabled)
        {
            this._accelerationPercent += Time.deltaTime * this._boostMultiplayer;
            if (this._accelerationPercent > 1)
            {
                this._accelerationPercent = 1;
            }
        }
        else
        {
            this._accelerationPercent -= Time.deltaTime * this._boostMultiplayer;
            if (this._accelerationPercent < 0)
            {
                this._accelerationPercent = 0;
            }
        }
        // Input is read relative to the main camera's orientation.
        var moveDir = Camera.main.transform.TransformDirection(this._currentInputDirection);
        // The owner-local input given to ApplyMove is always straight ahead (0,0,1) when there is
        // any input, because the owner is turned to face moveDir instead of strafing.
        int moveDirMul = this._currentInputDirection == Vector3.zero ? 0 : 1;
        _cameraTargetOwner.OwnerMoveBehaviour.ApplyMove(moveDir, new Vector3(0,0,moveDirMul) ,this._accelerationPercent);


        float moveDirAngle = 0;
        if (this._currentInputDirection != Vector3.zero) 
        {
            // The turn is the yaw of the movement direction minus the owner's yaw; for example, a
            // camera facing yaw 90 with forward input and the owner at yaw 30 gives 60. Without
            // input the turn is zero.
            moveDirAngle = Quaternion.LookRotation(moveDir.normalized, _cameraTargetOwner.Owner.up).eulerAngles.y - this._cameraTargetOwner.Owner.eulerAngles.y;
        }
        
        _cameraTargetOwner.OwnerMoveBehaviour.ApplyTurn(Quaternion.Euler(0,moveDirAngle ,0));
    }
    
    public override void ApplyHorizontalDirectionChange(Vector2 direction)
    {
        this._currentInputDirection = new Vector3(direction.x, 0, direction.y);
        if (this._targetOwnerAsSitable.IsSitting && direction != Vector2.zero)
        {
            this._targetOwnerAsSitable.StandUp();
        }
    }

    public override void ApplyLookChange(Vector2 value)
    {
        _freeLookCameraManager.ApplyLookDirection(value);
    }

    public override void ApplyBoostChange(bool enabled)
    {
        this._boostEnabled = enabled;
    }

    public override void ApplyJump()
    {
        if (this._targetOwnerAsSitable.IsSitting)
        {
            this._targetOwnerAsSitable.StandUp();
        }
        else
        {
            _cameraTargetOwner.OwnerMoveBehaviour.ApplyJump();    
        }        
    }
}
