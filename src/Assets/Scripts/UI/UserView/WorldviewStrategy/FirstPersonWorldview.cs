/*
 * Drives a first-person view of the observed owner. Look input pitches the camera target and yaws
 * either the owner or, while the owner sits, the camera target alone. Input methods only record
 * state. OnFrameUpdate consumes that state each frame: it ramps a 0–1 acceleration toward the
 * boost state, moves and turns the owner through OwnerMoveBehaviour, and clears the yaw gathered
 * since the previous frame. Directional input or jump while seated calls StandUp.
 */
using UnityEngine;
public class FirstPersonWorldview : WorldviewStrategy
    {
        [SerializeField] protected float _verticalRotateSpeed = 3.5f;
        [SerializeField] protected float _horizontalRotateSpeed = 3.5f;
        /// <summary>
        /// Pitch limits in degrees for look input; the default range is −40 to 45.
        /// </summary>
        [SerializeField] protected float _vericalAngleBottomTreshold = -40f;
        [SerializeField] protected float _vericalAngleTopTreshold = 45f;
        /// <summary>
        /// Acceleration change per second; at 3, acceleration goes from 0 to 1 in about a third of
        /// a second.
        /// </summary>
        [SerializeField] protected float _boostMultiplayer = 3f;
        /// <summary>
        /// When true, upward look input lowers the pitch angle.
        /// </summary>
        [SerializeField] protected bool _invertY = true;
        
        /// <summary>
        /// Latest movement input in owner-local space, with x for strafing and z for forward.
        /// </summary>
        protected Vector3 _currentInputDirection = Vector3.zero;
        protected float _verticalAngle = 0f;
        protected float _horizontalAngle = 0f;
        /// <summary>
        /// Yaw input collected since the last frame, applied once as a turn and then cleared.
        /// </summary>
        protected float _accumulatedHorizontalAngleDelta = 0f;
        protected bool _boostEnabled = false;
        /// <summary>
        /// Boost ramp in [0, 1], passed to ApplyMove.
        /// </summary>
        protected float _accelerationPercent = 0f;
        protected ISitable _targetOwnerAsSitable;
        
        

        /// <summary>
        /// Clears all input and angle state and caches the owner as ISitable for sitting checks.
        /// </summary>
        protected override void ResetParameters()
        {
            this._verticalAngle = 0f;
            this._horizontalAngle = 0f;
            this._currentInputDirection = Vector3.zero;
            this._accumulatedHorizontalAngleDelta = 0f;
            this._boostEnabled = false;
            this._accelerationPercent = 0f;
            this._targetOwnerAsSitable = _cameraTargetOwner as ISitable;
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
            // Owner-local input becomes a world-space direction using the owner's current
            // orientation.
            var moveDir = _cameraTargetOwner.Owner.TransformDirection(this._currentInputDirection);
            if (this._targetOwnerAsSitable.IsSitting)
            {
                // While seated, only the camera target turns: pitch is set in world space keeping
                // its yaw, then yaw is set in local space relative to the seated owner; the owner
                // does not move.
                _cameraTargetOwner.CameraTarget.rotation = Quaternion.Euler(this._verticalAngle, _cameraTargetOwner.CameraTarget.rotation.eulerAngles.y, _cameraTargetOwner.CameraTarget.rotation.eulerAngles.z);
                _cameraTargetOwner.CameraTarget.localRotation = Quaternion.Euler(_cameraTargetOwner.CameraTarget.localRotation.eulerAngles.x,this._horizontalAngle, _cameraTargetOwner.CameraTarget.localRotation.eulerAngles.z);

            }
            else
            {
                // When standing, the target takes the pitch, while yaw turns the owner's body by
                // this frame's accumulated delta.
                _cameraTargetOwner.CameraTarget.rotation = Quaternion.Euler(this._verticalAngle, _cameraTargetOwner.CameraTarget.rotation.eulerAngles.y, _cameraTargetOwner.CameraTarget.rotation.eulerAngles.z);
                _cameraTargetOwner.OwnerMoveBehaviour.ApplyMove(moveDir,this._currentInputDirection, this._accelerationPercent);
                _cameraTargetOwner.OwnerMoveBehaviour.ApplyTurn(Quaternion.Euler(0, this._accumulatedHorizontalAngleDelta, 0));
            }
            // Cleared so that a look delta turns the owner only once.
            this._accumulatedHorizontalAngleDelta = 0;
        }
        
        public override void ApplyHorizontalDirectionChange(Vector2 direction)
        {
            // The input is stored even while seated, and any non-zero input stands the owner up.
            this._currentInputDirection = new Vector3(direction.x, 0, direction.y);
            if (this._targetOwnerAsSitable.IsSitting && direction != Vector2.zero)
            {
                this._targetOwnerAsSitable.StandUp();
            }
        }

        public override void ApplyLookChange(Vector2 value)
        {
            // New pitch is current plus y (negated when _invertY), limited to the pitch range,
            // then approached by lerp with factor deltaTime × speed; for example, pitch 0, y 10,
            // inverted, deltaTime 0.02 and speed 3.5 give a target of −10 and a new pitch of about
            // −0.7.
            var tempVerticalAngle = this._verticalAngle + value.y * (this._invertY ? -1 : 1);
            tempVerticalAngle = ClampAngle(tempVerticalAngle, this._vericalAngleBottomTreshold, this._vericalAngleTopTreshold);
            this._verticalAngle = Mathf.LerpAngle(this._verticalAngle, tempVerticalAngle, Time.deltaTime * _verticalRotateSpeed);
            
            // The raw yaw delta is summed for the owner turn, while _horizontalAngle is smoothed
            // like pitch and used only for the seated local yaw.
            var accumulatedHorizontalTempAngle = this._accumulatedHorizontalAngleDelta + value.x;
            this._accumulatedHorizontalAngleDelta = ClampAngle(accumulatedHorizontalTempAngle, -360, 360);
            var tempHorizontalAngle = this._horizontalAngle + value.x;
            tempHorizontalAngle = ClampAngle(tempHorizontalAngle, -360, 360);
            this._horizontalAngle = Mathf.LerpAngle(this._horizontalAngle, tempHorizontalAngle, Time.deltaTime * _horizontalRotateSpeed);
        }

        public sealed override void ApplyBoostChange(bool enabled)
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

        /// <summary>
        /// Zoom has no effect in this view.
        /// </summary>
        public override void ApplyZoom(float value)
        {
        } 

        /// <summary>
        /// Wraps an angle by one full turn if it lies beyond ±360, then clamps it; for example,
        /// −370 becomes −10 before clamping.
        /// </summary>
        protected float ClampAngle(float lfAngle, float lfMin, float lfMax)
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
    }
