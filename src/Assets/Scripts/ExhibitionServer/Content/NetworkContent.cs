/*
 * Base for components whose state travels as bytes through a Zone: subclasses serialize their
 * state and deserialize it from a segment at an offset. Initialize stores the id and zone and
 * registers with it, and SynchronizeState then hands this component to that zone.
 */
using UnityEngine;
using System;

/// <summary>
/// Base class to extend scripts that are able to synchronize themselves automatically.
/// </summary>
public abstract class NetworkContent : MonoBehaviour
{
    [SerializeField]
    private int _contentLayer;
    public int Layer
    {
        get { return _contentLayer; }
    }

    [SerializeField]
    private int _id;
    public int ID { get { return _id; } }

    [SerializeField] protected Zone _parentZone;

    [SerializeField] protected bool _enableNetworkSynchronization;
    public bool EnableNetworkSynchronization { get { return _enableNetworkSynchronization; } }

    public abstract byte[] Serialize();
    public abstract void Deserialize(ArraySegment<byte> data, int offset);
    
    protected void SynchronizeState()
    {
        // With no zone set, as before Initialize runs, nothing is sent.
        _parentZone?.SynchronizeContentState(this);
    }

    public void Initialize(Zone zone, int id)
    {
        _id = id;
        _parentZone = zone;
        _parentZone.RegisterNetworkContent(this);
    }
}
