/*
 * Drives a CharacterController-based walking character and keeps its Animator parameters in step
 * with the motion. ApplyMove scales the input direction between walk and boost speed, adds a
 * vertical velocity, and moves the controller. It then eases the animator speed, forward and
 * strafe values toward their new targets. ApplyJump sets a new upward velocity only when a ground
 * check passes, and the next ApplyMove calls carry it out. ApplyTurn rotates the target and eases
 * a turn-angle parameter the same way. The boost fraction from the latest ApplyMove also scales
 * jump height.
 */
using UnityEngine;

public class VisitorGroundMoveBehaviour : CameraTargetOwnerMoveBehaviour
{
    private CharacterController _characterController;
    private Animator _animator;

    private float _verticalVelocity;
    private float _moveSpeed = 1f;
    private float _moveBoostSpeed = 3.5f;
    private float _rotationAnglePerSecond = 90f;
    private float _gravity = -9.81f;
    private float _jumpHeight = 1f;
    private float _jumpBoostHeight = 1.5f;

    /// <summary>
    /// Fraction from the latest ApplyMove, kept so ApplyJump can scale jump height by the same
    /// boost amount.
    /// </summary>
    private float _accelerationPercent;
    private LayerMask _groundDetectingLayerMask;

    private float _currentAnimatorAngle;
    private float _currentAnimatorAngleVelosity;
    private float _lastAnimatorAngleTarget;

    private float _currentAnimatorStrafe;
    private float _currentAnimatorStrafeVelosity;
    private float _lastAnimatorStrafeTarget;

    private float _currentAnimatorJog;
    private float _currentAnimatorJogVelosity;
    private float _lastAnimatorJogTarget;

    private float _currentAnimatorSpeed;
    private float _currentAnimatorSpeedVelosity;
    private float _lastAnimatorSpeedTarget;

    public VisitorGroundMoveBehaviour(Transform targetTransform, CharacterController characterController, Animator animator) : base(targetTransform)
    {
        _characterController = characterController;
        _animator = animator;

        // The constructor replaces the field defaults, so walk speed is 2, boost speed 8 and turn
        // factor 65 for every instance.
        _moveSpeed = 2f;
        _rotationAnglePerSecond = 65f;
        _moveBoostSpeed = 8f;
        _groundDetectingLayerMask = LayerMask.GetMask("Default", "Light_Real_Time_ON", "Light_Real_Time_OFF", "Floor", "Water");
    }

    public override void ApplyMove(Vector3 calculatedDirection, Vector3 rawInputDirection, float accelerationPercent)
    {
        _accelerationPercent = accelerationPercent;

        // Linear blend between walk and boost speed; for example, accelerationPercent 0.5 gives 2
        // + 0.5 * (8 - 2) = 5 units per second.
        float moveSpeed = _moveSpeed + _accelerationPercent * (_moveBoostSpeed - _moveSpeed);
        calculatedDirection *= moveSpeed;

        // Any downward velocity is dropped every frame, so a fall never builds up more than one
        // frame of gravity, while an upward jump velocity is kept and decays by gravity each
        // frame.
        if (_verticalVelocity < 0)
        {
            _verticalVelocity = 0;
        }

        _verticalVelocity += _gravity * Time.deltaTime;
        // The vertical velocity goes into the same vector passed to Move, so jump and gravity
        // travel with the horizontal step.
        calculatedDirection.y = _verticalVelocity;

        _characterController.SimpleMove(Vector3.up * _verticalVelocity);
        _characterController.Move(calculatedDirection * Time.deltaTime);

        // The animator speed target is the controller's actual resulting speed, not the requested
        // one, so blocked motion shows as slower movement.
        _lastAnimatorSpeedTarget = _characterController.velocity.magnitude;
        _lastAnimatorJogTarget = rawInputDirection.z;
        _lastAnimatorStrafeTarget = rawInputDirection.x;

        _currentAnimatorStrafe = Mathf.SmoothDamp(_currentAnimatorStrafe, _lastAnimatorStrafeTarget, ref _currentAnimatorStrafeVelosity, 0.2f);

        // SmoothDamp only approaches its target, so once the target is zero and the value is
        // within 0.01 of it, the value is set to exactly zero. The same rule is repeated for jog,
        // speed and turn angle.
        if (_currentAnimatorStrafe != 0 && _lastAnimatorStrafeTarget == 0 && _currentAnimatorStrafe > -0.01f && _currentAnimatorStrafe < 0.01f)
        {
            _currentAnimatorStrafe = 0;
        }

        _animator.SetFloat("MoveDirectionsRelativeRight", _currentAnimatorStrafe);

        _currentAnimatorJog = Mathf.SmoothDamp(_currentAnimatorJog, _lastAnimatorJogTarget, ref _currentAnimatorJogVelosity, 0.2f);

        if (_currentAnimatorJog != 0 && _lastAnimatorJogTarget == 0 && _currentAnimatorJog > -0.01f && _currentAnimatorJog < 0.01f)
        {
            _currentAnimatorJog = 0;
        }

        _animator.SetFloat("MoveDirectionRelativeForward", _currentAnimatorJog);

        _currentAnimatorSpeed = Mathf.SmoothDamp(_currentAnimatorSpeed, _lastAnimatorSpeedTarget, ref _currentAnimatorSpeedVelosity, 0.2f);

        if (_currentAnimatorSpeed != 0 && _lastAnimatorSpeedTarget == 0 && _currentAnimatorSpeed > -0.01f && _currentAnimatorSpeed < 0.01f)
        {
            _currentAnimatorSpeed = 0;
        }

        _animator.SetFloat("Speed", _currentAnimatorSpeed);
    }

    public override void ApplyJump()
    {
        // Ground check is a 0.25-radius sphere at the target's position against the layers set in
        // the constructor; a jump pressed in the air does nothing.
        if (Physics.CheckSphere(_targetTransform.position, 0.25f, _groundDetectingLayerMask))
        {
            _verticalVelocity = 0f;

            // Example: with no boost the height is 1, doubled to 2, giving an upward velocity of
            // sqrt(2 * 9.81 * 2) ≈ 6.26; with full boost, 1.5 becomes 3, giving ≈ 7.67.
            float jumpHeight = _jumpHeight + _accelerationPercent * (_jumpBoostHeight - _jumpHeight);
            jumpHeight *= 2f;

            _verticalVelocity += Mathf.Sqrt(jumpHeight * -_gravity * 2f);
            _animator.SetTrigger("Jump");
        }
    }

    public override void ApplyTurn(Quaternion deltaRotation)
    {
        Quaternion resultRotation = _targetTransform.rotation * deltaRotation;
        // Quaternion.Slerp clamps t to 0..1, so at frame rates below about 65 fps the full delta
        // is applied at once; at 130 fps about half is applied.
        _targetTransform.rotation = Quaternion.Slerp(_targetTransform.rotation, resultRotation, _rotationAnglePerSecond * Time.deltaTime);
        // DeltaAngle maps the euler yaw from 0..360 into -180..180, so a small left turn, such as
        // 350, becomes -10.
        _lastAnimatorAngleTarget = Mathf.DeltaAngle(0f, deltaRotation.eulerAngles.y);
        _currentAnimatorAngle = Mathf.SmoothDamp(_currentAnimatorAngle, _lastAnimatorAngleTarget, ref _currentAnimatorAngleVelosity, 0.2f);

        if (_currentAnimatorAngle != 0 && _lastAnimatorAngleTarget == 0 && _currentAnimatorAngle > -0.01f && _currentAnimatorAngle < 0.01f)
        {
            _currentAnimatorAngle = 0;
        }

        _animator.SetFloat("RotateAngle", _currentAnimatorAngle);
    }
}
