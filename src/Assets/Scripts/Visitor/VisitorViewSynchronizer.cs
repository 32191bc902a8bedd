/*
 * Syncs a visitor's pose over the multiplayer connection. The local copy sends its position and
 * rotation at most every _sendInterval seconds, and only when they differ from the last pose it
 * sent. A remote copy stores what OnRemoteDataIncoming decodes and eases toward it each frame.
 */
using System;
using System.Collections.Generic;
using Tasks.Demo;
using UnityEngine;

/// <summary>The local visitor sends where it stands and where it looks; a remote visitor follows what its owner sent.</summary>
public class VisitorViewSynchronizer : MonoBehaviour
{
    [SerializeField] private float _sendInterval = 0.1f;
    [SerializeField] private float _followSpeed = 10f;

    private bool _isLocal;
    private bool _isVR;
    private bool _isOperator;
    private float _nextSendTime;
    private Vector3 _lastSentPosition;
    private Quaternion _lastSentRotation;
    private bool _hasRemoteState;
    private Vector3 _remotePosition;
    private Quaternion _remoteRotation;

    public void Initialize(bool isLocal, bool isVR, bool isOperator)
    {
        _isLocal = isLocal;
        _isVR = isVR;
        _isOperator = isOperator;
        // NaN never compares equal, so the first check always sends.
        _lastSentPosition = new Vector3(float.NaN, 0, 0);
    }

    private void Update()
    {
        if (_isLocal)
        {
            if (Time.time >= _nextSendTime)
            {
                _nextSendTime = Time.time + _sendInterval;
                SendIfMoved();
            }
            return;
        }

        if (_hasRemoteState)
        {
            // The easing depends on frame time: at 60 fps with speed 10, t is about 0.17, so each
            // frame closes roughly a sixth of the gap; a frame of 0.1 s or longer snaps straight
            // to the target.
            float t = Mathf.Clamp01(Time.deltaTime * _followSpeed);
            transform.position = Vector3.Lerp(transform.position, _remotePosition, t);
            transform.rotation = Quaternion.Slerp(transform.rotation, _remoteRotation, t);
        }
    }

    private void SendIfMoved()
    {
        var multiplayer = Singleton<ExhibitionBehaviour>.Instance?.Multiplayer;
        if (multiplayer == null || (transform.position == _lastSentPosition && transform.rotation == _lastSentRotation))
        {
            return;
        }

        _lastSentPosition = transform.position;
        _lastSentRotation = transform.rotation;

        var data = new List<byte>();
        // The message is a 4-byte type id followed by seven 4-byte floats (position xyz, then
        // rotation xyzw), 32 bytes in all.
        data.AddRange(BitConverter.GetBytes((int)MessageType.VisitorViewSynchronization));
        foreach (float value in new[] { _lastSentPosition.x, _lastSentPosition.y, _lastSentPosition.z, _lastSentRotation.x, _lastSentRotation.y, _lastSentRotation.z, _lastSentRotation.w })
        {
            data.AddRange(BitConverter.GetBytes(value));
        }
        multiplayer.SendNetworkMessage(data.ToArray());
    }

    public void OnRemoteDataIncoming(byte[] data, int offset)
    {
        // The offset is expected past the type id; with fewer than 28 bytes (seven floats) left,
        // the data is ignored.
        if (_isLocal || data.Length - offset < 28)
        {
            return;
        }

        _remotePosition = new Vector3(BitConverter.ToSingle(data, offset), BitConverter.ToSingle(data, offset + 4), BitConverter.ToSingle(data, offset + 8));
        _remoteRotation = new Quaternion(BitConverter.ToSingle(data, offset + 12), BitConverter.ToSingle(data, offset + 16), BitConverter.ToSingle(data, offset + 20), BitConverter.ToSingle(data, offset + 24));
        _hasRemoteState = true;
    }
}
