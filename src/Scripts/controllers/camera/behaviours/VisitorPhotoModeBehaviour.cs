/*
 * Moves the camera target directly for photo mode, without physics. Input advances a goal position
 * and the transform steps toward it, while turning works as in flight mode, without roll.
 */
using UnityEngine;

public class VisitorPhotoModeBehaviour : CameraTargetOwnerMoveBehaviour
{
    private Vector3 _nextPosition;

    private float _moveSpeed = 1f;
    private float _moveBoostSpeed = 3.5f;
    private float _rotationAnglePerSecond = 90f;

    public VisitorPhotoModeBehaviour(Transform targetTransform) : base(targetTransform)
    {
        // The goal starts at the current position, so the first move does not jump.
        _nextPosition = targetTransform.position;
    }

    public override void ApplyMove(Vector3 calculatedDirection, Vector3 rawInputDirection, float accelerationPercent)
    {
        float moveSpeed = _moveSpeed + accelerationPercent * (_moveBoostSpeed - _moveSpeed);
        calculatedDirection *= moveSpeed;
        // The goal advances by speed times frame time times 2, so it moves twice the per-frame
        // distance.
        _nextPosition += calculatedDirection * Time.deltaTime * 2f;
        // Each step is capped at moveSpeed units (1 to 3.5), which is not scaled by frame time.
        // With ordinary frame times the goal's advance is far smaller than that cap, so the
        // transform reaches the goal within the same call.
        _targetTransform.position = Vector3.MoveTowards(_targetTransform.position, _nextPosition, moveSpeed);
    }

    public override void ApplyTurn(Quaternion deltaRotation)
    {
        Vector3 euler = (_targetTransform.rotation * deltaRotation).eulerAngles;
        euler.z = 0;
        _targetTransform.rotation = Quaternion.Slerp(_targetTransform.rotation, Quaternion.Euler(euler), _rotationAnglePerSecond * Time.deltaTime);
    }
}
