using System;
using UnityEngine;

/// <summary>A VR tracking target and the IK target of the avatar that follows it.</summary>
[Serializable]
public class MapTransform
{
    public Transform vrTarget;
    public Transform ikTarget;
    public Vector3 trackingPositionOffset;
    public Vector3 trackingRotationOffset;

    public void Map()
    {
        if (vrTarget == null || ikTarget == null)
        {
            return;
        }

        ikTarget.position = vrTarget.TransformPoint(trackingPositionOffset);
        ikTarget.rotation = vrTarget.rotation * Quaternion.Euler(trackingRotationOffset);
    }
}

/// <summary>A VR visitor's avatar: head and hands follow the tracked devices, the body stands under the head.</summary>
public class AvatarController : MonoBehaviour
{
    public MapTransform Head = new MapTransform();
    public MapTransform LeftHand = new MapTransform();
    public MapTransform RightHand = new MapTransform();
    public Transform IkHead;
    public GameObject XROrigin;

    [SerializeField] private Vector3 _headBodyOffset = new Vector3(0, -1.65f, 0);

    private void LateUpdate()
    {
        if (IkHead != null)
        {
            transform.position = IkHead.position + _headBodyOffset;
            transform.rotation = Quaternion.Euler(0, IkHead.eulerAngles.y, 0);
        }

        Head.Map();
        LeftHand.Map();
        RightHand.Map();
    }
}

/// <summary>Keeps an avatar's arms within the angles a body can take.</summary>
public class AvatarHandsLimits : MonoBehaviour
{
    [SerializeField] private float _maxArmAngle = 150f;

    private Transform _rightArm;
    private Transform _leftArm;

    public void CreateAvatarHandsLimits(GameObject rightArm, GameObject leftArm)
    {
        _rightArm = rightArm.transform;
        _leftArm = leftArm.transform;
    }

    private void LateUpdate()
    {
        Limit(_rightArm);
        Limit(_leftArm);
    }

    private void Limit(Transform arm)
    {
        if (arm == null)
        {
            return;
        }

        float angle = Quaternion.Angle(Quaternion.identity, arm.localRotation);
        if (angle > _maxArmAngle)
        {
            arm.localRotation = Quaternion.Slerp(Quaternion.identity, arm.localRotation, _maxArmAngle / angle);
        }
    }
}
