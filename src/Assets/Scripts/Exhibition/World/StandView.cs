/*
 * Drives one exhibition stand or conference hall. It is first wired to its scene pieces, either by
 * serialized fields or from an SDK object through SetAsStandFromSDK or SetAsConferenceHallFromSDK,
 * which swap placeholder slots for instantiated gallery screens and podiums. Initialize then
 * applies the stand data: colors, logo images, the matching interior variant, and the content of
 * each gallery and podium by its one-based slot. A background thread throttles model loading:
 * callers queue with RequestLoadModelAccept and report back with OnModelLoaded. UpdateContentsList
 * reloads the data and refreshes every viewer.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Threading;
using LanrolinSDK;
using Object = UnityEngine.Object;

public class StandView : MonoBehaviour
{
    [SerializeField] private Transform _standEnterTeleportPoint;
    [SerializeField] private Transform _meetingRoomEnterTeleportPoint;
    [SerializeField] private GameObject _meetingRoomViewHack;
    [SerializeField] private GameObject _conferenseHallSceneVisitorBlocker;
    [SerializeField] private MeshRenderer[] _color1Renderer;
    [SerializeField] private MeshRenderer[] _color2Renderer;
    [SerializeField] private MeshRenderer[] _color3Renderer;
    [SerializeField] private Image _logo;
    [SerializeField] private Image _mark;
    [SerializeField] private StandScreenGalery[] _galeries;
    [SerializeField] private ModelPodium[] _podiums;
    /// <summary>
    /// Alternative interior layouts; Initialize activates the one whose TypeName equals the stand
    /// data's AssetId and appends its galleries and podiums to the stand's own.
    /// </summary>
    [SerializeField] private InteriorType[] _supportedInteriorTypes;

    public int ID => _data.Id;
    public string Name => _zone.Name;
    public string Description => _data.description;
    public Transform EnterTeleportPoint => _standEnterTeleportPoint;
    public bool IsConferenceHall { get; private set; }
    public bool LocalUserCanSpeakInConferenceHall { get; private set; }
    public Zone Zone => _zone;
    public StandData Data => _data;
    public StandScreenGalery[] Galeries => _galeries;

    /// <summary>
    /// Collected in Start, inactive children included, and enabled only while the local visitor is
    /// inside the stand.
    /// </summary>
    private List<GraphicRaycaster> _uiRaycasters = new List<GraphicRaycaster>();
    private Zone _zone;
    private StandData _data;

    /// <summary>
    /// Loads in progress, guarded by the _loadModelRequests lock; the worker thread increments it
    /// when it dequeues a request, and OnModelLoaded decrements it.
    /// </summary>
    private int _currentLoadingModelsCount = 0;
    /// <summary>
    /// With 1, the next queued request is released only after the previous load has reported done.
    /// </summary>
    private int _maxLoadModelPerTime = 1;
    private Queue<Action> _loadModelRequests = new Queue<Action>();
    private Thread _checkModelQueueThread;
    /// <summary>
    /// Volatile so the worker thread sees the write from OnDestroy and its loop ends.
    /// </summary>
    private volatile bool _isDestroyed;
    
    private void Awake()
    {
        // A background thread does not keep the process alive on exit.
        _checkModelQueueThread = new Thread(CheckModelsLoadQueueProcess) { IsBackground = true };
        _checkModelQueueThread.Start();
    }

    private void Start()
    {
        if (_meetingRoomViewHack != null)
        {
            _meetingRoomViewHack.SetActive(false);
        }

        // Gathers every child raycaster and disables them, so stand UI takes clicks only after the
        // visitor enters.
        GetComponentsInChildren(true, _uiRaycasters);
        SetActiveUiRaycast(false);
    }

    private void OnApplicationQuit()
    {
        _checkModelQueueThread.Abort();
    }

    private void OnDestroy()
    {
        _isDestroyed = true;
    }

    /// <summary>
    /// Every 100 ms, if a request waits and fewer loads than the limit are running, counts one more
    /// load and runs its callback inside the lock, on this worker thread rather than Unity's main
    /// thread.
    /// </summary>
    private void CheckModelsLoadQueueProcess()
    {
        while (!_isDestroyed)
        {
            lock (_loadModelRequests)
            {
                if (_loadModelRequests.Count > 0 && _currentLoadingModelsCount < _maxLoadModelPerTime)
                {
                    _currentLoadingModelsCount++;
                    _loadModelRequests.Dequeue()?.Invoke();
                }
            }
            Thread.Sleep(100);
        }
    }
    
    /// <summary>
    /// Reads _galeries, _podiums and _supportedInteriorTypes, so any SDK setup call must come
    /// first. The logo and the mark downloads are awaited one after the other before the content
    /// viewers are filled.
    /// </summary>
    public async Task Initialize(StandData standData, Zone standAsZone)
    {
        _zone = standAsZone;
        _data = standData;

        IsConferenceHall = standData.IsConferenceHall;
        if (IsConferenceHall)
        {
            // Speaker rights come from being admin of this stand or from the profile's speaker
            // role; outside conference halls the value stays false.
            LocalUserCanSpeakInConferenceHall = standData.current_user_stand_admin ||
                                                LanrolinApplication.Instance.CloudProvider.LocalUserProfile
                                                    .HasSpeakerRole;
        }

        // A color is applied only when its string parses as an HTML color. Mapping: color goes to
        // _color2Renderer, second_color to _color3Renderer, third_color to _color1Renderer.
        if (ColorUtility.TryParseHtmlString(standData.color, out var color))
        {
            foreach (var renderer in _color2Renderer)
            {
                // Reading .material gives each renderer its own material instance, so other
                // objects that share the material keep their color.
                renderer.material.color = color;
            }
        }

        if (ColorUtility.TryParseHtmlString(standData.second_color, out var color2))
        {
            foreach (var renderer in _color3Renderer)
            {
                renderer.material.color = color2;
            }
        }

        if (ColorUtility.TryParseHtmlString(standData.third_color, out var color3))
        {
            foreach (var renderer in _color1Renderer)
            {
                renderer.material.color = color3;
            }
        }
        
        if (_logo != null)
        {
            // An empty or null URL means no image: the sprite is cleared and the color made fully
            // transparent, so the Image draws nothing.
            ImageResource logoResource = string.IsNullOrEmpty(standData.logo_company) ? null : new ImageResource();
            logoResource?.Initialize(standData.logo_company);
            
            if (logoResource != null)
            {
                var sprite = await logoResource.GetPlayable();
                // If the result is not a Sprite, the cast yields null.
                _logo.sprite = sprite as Sprite;
            }
            else
            {
                _logo.sprite = null;
                _logo.color = new Color(0, 0, 0, 0);
            }
        }

        if (_mark != null)
        {
            ImageResource markResource = string.IsNullOrEmpty(standData.logo_mark) ? null : new ImageResource();
            markResource?.Initialize(standData.logo_mark);
            
            if (markResource != null)
            {
                var sprite = await markResource.GetPlayable();
                _mark.sprite = sprite as Sprite;
            }
            else
            {
                _mark.sprite = null;
                _mark.color = new Color(0, 0, 0, 0);
            }
        }

        if (_supportedInteriorTypes != null)
        {
            // The first match wins; if none match, no interior is shown and only the base slots
            // are used.
            var interiorType = _supportedInteriorTypes.FirstOrDefault(iType => iType.TypeName == standData.AssetId);

            if (interiorType != null)
            {
                interiorType.TypeObjectsRoot.SetActive(true);

                foreach (var galery in interiorType.Galeries)
                {
                    // Appended after the base entries, so interior galleries take the next slot
                    // numbers; 2 base screens plus 1 interior screen puts that screen at slot 3.
                    _galeries = _galeries.Append(galery).ToArray();
                }

                foreach (var podium in interiorType.Podiums)
                {
                    _podiums = _podiums.Append(podium).ToArray();
                }
            }
        }
        
        // true also binds each viewer to this zone and its content id, a step the later refresh
        // skips.
        InitContentViewers(true);
    }

    /// <summary>
    /// The callback runs on the worker thread once a load slot is free; the caller must then call
    /// OnModelLoaded to release the slot.
    /// </summary>
    public void RequestLoadModelAccept(Action onAcceptCallback)
    {
        lock (_loadModelRequests)
            _loadModelRequests.Enqueue(onAcceptCallback);
    }

    /// <summary>
    /// Without this call the counter stays at the limit and no further queued load is released.
    /// </summary>
    public void OnModelLoaded()
    {
        lock (_loadModelRequests)
            _currentLoadingModelsCount--;
    }

    public void OnTeleportToMeetingRoomClick()
    {
        ExhibitionBehaviour.Instance.LocalVisitor.TeleportTo(_meetingRoomEnterTeleportPoint);
    }

    /// <summary>
    /// Raycasters follow the enter state so stand UI only reacts from inside. In a conference hall
    /// the hall controls follow it too; on entry the blocker shows only to visitors who cannot
    /// speak, and on exit the visitor leaves the hall's questions text channel.
    /// </summary>
    public void OnLocalVisitorChangeEnterState(bool enter)
    {
        SetActiveUiRaycast(enter);

        if (IsConferenceHall)
        {
            ExhibitionBehaviour.Instance.UI.SetActiveConferenceHallControlsGroup(enter, LocalUserCanSpeakInConferenceHall);

            if (enter) 
            {
                if (_conferenseHallSceneVisitorBlocker != null)
                {
                    _conferenseHallSceneVisitorBlocker.SetActive(!LocalUserCanSpeakInConferenceHall);
                }
            }
            else
            {
                ExhibitionBehaviour.Instance.CommunicationProvider.LeaveTextOnlyChannel(_zone.VoiceZoneName + ".Questions");
            }
        }
        
        if (_meetingRoomViewHack != null)
        {
            _meetingRoomViewHack.SetActive(enter);
        }
    }

    private void InitContentViewers(bool firstInitialize)
    {
        bool hasExhibitionAdminRights =
            LanrolinApplication.Instance.CloudProvider.LocalUserProfile.AccessRole ==
            ExhibitionAccessRole.GrandMaster ||
            LanrolinApplication.Instance.CloudProvider.LocalUserProfile.AccessRole == ExhibitionAccessRole.Admin ||
            _data.current_user_stand_admin;

        foreach (var galery in _data.Screens)
        {
            // Data slots are one-based: slot 1 maps to index 0. A slot above the array length is
            // logged and skipped; with 3 galleries, slot 4 is rejected and slot 3 uses index 2.
            if (_galeries == null || galery.slot > _galeries.Length)
            {
                Debug.LogError(
                    $"Galery number {galery.slot} more than galeries count {_galeries.Length}. Stand: {_data.Id}, {_data.AssetId}, place number: {_data.Number}");
                continue;
            }

            // Null entries come from null SDK placeholders or missing conference hall slots and
            // stay unfilled.
            if (_galeries[galery.slot - 1] == null)
            {
                continue;
            }

            if (firstInitialize)
            {
                _galeries[galery.slot - 1].Initialize(_zone, galery.id);
            }
            // Edit rights are speaker rights in a conference hall; elsewhere they are the
            // GrandMaster or Admin role, or admin of this stand.
            _galeries[galery.slot - 1].Initialize(galery.Media, IsConferenceHall ? LocalUserCanSpeakInConferenceHall : hasExhibitionAdminRights, _data.Id, galery.slot);
        }

        foreach (var podium in _data.Podiums)
        {
            if (_podiums == null || podium.slot > _podiums.Length)
            {
                Debug.LogError(
                    $"Podium number {podium.slot} more than podiums count {_podiums.Length}. Stand: {_data.Id}, {_data.AssetId}, place number: {_data.Number}");
                continue;
            }

            if (_podiums[podium.slot - 1] == null)
            {
                continue;
            }

            if (firstInitialize)
            {
                _podiums[podium.slot - 1].Initialize(_zone, podium.id);
            }

            _podiums[podium.slot - 1].Initialize(podium, IsConferenceHall ? LocalUserCanSpeakInConferenceHall : hasExhibitionAdminRights, _data.Id, podium.slot, this);
        }
    }

    private void SetActiveUiRaycast(bool active)
    {
        foreach (var raycast in _uiRaycasters)
        {
            raycast.enabled = active;
        }
    }

    /// <summary>
    /// Reloads the stand data from the cloud and fills every slot again without the first-time zone
    /// binding. Then each non-null gallery and podium refreshes its settings window and reloads its
    /// current resource.
    /// </summary>
    public async void UpdateContentsList(bool targetStandIsCurrentLocalVisitorZone)
    {
        await _data.RestoreFromLanrolinCloud();
        InitContentViewers(false);

        if (_galeries != null)
        {
            foreach (var galery in _galeries)
            {
                if (galery == null)
                {
                    continue;
                }
                
                galery.RefreshSettingsWindow();
                galery.ReloadCurrentResource();
            }
        }

        if (_podiums != null)
        {
            foreach (var podium in _podiums)
            {
                if (podium == null)
                {
                    continue;
                }
                
                podium.RefreshSettingsWindow();
                podium.ReloadCurrentResource();
            }
        }        
    }

    /// <summary>
    /// Takes the SDK stand's references, then replaces each gallery and podium placeholder with a
    /// prefab instance under the same parent with the same local transform, and destroys the
    /// placeholder. Array positions are kept, so slot numbers follow the SDK order; a null
    /// placeholder leaves a null entry, and an empty SDK array keeps the serialized one.
    /// </summary>
    public void SetAsStandFromSDK(VSDK_Stand sdk_stand)
    {
        _standEnterTeleportPoint = sdk_stand.EnterPoint;
        _color1Renderer = sdk_stand.Color1Renderer;
        _color2Renderer = sdk_stand.Color2Renderer;
        _color3Renderer = sdk_stand.Color3Renderer;
        _logo = sdk_stand.Logo;
        _mark = sdk_stand.Mark;

        if (sdk_stand.Galeries.Length > 0)
        {
            _galeries = new StandScreenGalery[sdk_stand.Galeries.Length];
            for (int i = 0; i < sdk_stand.Galeries.Length; i++)
            {
                if (sdk_stand.Galeries[i] == null)
                {
                    continue;
                }

                StandScreenGalery galery = Object.Instantiate(
                    Resources.Load<StandScreenGalery>("ExhibitionContent/StandScreenGalery"),
                    sdk_stand.Galeries[i].transform.parent);
                galery.transform.localPosition = sdk_stand.Galeries[i].transform.localPosition;
                galery.transform.localRotation = sdk_stand.Galeries[i].transform.localRotation;
                galery.transform.localScale = sdk_stand.Galeries[i].transform.localScale;
                
                _galeries[i] = galery;
                
                Object.Destroy(sdk_stand.Galeries[i].gameObject);
            }
        }
        

        if (sdk_stand.Podiums.Length > 0)
        {
            _podiums = new ModelPodium[sdk_stand.Podiums.Length];
            for (int i = 0; i < sdk_stand.Podiums.Length; i++)
            {
                if (sdk_stand.Podiums[i] == null)
                {
                    continue;
                }

                ModelPodium podium = Object.Instantiate(
                    Resources.Load<ModelPodium>("ExhibitionContent/PodiumContent"),
                    sdk_stand.Podiums[i].transform.parent);
                podium.transform.localPosition = sdk_stand.Podiums[i].transform.localPosition;
                podium.transform.localRotation = sdk_stand.Podiums[i].transform.localRotation;
                podium.transform.localScale = sdk_stand.Podiums[i].transform.localScale;
                // Podiums also take their size and UI placement from the placeholder before it is
                // destroyed.
                podium.SetSizeAndUiPositionFromSDK(sdk_stand.Podiums[i]);
                
                _podiums[i] = podium;

                Object.Destroy(sdk_stand.Podiums[i].gameObject);
            }
        }

        // Without interior types the serialized _supportedInteriorTypes stay as they are.
        if (sdk_stand.SupportedInteriorTypes == null)
        {
            return;
        }

        if (sdk_stand.SupportedInteriorTypes.Length > 0)
        {
            _supportedInteriorTypes = new InteriorType[sdk_stand.SupportedInteriorTypes.Length];
            int curInterIndex = 0;
            foreach (var sdk_interiorType in sdk_stand.SupportedInteriorTypes)
            {
                // Each interior starts hidden; Initialize activates only the one that matches the
                // stand's AssetId.
                sdk_interiorType.TypeObjectsRoot.SetActive(false);

                InteriorType interiorType = new InteriorType();
                interiorType.TypeName = sdk_interiorType.TypeName;
                interiorType.TypeObjectsRoot = sdk_interiorType.TypeObjectsRoot;

                // The same placeholder swap as for the stand's own slots; an empty list keeps the
                // empty default array from InteriorType.
                if (sdk_interiorType.Galeries.Length > 0)
                {
                    interiorType.Galeries = new StandScreenGalery[sdk_interiorType.Galeries.Length];
                    for (int i = 0; i < sdk_interiorType.Galeries.Length; i++)
                    {
                        if (sdk_interiorType.Galeries[i] == null)
                        {
                            continue;
                        }

                        StandScreenGalery galery = Object.Instantiate(
                            Resources.Load<StandScreenGalery>("ExhibitionContent/StandScreenGalery"),
                            sdk_interiorType.Galeries[i].transform.parent);
                        galery.transform.localPosition = sdk_interiorType.Galeries[i].transform.localPosition;
                        galery.transform.localRotation = sdk_interiorType.Galeries[i].transform.localRotation;
                        galery.transform.localScale = sdk_interiorType.Galeries[i].transform.localScale;
                
                        interiorType.Galeries[i] = galery;
                
                        Object.Destroy(sdk_interiorType.Galeries[i].gameObject);
                    }
                }

                if (sdk_interiorType.Podiums.Length > 0)
                {
                    interiorType.Podiums = new ModelPodium[sdk_interiorType.Podiums.Length];
                    for (int i = 0; i < sdk_interiorType.Podiums.Length; i++)
                    {
                        if (sdk_interiorType.Podiums[i] == null)
                        {
                            continue;
                        }

                        ModelPodium podium = Object.Instantiate(
                            Resources.Load<ModelPodium>("ExhibitionContent/PodiumContent"),
                            sdk_interiorType.Podiums[i].transform.parent);
                        podium.transform.localPosition = sdk_interiorType.Podiums[i].transform.localPosition;
                        podium.transform.localRotation = sdk_interiorType.Podiums[i].transform.localRotation;
                        podium.transform.localScale = sdk_interiorType.Podiums[i].transform.localScale;
                        podium.SetSizeAndUiPositionFromSDK(sdk_interiorType.Podiums[i]);
                
                        interiorType.Podiums[i] = podium;

                        Object.Destroy(sdk_interiorType.Podiums[i].gameObject);
                    }
                }
                _supportedInteriorTypes[curInterIndex] = interiorType;
                curInterIndex++;
            }
        }
    }

    /// <summary>
    /// A hall has a fixed layout of three gallery slots and one podium, so data slots 1 to 3 and
    /// podium slot 1 map to them. A missing SDK slot leaves null, which InitContentViewers skips.
    /// </summary>
    public void SetAsConferenceHallFromSDK(VSDK_ConferenceHall sdkConferenceHall)
    {
        _standEnterTeleportPoint = sdkConferenceHall.EnterPoint;
        _conferenseHallSceneVisitorBlocker = sdkConferenceHall.ConferenseHallSceneVisitorBlocker;
        
        _galeries = new StandScreenGalery[3];
        
        if (sdkConferenceHall.GalerySlot1 != null)
        {
            StandScreenGalery galery = Object.Instantiate(
                Resources.Load<StandScreenGalery>("ExhibitionContent/StandScreenGalery"),
                sdkConferenceHall.GalerySlot1.transform.parent);
            galery.transform.localPosition = sdkConferenceHall.GalerySlot1.transform.localPosition;
            galery.transform.localRotation = sdkConferenceHall.GalerySlot1.transform.localRotation;
            galery.transform.localScale = sdkConferenceHall.GalerySlot1.transform.localScale;
                
            _galeries[0] = galery;
                
            Object.Destroy(sdkConferenceHall.GalerySlot1.gameObject);
        }

        if (sdkConferenceHall.GalerySlot2 != null)
        {
            StandScreenGalery galery = Object.Instantiate(
                Resources.Load<StandScreenGalery>("ExhibitionContent/StandScreenGalery"),
                sdkConferenceHall.GalerySlot2.transform.parent);
            galery.transform.localPosition = sdkConferenceHall.GalerySlot2.transform.localPosition;
            galery.transform.localRotation = sdkConferenceHall.GalerySlot2.transform.localRotation;
            galery.transform.localScale = sdkConferenceHall.GalerySlot2.transform.localScale;
                
            _galeries[1] = galery;
                
            Object.Destroy(sdkConferenceHall.GalerySlot2.gameObject);
        }

        if (sdkConferenceHall.GalerySlot3 != null)
        {
            StandScreenGalery galery = Object.Instantiate(
                Resources.Load<StandScreenGalery>("ExhibitionContent/StandScreenGalery"),
                sdkConferenceHall.GalerySlot3.transform.parent);
            galery.transform.localPosition = sdkConferenceHall.GalerySlot3.transform.localPosition;
            galery.transform.localRotation = sdkConferenceHall.GalerySlot3.transform.localRotation;
            galery.transform.localScale = sdkConferenceHall.GalerySlot3.transform.localScale;
                
            _galeries[2] = galery;
                
            Object.Destroy(sdkConferenceHall.GalerySlot3.gameObject);
        }

        _podiums = new ModelPodium[1];
        
        if (sdkConferenceHall.PodiumSlot != null)
        {
            ModelPodium podium = Object.Instantiate(
                Resources.Load<ModelPodium>("ExhibitionContent/PodiumContent"),
                sdkConferenceHall.PodiumSlot.transform.parent);
            podium.transform.localPosition = sdkConferenceHall.PodiumSlot.transform.localPosition;
            podium.transform.localRotation = sdkConferenceHall.PodiumSlot.transform.localRotation;
            podium.transform.localScale = sdkConferenceHall.PodiumSlot.transform.localScale;
            podium.SetSizeAndUiPositionFromSDK(sdkConferenceHall.PodiumSlot);
                
            _podiums[0] = podium;

            Object.Destroy(sdkConferenceHall.PodiumSlot.gameObject);
        }
    }
}

/// <summary>
/// Data for one interior variant: the name matched against AssetId, the root object it switches on,
/// and the extra galleries and podiums it adds. The arrays start empty, so the append loops in
/// Initialize also work when nothing was assigned.
/// </summary>
public class InteriorType
{
    public string TypeName;
    public GameObject TypeObjectsRoot;
    public StandScreenGalery[] Galeries = new StandScreenGalery[0];
    public ModelPodium[] Podiums = new ModelPodium[0];
}
