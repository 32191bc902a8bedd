/*
 * Defines an area of a location and tracks the local visitor against it in two ways: collider
 * enter/exit calls and a per-frame distance check at 15 units, each with its own UnityEvent. It
 * also holds the zone's networked contents by layer and content id. It sends their state through
 * the multiplayer client and applies state that arrives from the server. Initialize sets the id
 * and registers the zone with the exhibition. An entrance zone keeps its collider off from Start
 * until a local visitor exists, then turns it on 3 s later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tasks.Demo;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using Lanrolin;
using Lanrolin.Network;
using LanrolinSDK;

[RequireComponent(typeof(Collider))]
public class Zone : MonoBehaviour
{
    [SerializeField] private string _name;
    [SerializeField] private ZoneSoundType _zoneSoundType = ZoneSoundType.Default;
    [SerializeField] private bool _activateAfterLocalUserSpawned;

    private bool _mutedZone;
    private int _id;
    private Location _parentLocation;

    [Serializable]
    public class BoolEvent: UnityEvent<bool>{}

    public BoolEvent OnLocalVisitorColliderEvent = new BoolEvent();
    public BoolEvent OnLocalVisitorActivationByDistanceEvent = new BoolEvent();

    private bool _isLocalVisitorInZone;
    private bool _isActivatedByDistance;
    private Dictionary<int, ZoneContentLayer> _contentLayers = new Dictionary<int, ZoneContentLayer>();
    /// <summary>
    /// Squared so it can be compared with SqrMagnitude without a square root; the radius is 15.
    /// </summary>
    private float _activationDistanceSqr = 15 * 15;

    public int Id => _id;
    public string Name => _name;
    public Location ParentLocation => _parentLocation;
    public bool IsMutedZone => _mutedZone;
    public ZoneSoundType ZoneSoundType => _zoneSoundType;
    /// <summary>
    /// For example, a dev build with exhibition id 7 and zone id 3 gives "dev.7.3".
    /// </summary>
    public string VoiceZoneName => $"{(Singleton<LanrolinApplication>.Instance.IsDev ? "dev" : "public")}.{Singleton<ExhibitionBehaviour>.Instance.Exhibition.Data.Id}.{_id}";
    public StandView ZoneView { get; private set; }

    public void Initialize(Location parentLocation, int id, string name, StandView view, bool muted)
    {
        _parentLocation = parentLocation;
        _name = name;
        _id = id;
        _mutedZone = muted;
        ZoneView =view;
        Singleton<ExhibitionBehaviour>.Instance.RegisterAvailableZone(this);
    }

    public void SetFromSDK(VSDK_ZoneBase sdkZone)
    {
        _zoneSoundType = sdkZone.ZoneSoundType;
        _activateAfterLocalUserSpawned = sdkZone.IsIntranceZone;
    }

    #region Network Contents

    /// <summary>
    /// Writes the layout that OnZoneContentSynchronization reads: type, zone id, layer, content id,
    /// then the content's serialized state.
    /// </summary>
    public void SynchronizeContentState(NetworkContent content)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.ZoneContentStateSynchronization)));
        data.AddRange(BitConverter.GetBytes(_id));
        data.AddRange(BitConverter.GetBytes(content.Layer));
        data.AddRange(BitConverter.GetBytes(content.ID));
        data.AddRange(content.Serialize());

        Singleton<ExhibitionBehaviour>.Instance.Multiplayer.SendNetworkMessage(data.ToArray());
    }

    /// <summary>
    /// Updates for an unknown layer or content id are ignored.
    /// </summary>
    public void UpdateContentStateFromRemote(int layerId, int contentId, ArraySegment<byte> data, int offset)
    {
        if (_contentLayers.TryGetValue(layerId, out var layer))
        {
            if (layer.Contents.TryGetValue(contentId, out var content))
            {
                content.Deserialize(data, offset);
            }
        }
    }

    /// <summary>
    /// Creates the layer on first use. A second content with the same id in one layer throws from
    /// Dictionary.Add.
    /// </summary>
    public void RegisterNetworkContent(NetworkContent content)
    {
        if (!_contentLayers.ContainsKey(content.Layer))
        {
            _contentLayers.Add(content.Layer, new ZoneContentLayer());
        }

        _contentLayers[content.Layer].Contents.Add(content.ID, content);
    }

    #endregion

    /// <summary>
    /// Entering also marks the zone as activated by distance without raising the distance event.
    /// After the visitor leaves, Update raises false once they are more than 15 units away.
    /// </summary>
    public void LocalVisitorColliderExecuteEvent(bool isEnter)
    {
        _isLocalVisitorInZone = isEnter;
        if (isEnter && !_isActivatedByDistance)
        {
            _isActivatedByDistance = true;
        }

        OnLocalVisitorColliderEvent.Invoke(isEnter);
    }

    /// <summary>
    /// After the delay, this == null uses Unity's destroyed-object check, so a zone destroyed
    /// during the wait leaves its collider alone.
    /// </summary>
    private async void SetActiveZone(bool value, float delay = 0)
    {
        await UniTask.Delay(TimeSpan.FromSeconds(delay));
        if (this == null)
            return;
        GetComponent<Collider>().enabled = value;
    }

    private void OnDestroy()
    {
        Singleton<ExhibitionBehaviour>.Instance?.UnregisterAvailableZone(this);
    }

    private void Start()
    {
        if (_activateAfterLocalUserSpawned)
        {
            SetActiveZone(false);
        }
    }

    private void Update()
    {
        if (Singleton<ExhibitionBehaviour>.Instance == null || Singleton<ExhibitionBehaviour>.Instance.LocalVisitor == null)
        {
            return;
        }

        // Distance tracking pauses while the local visitor is inside the collider.
        if (_isLocalVisitorInZone)
        {
            return;
        }

        // Runs once the local visitor exists, and clearing the flag makes it run only once.
        if (_activateAfterLocalUserSpawned)
        {
            SetActiveZone(true, 3f);
            _activateAfterLocalUserSpawned = false;
        }

        float sqrDistance = Vector3.SqrMagnitude(Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.transform
            .position - transform.position);
        if (!_isActivatedByDistance)
        {
            // For example, at 10 units the squared distance is 100, which is below 225, so the
            // zone activates. Both checks use the same threshold.
            if (sqrDistance < _activationDistanceSqr)
            {
                _isActivatedByDistance = true;
                OnLocalVisitorActivationByDistanceEvent.Invoke(true);
            }
        }
        else
        {
            if (sqrDistance > _activationDistanceSqr)
            {
                _isActivatedByDistance = false;
                OnLocalVisitorActivationByDistanceEvent.Invoke(false);
            }
        }
    }
}

public class ZoneContentLayer
{
    public Dictionary<int, NetworkContent> Contents = new Dictionary<int, NetworkContent>();
}
