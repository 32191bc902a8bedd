/*
 * Spins the attached Rigidbody around its vertical axis from drag input: each horizontal delta
 * adds opposing torque, and ending a drag raises angular drag for one second to brake the spin
 * before restoring normal drag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class InteractiveBehaviour : MonoBehaviour, INavigatableObject
{
    private Rigidbody _rigidbody;
    private Coroutine _stopingRoutine;
    public float _multiplayer = 1f;
    // Start is called before the first frame update
    void Start()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _rigidbody.useGravity = false;
        _rigidbody.angularDrag = 0.5f;
        _rigidbody.maxAngularVelocity = 2f;
    }

    public void OnNavigationStart()
    {
        // Cancels a brake still running from a previous drag so the new drag isn't slowed by its
        // 2.5 angular drag.
        if(_stopingRoutine != null){
            StopCoroutine(_stopingRoutine);
            _stopingRoutine = null;    
        }
        _rigidbody.angularDrag = 0.5f;
    }

    public void OnNavigationProcess(Vector2 delta)
    {
        _rigidbody.AddTorque(new Vector3(0, -delta.x, 0));
    }

    public void OnNavigationEnd()
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);
        _stopingRoutine = StartCoroutine(StopingProcess());
    }

    private IEnumerator StopingProcess(){
        _rigidbody.angularDrag = 2.5f;
        yield return new WaitForSeconds(1);
        _rigidbody.angularDrag = 0.5f;
    }
}
