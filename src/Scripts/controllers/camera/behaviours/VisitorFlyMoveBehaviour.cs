/*
 * Moves a visitor freely through space with a CharacterController. Speed blends between a base and
 * a boost value, and the target transform turns without roll. Jumping does nothing in this mode.
 */
using UnityEngine;

public class VisitorFlyMoveBehaviour : CameraTargetOwnerMoveBehaviour
{
    private CharacterController _characterController;
    private float _moveSpeed = 1f;
    private float _moveBoostSpeed = 3.5f;
    private float _rotationAnglePerSecond = 90f;

    public VisitorFlyMoveBehaviour(Transform targetTransform, CharacterController characterController) : base(targetTransform)
    {
        _characterController = characterController;

        // These assignments replace the field initializers, so flying uses speed 2, boost 8 and a
        // turn factor of 65.
        _moveSpeed = 2f;
        _rotationAnglePerSecond = 65f;
        _moveBoostSpeed = 8f;
    }

    public override void ApplyMove(Vector3 calculatedDirection, Vector3 rawInputDirection, float accelerationPercent)
    {
        // Linear blend between base and boost speed: accelerationPercent 0 gives 2, 1 gives 8, and
        // 0.5 gives 5.
        float moveSpeed = _moveSpeed + accelerationPercent * (_moveBoostSpeed - _moveSpeed);
        calculatedDirection *= moveSpeed;
        _characterController.Move(calculatedDirection * Time.deltaTime);
    }

    public override void ApplyTurn(Quaternion deltaRotation)
    {
        Vector3 euler = (_targetTransform.rotation * deltaRotation).eulerAngles;
        // Zeroing z removes roll, so the view stays level after yaw and pitch are applied.
        euler.z = 0;
        // The Slerp factor is 65 times the frame time. At frames longer than about 1/65 s it
        // reaches 1, and the target takes the full rotation at once.
        _targetTransform.rotation = Quaternion.Slerp(_targetTransform.rotation, Quaternion.Euler(euler), _rotationAnglePerSecond * Time.deltaTime);
    }

    public override void ApplyJump() { }
}
