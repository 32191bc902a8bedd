/*
 * Base for strategies that move and turn the transform owning the camera target. Subclasses decide
 * how input direction, acceleration and rotation deltas are applied, and jumping is optional with
 * an empty default.
 */
using UnityEngine;

public abstract class CameraTargetOwnerMoveBehaviour
{

    protected Transform _targetTransform;

    public CameraTargetOwnerMoveBehaviour(Transform targetTransform)
    {
        _targetTransform = targetTransform;
    }

    public abstract void ApplyMove(Vector3 calculatedDirection, Vector3 rawInputDirection, float accelerationPercent);
    public abstract void ApplyTurn(Quaternion deltaRotation);

    public virtual void ApplyJump() { }

}
