/*
 * Keeps the attached Rigidbody spinning about its vertical axis by adding a fixed torque every
 * physics step, with gravity switched off.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class AutorotateBehaviour : MonoBehaviour
{
    private Rigidbody _rigidbody;
    private Vector3 _torque = new Vector3(0, 0.3f, 0);
    public float OneTurnTime = 10f;
    
    // Start is called before the first frame update
    void Start()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _rigidbody.useGravity = false;
        _rigidbody.angularDrag = 0.5f;
        // Caps angular speed at 2 radians per second, however long the torque keeps accumulating.
        _rigidbody.maxAngularVelocity = 2f;
    }

    void FixedUpdate()
    {
        _rigidbody.AddTorque(_torque);
    }
}
