/*
 * Runs one exhibition session as a scene-level singleton: it loads the exhibition's Addressables
 * scene, builds the location, joins voice and multiplayer, spawns the local visitor, and tears
 * everything down on exit. StartExhibition must finish before most other members are used, because
 * they read the location, the local visitor, the group manager and the providers it sets up. After
 * that, the network client calls the public On* handlers with raw byte payloads, and these keep
 * the shared dictionaries of zones, seats, remote visitors, bunnies and teleports up to date.
 * Outgoing admin and group actions are passed straight on to the network client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Text;
using System.Threading.Tasks;
using Cinemachine;
using I2.Loc;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using UnityEngine.EventSystems;
using Lanrolin.Network;
using LanrolinSDK;
using VSDK_Location = LanrolinSDK.VSDK_Location;
using Object = UnityEngine.Object;

public class ExhibitionBehaviour : Singleton<ExhibitionBehaviour>
{
    /// <summary>
    /// Starts with an empty handler, so invoking it never hits a null delegate even when nothing
    /// else has subscribed.
    /// </summary>
    public event Action<string,string> ActiveZoneChangedEvent = (name,description) => { }; 
  

    [SerializeField]
    private ApplicationClientBehaviour _lanrolinNetworkClient;

    [SerializeField]
    private ExhibitionUI _ui;

    [SerializeField]
    private ExhibitionSoundEffectsController _soundPlayer;

    [SerializeField]
    private UserWorldviewBuilder _worldviewBuilder;

    /// <summary>
    /// Taken from the application singleton in StartExhibition and used afterwards for channel
    /// joins, muting and leaving.
    /// </summary>
    private ICommunicationProvider _communicationProvider;
    
    /// <summary>
    /// Zones keyed by Zone.Id, filled through RegisterAvailableZone; on a duplicate id the first
    /// zone is kept.
    /// </summary>
    private Dictionary<int, Zone> _avaliableZones = new Dictionary<int, Zone>();
    /// <summary>
    /// Seats keyed by SeatId, filled through RegisterAvailableSeatPlace and looked up by
    /// OnSeatStatusChanged and OnRemoteVisitorLeave.
    /// </summary>
    private Dictionary<int, SittingPlace> _avaliableSeats = new Dictionary<int, SittingPlace>();

    /// <summary>
    /// Remote visitors keyed by communication id, kept in step with the network-id map so a visitor
    /// can be found from a voice id or a network id.
    /// </summary>
    private Dictionary<string, Visitor> _otherVisitorsByCommunicationId = new Dictionary<string, Visitor>();
    /// <summary>
    /// This same dictionary instance is passed to the network client's Connect, so the client and
    /// this class share one view of remote visitors by network id.
    /// </summary>
    private Dictionary<int, Visitor> _otherVisitorsByNetworkId = new Dictionary<int, Visitor>();

    private List<Scene> _loadedExhibitionPartsScenes = new List<Scene>();

    /// <summary>
    /// Bunny objects spawned for remote visitors, keyed by network id; each visitor has at most
    /// one.
    /// </summary>
    private Dictionary<int, GameObject> _remoteBunnies = new Dictionary<int, GameObject>();
    
    /// <summary>
    /// Event teleport views created for remote visitors, keyed by the owner's network id and
    /// replaced whenever a new state message arrives.
    /// </summary>
    private Dictionary<int, GameObject> _remoteTeleports = new Dictionary<int, GameObject>();
    
    /// <summary>
    /// Indexed directly by the emoji id sent over the network; an id outside the list throws in
    /// ExpressEmojiVisual.
    /// </summary>
    [SerializeField]
    private List<Texture2D> _supportedEmojies;

    private Exhibition _exhibition;
    public ApplicationClientBehaviour Multiplayer => _lanrolinNetworkClient;

    public Visitor LocalVisitor { get; private set; }
    public ExhibitionUI UI => _ui;
    public Exhibition Exhibition => _exhibition;
    public ICommunicationProvider CommunicationProvider => _communicationProvider;
    public ExhibitionSoundEffectsController SoundPlayer => _soundPlayer;
    public Location CurrentLocation { get; private set; }

    //not null if in some zone
    public Zone CurrentConcreteZone { get; private set; }
    public VisitorsGroupHandler GroupManager { get; private set; }

    private bool m_SwitchCameraDelay;
    /// <summary>
    /// The single teleport the local visitor has placed; CreateTeleport destroys the previous one
    /// before making a new one.
    /// </summary>
    private EventTeleport _aliveSelfEventTeleport;

    /// <summary>
    /// Blocks re-entry into the leave methods, since several failure paths in StartExhibition can
    /// each ask to quit.
    /// </summary>
    private volatile bool _leaving;

    private void Start()
    {
        // Every zone change shows a localized alert for 3 seconds, made of the translated prefix
        // followed by the zone name.
        ActiveZoneChangedEvent += (string name,string description) =>
        {
            UI.ShowAllert(LocalizationManager.GetTranslation("AlertWindow/ChangeZone") + " \n " + name,3f);
        };
        
       
    }

    public void ResetCameraToHead()
    {
        _worldviewBuilder.ResetView();
    }

    /// <summary>
    /// Ordered startup: UI and providers, exhibition data and media, Addressables catalogs, scene
    /// download, location restore, voice entry, network join, local visitor, camera and sound. Each
    /// failing step logs and calls LeaveExhibitionAndQuit and returns, and any exception thrown
    /// inside the outer try does the same. The method is async void, so callers cannot await it;
    /// completion shows only when the loading window is hidden at the end.
    /// </summary>
    public async void StartExhibition(ExhibitionData exhibition)
    {
        var exLoadingWindow = _ui.SetActiveExhibitionLoadingWindow(true);
        UserSettings.ApplyLoadedSettings();
        
        _communicationProvider = Singleton<LanrolinApplication>.Instance.CommunicationProvider;
        GroupManager = new VisitorsGroupHandler();
        // Copies the role granted for this exhibition into the shared user profile, so other code
        // that reads the profile sees the current exhibition's role.
        Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.currentExhibitionAccessRole = (int)exhibition.LocalUserExhibitionAccessRole;

        _ui.Initialize(_communicationProvider, Singleton<LanrolinApplication>.Instance.InputProvider);
        // WaitForSeconds is awaited through UniTask, which delays the rest of startup by half a
        // second after the UI is initialized.
        await new WaitForSeconds(0.5f);
        
        try
        {
            _exhibition = new Exhibition();
            await _exhibition.Initialize(exhibition);

            await exhibition.LoadMedia();

            LocationData sceneLocation = _exhibition.GetStartLocation();
            
            // Unity's asset bundle cache has to be ready before Addressables can check or download
            // bundles, so this polls every 100 ms until it is.
            while (!Caching.ready)
            {
                Debug.Log("Wait caching");
                await Task.Delay(100);
            }
            
            // Each line of the remote list is one catalog location; every catalog is loaded before
            // updating so that all of them are known to Addressables.
            List<string> catalogs = await LoadCatalogsList();
            foreach (string catalog in catalogs)
            {
                // The false argument keeps the handle from being released automatically, so it is
                // released by hand after the await.
                var handle = Addressables.LoadContentCatalogAsync(catalog, false);
                await handle.Task;
                Addressables.Release(handle);
            }

            var downHandle = Addressables.UpdateCatalogs(true, catalogs, false);
            await downHandle.Task;
            Addressables.Release(downHandle);
            
            // Returns how many bytes still need downloading for the start scene; 0 means
            // everything is already cached.
            AsyncOperationHandle<long> sizeHandle = Addressables.GetDownloadSizeAsync(sceneLocation.AssetID);

            await sizeHandle.Task;

            long totalSize = sizeHandle.Result;

            float totalSizeMb = 0;
            
            if (sizeHandle.Status == AsyncOperationStatus.Succeeded)
            {
                // Converts bytes to megabytes, for example 52428800 bytes / 1024 / 1024 = 50 MB.
                totalSizeMb = totalSize / 1024f / 1024f;

                Addressables.Release(sizeHandle);
            }
            else
            {
                Debug.LogError($"Error while get scene asset size");

                Addressables.Release(sizeHandle);
                LeaveExhibitionAndQuit();
                return;
            }

            // If nothing needs downloading, only the generic loading label is shown; otherwise the
            // progress display starts at 0 out of the total size.
            if (totalSizeMb == 0)
            {
                exLoadingWindow.SetActiveLoadingLabel(true);
            }
            else
            {
                exLoadingWindow.SetTotalSize(totalSizeMb);
                exLoadingWindow.UpdateDownloadingTexts(0);
                exLoadingWindow.SetActiveDownloadProgress(true);    
            }
           
            
            // The coroutine cannot return values or take out parameters, so failure comes back
            // through this holder and the scene through the callback.
            var downloadSceneError = new ExceptionHolder();
            SceneInstance loadingScene = default;

            try
            {
                // Awaiting the IEnumerator runs it as a coroutine through UniTask and resumes here
                // once it finishes or stops early on failure.
                await DownloadSceneProcess(sceneLocation.AssetID, downloadSceneError, exLoadingWindow, sceneInstance => { loadingScene = sceneInstance; });
            }
            catch (Exception e)
            {
                LeaveExhibitionAndQuit();
                return;
            }

            if (downloadSceneError.HasError)
            {
                Debug.LogError($"Error while get scene asset size");

                if(downloadSceneError.Exception != null)
                    Debug.LogException(downloadSceneError.Exception);
                
                LeaveExhibitionAndQuit();
                return;
            }
            
            // Switches back to the plain loading label for the scene setup and network steps that
            // follow the download.
            exLoadingWindow.SetActiveLoadingLabel(true);
            exLoadingWindow.SetActiveDownloadProgress(false);

            Scene scene = loadingScene.Scene;

            // Looks the scene up again by name from SceneManager to get the loaded scene and its
            // root objects.
            Scene sceneByName = SceneManager.GetSceneByName(scene.name);
            if (!sceneByName.IsValid())
                throw new Exception($"Scene {sceneByName.name} is no valid");

            Location location = null;
            // The first root object that has a Location component wins; scenes built with the SDK
            // are converted only when no root Location exists.
            foreach (GameObject rootGameObject in sceneByName.GetRootGameObjects())
            {
                Location lc = rootGameObject.GetComponent<Location>();
                if (lc != null)
                {
                    location = lc;
                    break;
                }
            }

            if (location == null)
            {
                if (TryRestoreLocationFromSDK(sceneByName, out var sdkLocation))
                    location = sdkLocation;
                else
                    throw new Exception($"Scene {sceneByName.name} have no Location component on root scene game object");
            }

            CurrentLocation = location;
            
            // Made the active scene so objects created from now on, such as visitors and seats,
            // are placed in the exhibition scene.
            SceneManager.SetActiveScene(sceneByName);
            
            await location.Restore(sceneLocation,exhibition.ThemeName, exhibition.GlobalMedia, exhibition.BlimpText);
            
            await new WaitForSeconds(1f);
            _ui.InitializeLocationMap(location);
            
            // Voice has to be entered before the multiplayer connection; a false result ends the
            // session before any network connection is made.
            bool result = await _communicationProvider.EnterExhibition(_exhibition);

            if (!result)
            {
                Debug.LogError("Can not Initialize Vivox");
                LeaveExhibitionAndQuit();
                return;
            }
            else
            {
                var networkJoinResult = await _lanrolinNetworkClient.Connect(_otherVisitorsByNetworkId);

                if (networkJoinResult)
                {
                    networkJoinResult = await _lanrolinNetworkClient.JoinExhibition($"{exhibition.Id}");

                    if (networkJoinResult)
                    {
                        // Creation of the local visitor can finish later than this await, so the
                        // loop below polls every 100 ms until LocalVisitor is set.
                        await InstantiateLocalVisitor(location);

                        while (LocalVisitor == null)
                            await Task.Delay(100);
                    }
                    else
                    {
                        Debug.LogError($"Can't join to the exhibition {exhibition.Id}");
                        LeaveExhibitionAndQuit();
                        return;
                    }
                }
                else
                {
                    Debug.LogError($"Not connected to lanrolin runtime server");
                    LeaveExhibitionAndQuit();
                    return;
                }
            }
            
            // The worldview needs the local visitor, so it is set up only after the visitor
            // exists; operators get the operator view and everyone else the centered zoom view.
            _worldviewBuilder.Initialize(LocalVisitor,Singleton<LanrolinApplication>.Instance.InputProvider);

            if (exhibition.LocalUserExhibitionAccessRole == ExhibitionAccessRole.Operator)
            {
                _worldviewBuilder.SetActiveWorldviewBehaviourStrategy(EWorldviewType.Operator);
            }
            else
            {
                _worldviewBuilder.SetActiveWorldviewBehaviourStrategy(EWorldviewType.DefaultCenterZoom); 
            }
            
            await new WaitForSeconds(1f);

            Singleton<LanrolinApplication>.Instance.CloudProvider.Metric_ExhibitionEnter(exhibition.Id);
            if (Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.HasBunny)
            {
                _ui.SetBunnyOwn();
            }
            ((CinemachineBrain)Camera.main.GetComponent<CinemachineBrain>()).enabled = true;

            _soundPlayer.StartPlayingAmbient();
            
            // A GroupTransfer object exists only when a group creator moved here from another
            // location; its visitors are re-added in the background.
            var groupTransferObject = GameObject.FindGameObjectWithTag("GroupTransfer");
            if (groupTransferObject != null)
            {
                StartCoroutine(RestoreGroupProcess(groupTransferObject));
            }
            
            _ui.SetActiveExhibitionLoadingWindow(false);

        }
        catch (Exception e)
        {
            Debug.LogException(e);
            LeaveExhibitionAndQuit();
        }
    }
    
    /// <summary>
    /// Leaves a tagged carrier object holding the group name and member communication ids, which
    /// StartExhibition finds by tag after the next location loads. It does nothing unless the local
    /// visitor created the current group.
    /// </summary>
    public void CreateGroupTransfer()
    {
        if (GroupManager.Group == null || !GroupManager.Group.IsLocalVisitorCreator)
            return;
        
        var transferObject = new GameObject("GroupTransfer").AddComponent<BetweenLocationGroupTransfer>();
        transferObject.tag = "GroupTransfer";
        transferObject.GroupName = GroupManager.Group.Name;

        transferObject.UsersCommunicationIds = GroupManager.Group.Visitors.Select(v => v.Profile.CommunicationId).ToArray();
    }

    /// <summary>
    /// Returns false with a null zone when no zone with that id has been registered.
    /// </summary>
    public bool TryGetZoneById(int id, out Zone zone)
    {
        if (_avaliableZones.TryGetValue(id, out Zone foundZone))
        {
            zone = foundZone;
            return true;
        }

        zone = null;
        return false;
    }

    /// <summary>
    /// Downloads a plain-text list with one catalog location per line. A download error throws, and
    /// StartExhibition's outer catch then quits.
    /// </summary>
    private async Task<List<string>> LoadCatalogsList()
    {
        string url = LanrolinApplication.EXHIBITION_BUNDLES_CATALOGS_LINK;

        var request = Singleton<LanrolinApplication>.Instance.CloudProvider.ConfigureGetRequestHTTPS(url);
        await request.SendWebRequest();

        var result = new List<string>();

        // Success is judged only by the download handler's error being empty; an empty body gives
        // an empty list.
        if (string.IsNullOrEmpty(request.downloadHandler.error))
        {
            using StringReader sr = new StringReader(request.downloadHandler.text);
            
            string line;
            while ((line = sr.ReadLine()) != null)
                result.Add(line);
        }
        else
        {
            throw new ApplicationException("Error while loading catalogs list: " + url);
        }

        return result;
    }
    
    /// <summary>
    /// Converts SDK authoring components into runtime components on the same scene: a Location on
    /// the SDK root, global screen prefabs, stand and hall zones, public voice rooms and seats.
    /// Returns false only when no root object has a VSDK_Location.
    /// </summary>
    private bool TryRestoreLocationFromSDK(Scene scene, out Location location)
    {
        location = null;
        VSDK_Location sdkLocation = null;
        foreach (GameObject rootGameObject in scene.GetRootGameObjects())
        {
            sdkLocation = rootGameObject.GetComponent<VSDK_Location>();
            if (sdkLocation != null)
                break;
        }

        if (sdkLocation == null)
            return false;
        
        // The runtime Location is added next to the SDK component so it sits on the same root
        // object.
        location = sdkLocation.gameObject.AddComponent<Location>();


        var globalScreensHolders = new List<GlobalScreensHolder>();
        if (sdkLocation.GlobalScreens.Count > 0)
        {
            // Keeps the SDK nesting of holders, slots and screens: each SDK screen is replaced by
            // a prefab under the same parent with the same local position, rotation and scale, and
            // the SDK screen object is destroyed.
            foreach (var sdkGlobalHolder in sdkLocation.GlobalScreens)
            {
                var globalScreensHolder = new GlobalScreensHolder();
                globalScreensHolder.PositionTypeName = sdkGlobalHolder.PositionTypeName;

                foreach (var sdkGlobalScreensSlot in sdkGlobalHolder.Slots)
                {
                    var globalSlot = new GlobalScreensSlot();

                    foreach (var sdkGlobalScreen in sdkGlobalScreensSlot.Screens)
                    {
                        var globalScreenview =
                            Object.Instantiate(Resources.Load<GlobalScreenView>("ExhibitionContent/GlobalScreen"),
                                sdkGlobalScreen.transform.parent);

                        globalScreenview.SetConflictObjectsFromSdk(sdkGlobalScreen.ConflictObjects);
                        
                        globalScreenview.transform.localPosition = sdkGlobalScreen.transform.localPosition;
                        globalScreenview.transform.localRotation = sdkGlobalScreen.transform.localRotation;
                        globalScreenview.transform.localScale = sdkGlobalScreen.transform.localScale;

                        globalSlot.Screens.Add(globalScreenview);

                        Object.Destroy(sdkGlobalScreen.gameObject);
                    }
                    
                    globalScreensHolder.Slots.Add(globalSlot);
                }
           
                globalScreensHolders.Add(globalScreensHolder);
            }
        }
        

        location.SetFromSDK(globalScreensHolders, sdkLocation.StandPoints, sdkLocation.RespawnPoints, sdkLocation.InterestPoints);

        //stands
        List<VSDK_ZoneBase> zonesToDestroy = new List<VSDK_ZoneBase>();
        // Each stand point is either a stand or a conference hall. It is put on the Areas layer
        // and given a Zone and a StandView set up from the SDK data; points that are neither are
        // skipped.
        foreach (var sdkStandPoint in sdkLocation.StandPoints)
        {
            Component sdkStandPointChild = sdkStandPoint;
            VSDK_Stand sdkStand = sdkStandPointChild.GetComponent<VSDK_Stand>();
            VSDK_ConferenceHall sdkHall = sdkStandPointChild.GetComponent<VSDK_ConferenceHall>();

            if (sdkStand != null)
            {
                sdkStand.gameObject.layer = LayerMask.NameToLayer("Areas");
                
                sdkStand.gameObject.AddComponent<Zone>().SetFromSDK(sdkStand);
                sdkStand.gameObject.AddComponent<StandView>().SetAsStandFromSDK(sdkStand);
                // SDK zone components are only collected here and are destroyed after the
                // voice-zone pass, which reads each voice zone's ParentZone.
                zonesToDestroy.Add(sdkStand); 
            }
            else if (sdkHall != null)
            {
                sdkHall.gameObject.layer = LayerMask.NameToLayer("Areas");
                sdkHall.gameObject.AddComponent<Zone>().SetFromSDK(sdkHall);
                sdkHall.gameObject.AddComponent<StandView>().SetAsConferenceHallFromSDK(sdkHall);
                zonesToDestroy.Add(sdkHall);
            }
        }

        // Searches all loaded objects, not just this scene's roots, for voice zones. Each becomes
        // a PublicMeetingRoom linked to the Zone added to its parent zone's object in the loop
        // above.
        var publicMeetingSDK = Object.FindObjectsOfType<VSDK_VoiceZone>();

        if (publicMeetingSDK.Length > 0)
        {
            foreach (var sdkVoice in publicMeetingSDK)
            {
                var meetingComponent = sdkVoice.gameObject.AddComponent<PublicMeetingRoom>();
                meetingComponent.gameObject.layer = LayerMask.NameToLayer("Areas");
                
                meetingComponent.SetFromSDK(sdkVoice.ZoneName,sdkVoice.ZoneDescription,sdkVoice.ParentZone.GetComponent<Zone>());
                Object.Destroy(sdkVoice);
            }
        }

        foreach (var zoneToDestroy in zonesToDestroy)
        {
            UnityEngine.Object.Destroy(zoneToDestroy);
        }

        //seats
        foreach (var sdkSeat in sdkLocation.Seats)
        {
            sdkSeat.SetId();

            var seatingPlace = Instantiate(Resources.Load<SittingPlace>("ExhibitionContent/SittingPlace"));
            seatingPlace.transform.position = sdkSeat.transform.position;
            seatingPlace.transform.rotation = sdkSeat.transform.rotation;
            seatingPlace.SetIdFromSDK(sdkSeat.SeatId);
            
            UnityEngine.Object.Destroy(sdkSeat.gameObject);
        }

        return true;
    }

    /// <summary>
    /// Shared between StartExhibition and the download coroutine to report failure.
    /// </summary>
    private class ExceptionHolder
    {
        public bool HasError;
        public Exception Exception;
    }

    /// <summary>
    /// Loads the scene in Single mode, so previously loaded scenes are unloaded, and it is
    /// activated on load with priority 100. Progress is pushed to the loading window every 0.1 s.
    /// </summary>
    private IEnumerator DownloadSceneProcess(string key,ExceptionHolder error, ExhibitionLoadingWindow progressHandler,
        Action<SceneInstance> onCompleted = null)
    {
        AsyncOperationHandle<SceneInstance> operation = Addressables.LoadSceneAsync(key, LoadSceneMode.Single, true, 100);
        
        while (!operation.IsDone)
        {
            yield return new WaitForSeconds(0.1f);
            
            progressHandler.UpdateDownloadingTexts(operation.PercentComplete);
            
            // On a Failed status the error and its exception are recorded and the coroutine stops,
            // so onCompleted is never called.
            if (operation.Status == AsyncOperationStatus.Failed)
            {
                Debug.LogError("Error while get scene asset size");
                error.HasError = true;
                error.Exception = operation.OperationException;

                yield break;
            }
        }

        error.HasError = false;
        onCompleted?.Invoke(operation.Result);
    }

    /// <summary>
    /// Recreates the group under its old name, then every second re-adds each listed visitor once
    /// they have spawned here. It keeps polling until every listed visitor has been found.
    /// </summary>
    private IEnumerator RestoreGroupProcess(GameObject groupTransferObject)
    {
        var transferScript = groupTransferObject.GetComponent<BetweenLocationGroupTransfer>();

        GroupManager.CreateGroup(transferScript.GroupName);
       
        string[] usersIdList = transferScript.UsersCommunicationIds;
        
        // The id array is read before the carrier is destroyed, so the loop keeps working on it
        // afterwards.
        Destroy(groupTransferObject);

        var readdedUsersCounter = 0;

        while (readdedUsersCounter < usersIdList.Length)
        {
            yield return new WaitForSeconds(1f);

            for (var i = 0; i < usersIdList.Length; i++)
            {
                // Found entries are overwritten with string.Empty so each visitor is added to the
                // group and counted only once.
                if (usersIdList[i] == string.Empty) continue;

                var visitor = GetVisitorByCommunicationId(usersIdList[i]);

                if (visitor != null)
                {
                    GroupManager.VisitorGroupStatusChanged(visitor, true);
                    usersIdList[i] = string.Empty;
                    readdedUsersCounter++;
                }
            }
        }
    }

    /// <summary>
    /// Operators get a bare invisible body with a small character controller; all other roles get a
    /// full avatar from AvatarLanrolinBuilder with network id 0. Both paths tell the network client
    /// about the local visitor once it exists.
    /// </summary>
    public async Task InstantiateLocalVisitor(Location sceneLocation)
    {
        Debug.Log($"Access role: {Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.AccessRole}");
        // The branch reads the profile's AccessRole, which may differ from the per-exhibition role
        // StartExhibition stores in currentExhibitionAccessRole.
        if(Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.AccessRole == ExhibitionAccessRole.Operator)
        {
            GameObject visitorBody = new GameObject("OperatorBody");
            visitorBody.tag = "Player";
            visitorBody.SetLayerRecursively(LayerMask.NameToLayer("Player"));
            var spawnPoint = sceneLocation.GetSpawnPoint();
            LocalVisitor = visitorBody.AddComponent<Visitor>();
            LocalVisitor.transform.position = spawnPoint.position;
            LocalVisitor.transform.rotation = spawnPoint.rotation;

            LocalVisitor._particleSystem =
                UnityEngine.Object.Instantiate(Resources.Load<ParticleSystem>("EmojiParticleEmitter"),
                    visitorBody.transform);
            // The emoji emitter sits 0.5 units above the operator body's origin.
            LocalVisitor._particleSystem.transform.localPosition = new Vector3(0, 0.5f, 0);

            visitorBody.AddComponent<VisitorViewSynchronizer>();
            // The Rigidbody has gravity turned off, and the CharacterController is a 0.25 high,
            // 0.25 radius capsule centred on the body.
            visitorBody.AddComponent<Rigidbody>().useGravity = false;
            LocalVisitor._characterController = visitorBody.AddComponent<CharacterController>();
            LocalVisitor._characterController.slopeLimit = 40;
            LocalVisitor._characterController.center = Vector3.zero;
            LocalVisitor._characterController.height = 0.25f;
            LocalVisitor._characterController.radius = 0.25f;

            LocalVisitor.Initialize(true,
                Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile);

            _lanrolinNetworkClient.SendLocalVisitorInstance();
        }
        else
        {
            LocalVisitor = await new AvatarLanrolinBuilder(Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile, 0).BuildAvatar(true);
            _lanrolinNetworkClient.SendLocalVisitorInstance();
        }
    }

    /// <summary>
    /// Returns null when the id is unknown, including for the local visitor, who is never stored in
    /// this map.
    /// </summary>
    public Visitor GetVisitorByCommunicationId(string communicationId)
    {
        if (_otherVisitorsByCommunicationId.TryGetValue(communicationId, out Visitor visitor))
            return visitor;
        else
            return null;
    }
    
        
    public Visitor GetVisitorByNetworkId(int networkId)
    {
        if (_otherVisitorsByNetworkId.TryGetValue(networkId, out Visitor visitor))
            return visitor;
        else
            return null;
    }
    
    /// <summary>
    /// Called by the network layer when a remote visitor appears. Operators get a bare body at the
    /// spawn point; everyone else gets an avatar that is awaited and then registered. Because this
    /// is async void, callers cannot wait for the visitor to be registered.
    /// </summary>
    public async void OnRemoteVisitorInstance(int networkId, UserProfile profile)
    {

        if(profile.AccessRole == ExhibitionAccessRole.Operator)
        {
            GameObject visitorBody = new GameObject("OperatorBody");
            
            visitorBody.SetLayerRecursively(LayerMask.NameToLayer("RemoteVisitor"));
            
            var spawnPoint = Instance.CurrentLocation.GetSpawnPoint();
            
            Visitor visitor = visitorBody.AddComponent<Visitor>();
            
            visitor.transform.position = spawnPoint.position;
            visitor.transform.rotation = spawnPoint.rotation;

            visitorBody.AddComponent<VisitorViewSynchronizer>();
            visitor._particleSystem = UnityEngine.Object.Instantiate(Resources.Load<ParticleSystem>("EmojiParticleEmitter"), visitorBody.transform);
            visitor._particleSystem.transform.localPosition = Vector3.zero;
            
            
            profile.InitializeRemote(visitor, networkId);

            visitor.Initialize(false, profile);
            visitorBody.name = $"Operator_{networkId}_{profile.CommunicationId}_{profile.DisplayName}";

            // For a remote operator a duplicate network id is only logged and the earlier visitor
            // stays mapped, while a duplicate communication id is remapped to the new one. Neither
            // old object is destroyed here.
            if (_otherVisitorsByNetworkId.ContainsKey(networkId)) //double spawn of same remote visitor found, maybe if remote visitor left on loading, or we loose exit message on low connection\
            {
                Debug.LogError("Player with same network ID already was created: " +
                               _otherVisitorsByNetworkId[networkId].Profile.DisplayName);
            }
            else
            {
                _otherVisitorsByNetworkId.Add(networkId, visitor);
            }

            if (_otherVisitorsByCommunicationId.ContainsKey(profile.CommunicationId))
            {
                Debug.LogError("Player with same Communication ID already was created: " +
                               _otherVisitorsByCommunicationId[profile.CommunicationId].Profile.DisplayName);

                _otherVisitorsByCommunicationId.Remove(profile.CommunicationId);
            }

            _otherVisitorsByCommunicationId.Add(profile.CommunicationId, visitor);
        }
        else
        {
            var builder = new AvatarLanrolinBuilder(profile, networkId);
            Visitor visitor = await builder.BuildAvatar(false);
            profile.InitializeRemote(visitor,networkId);
        
            RegisterRemoteVisitor(networkId,visitor);
        }
        
    }

    /// <summary>
    /// Makes both maps point to the new visitor. Any earlier visitor under the same network id or
    /// communication id has its GameObject destroyed at once. For example, if network id 5 spawns
    /// again after a lost leave message, the old body for 5 is removed before the new one is
    /// stored.
    /// </summary>
    private void RegisterRemoteVisitor(int networkId, Visitor remoteVisitor)
    {
        if (_otherVisitorsByNetworkId.ContainsKey(networkId)) //double spawn of same remote visitor found, maybe if remote visitor left on loading, or we loose exit message on low connection\
        {
            if (_otherVisitorsByNetworkId[networkId] != null)
            {
                DestroyImmediate(_otherVisitorsByNetworkId[networkId].gameObject);
            }
            _otherVisitorsByNetworkId.Remove(networkId);
        }

        if (_otherVisitorsByCommunicationId.ContainsKey(remoteVisitor.Profile.CommunicationId))
        {
            if (_otherVisitorsByCommunicationId[remoteVisitor.Profile.CommunicationId] != null)
            {
                DestroyImmediate(_otherVisitorsByCommunicationId[remoteVisitor.Profile.CommunicationId].gameObject);
            }
            _otherVisitorsByCommunicationId.Remove(remoteVisitor.Profile.CommunicationId);
        }

        _otherVisitorsByNetworkId.Add(networkId, remoteVisitor);
        _otherVisitorsByCommunicationId.Add(remoteVisitor.Profile.CommunicationId, remoteVisitor);
    }

    /// <summary>
    /// Removes every trace of a departed remote visitor: group membership, with an alert for the
    /// group creator, the body and both map entries, its bunny, its event teleport, and the seat it
    /// took.
    /// </summary>
    public void OnRemoteVisitorLeave(int networkId)
    {
        if (_otherVisitorsByNetworkId.TryGetValue(networkId, out Visitor visitor))
        {
            if (GroupManager.Group != null)
            {
                if(GroupManager.Group.IsLocalVisitorCreator)
                    UI.ShowAllert($"Пользователь: {visitor.Profile.DisplayName}\n  покинул группу.",3f);
                
                GroupManager.Group.RemoveVisitor(visitor);
            }

            visitor.Destroy();
            _otherVisitorsByNetworkId.Remove(networkId);
            _otherVisitorsByCommunicationId.Remove(visitor.Profile.CommunicationId);
        }

        if (_remoteBunnies.ContainsKey(networkId))
        {
            UnityEngine.Object.Destroy(_remoteBunnies[networkId]);
            _remoteBunnies.Remove(networkId);
        }
        
        RemoveEventTeleportView(networkId);

        // Only the first seat whose last occupant has this network id is freed, by making it
        // active again.
        var seat = _avaliableSeats.Values.ToList().Find(s => s.LastVisitorSeatedId == networkId);
        if (seat != null)
        {
            seat.SetActive(true);
        }
    }
    #region Zones

    /// <summary>
    /// Zone ids are unique keys; removing an id that is not registered does nothing.
    /// </summary>
    public void UnregisterAvailableZone(Zone zone)
    {
        _avaliableZones.Remove(zone.Id);
    }
    
    public void RegisterAvailableZone(Zone zone)
    {
        if (!_avaliableZones.TryAdd(zone.Id, zone))
        {
            Debug.LogError($"Can not add zone: {zone.Id} {zone.Name}");
        }
    }
    
    public void RegisterAvailableSeatPlace(SittingPlace seat)
    {
        if (!_avaliableSeats.TryAdd(seat.SeatId, seat))
        {
            Debug.LogError($"Can not add seat: {seat.SeatId}");
        }
    }

    /// <summary>
    /// States for zones that are not registered are dropped without logging.
    /// </summary>
    public void SetZoneContentStateFromRemote(int zoneId,int layerId, int contentId, ArraySegment<byte> data, int offset)
    {
        if (_avaliableZones.TryGetValue(zoneId, out var zone))
        {
            zone.UpdateContentStateFromRemote(layerId, contentId, data, offset);
        }
    }

    public void OnLocalVisitorSwitchZoneState(string zoneId, bool isIn)
    {
        _lanrolinNetworkClient.SendLocalZoneSwitch(zoneId,isIn);
    }

    /// <summary>
    /// Payload: int32 name length, UTF-8 zone name, int32 SIP length, UTF-8 SIP number; for a known
    /// numeric zone it is followed by int32 layer count and, per layer, int32 item count and items
    /// of int32 id, int32 size and bytes. Ints use BitConverter's machine byte order. For example,
    /// name "7" advances offset by 4 + 1 before the SIP field.
    /// </summary>
    public void OnLocalVisitorChangeZone(ArraySegment<byte> data, int offset)
    {
        int nameSize = BitConverter.ToInt32(data.Array, offset);
        offset += 4;
        string zoneName = Encoding.UTF8.GetString(data.Array, offset,nameSize);
        offset += nameSize;

        int sipNumberSize = BitConverter.ToInt32(data.Array, offset);
        offset += 4;
        string sipNumber = Encoding.UTF8.GetString(data.Array, offset, sipNumberSize);
        offset += sipNumberSize;
        
        bool isMutedZone = false;

        ZoneSoundType zoneSound = ZoneSoundType.Default;
        string[] additionalEffectChannels = null;
        
        // "Global" means the visitor left all zones. The concrete zone is cleared, sound is forced
        // to 3D, jumping is unblocked, and with SIP the exhibition's own number replaces the
        // received one.
        if (zoneName == "Global")
        {
            if (Singleton<LanrolinApplication>.Instance.CommunicationType == CommunicationProviderType.SIP)
            {
                sipNumber = _exhibition.Data.Sip_number;
            }

            zoneSound = ZoneSoundType.Force_3D;
            CurrentConcreteZone = null;
            InvokeZoneChangedEvent(zoneName);
            Singleton<LanrolinApplication>.Instance.InputProvider.SetPlayerJumpBlocking(false);
        }
        else
        {
            // A name that is not a number, or an id with no registered zone, skips the zone
            // branch. The channel is then joined with the received SIP number and default
            // settings, and CurrentConcreteZone stays as it was.
            if (Int32.TryParse(zoneName, out int zoneId))
            {
                if (_avaliableZones.TryGetValue(zoneId, out Zone zone))
                {
                    if (Singleton<LanrolinApplication>.Instance.CommunicationType == CommunicationProviderType.SIP)
                    {
                        sipNumber = zone.ZoneView.Data.Sip_number;
                    }

                    isMutedZone = zone.IsMutedZone;
                    zoneSound = zone.ZoneSoundType;

                    // Conference halls add a questions channel named from the SIP number plus
                    // ".Questions" and block jumping. Only the Global branch lifts that block
                    // again.
                    if (zone.ZoneView.IsConferenceHall)
                    {
                        additionalEffectChannels = new[] {sipNumber + ".Questions"};
                        Singleton<LanrolinApplication>.Instance.InputProvider.SetPlayerJumpBlocking(true);
                    }
                
                    
                    int totalCountContent = BitConverter.ToInt32(data.Array, offset);
                    offset += 4;

                    // The outer loop index i is used as the layer id, so layers are given by their
                    // order in the payload.
                    for (int i = 0; i < totalCountContent; i++)
                    {
                        int layerContent = BitConverter.ToInt32(data.Array, offset);
                        offset += 4;

                        for (int j = 0; j < layerContent; j++)
                        {
                            int contentId = BitConverter.ToInt32(data.Array, offset);
                            offset += 4;

                            int contentSize = BitConverter.ToInt32(data.Array, offset);
                            offset += 4;
                        
                            // Each content state is copied into its own array, so the zone gets a
                            // segment starting at 0 no matter where it sat in the packet.
                            var dataArray = new byte[contentSize];
                            Buffer.BlockCopy(data.Array, offset,dataArray,0 ,contentSize);
                        
                            zone.UpdateContentStateFromRemote(i,contentId, new ArraySegment<byte>(dataArray),0);

                            offset += contentSize;
                        }
                    }

                    CurrentConcreteZone = zone;
                    InvokeZoneChangedEvent(zone.Name,zone.ZoneView.Description);
                }
            }
        }
        // Every path ends by joining the voice channel chosen above with its mute flag, extra
        // channels and sound type.
        _communicationProvider.JoinToChannel(sipNumber,isMutedZone,additionalEffectChannels,zoneSound);
    }
    #endregion
    
    #region Emoji
    public void InvokeZoneChangedEvent(string zoneName, string description = "")
    {
        ActiveZoneChangedEvent?.Invoke(zoneName,description);
    }

    /// <summary>
    /// Only sends the emoji id; the visual appears through ExpressEmojiVisual.
    /// </summary>
    public void ExpressEmoji(int emojiSpriteID)
    {
        _lanrolinNetworkClient.SendExpressEmoji(emojiSpriteID);
    }

    /// <summary>
    /// A null visitor means the local visitor. The id is an index into _supportedEmojies.
    /// </summary>
    public void ExpressEmojiVisual(int emojiSpriteID, Visitor visitor = null)
    {
        if (visitor == null)
            LocalVisitor.ExpressEmoji(_supportedEmojies[emojiSpriteID]);
        else
            visitor.ExpressEmoji(_supportedEmojies[emojiSpriteID]);
    }
    #endregion
    
    #region Other

    /// <summary>
    /// Payload: int32 network id, then a bool byte. A bunny is spawned only for a known remote
    /// visitor without one, 1.5 units in front of them and turned 180 degrees to face them. For
    /// example, a visitor at the origin facing +Z with yaw 30 gets a bunny at (0, 0, 1.5) with yaw
    /// 210.
    /// </summary>
    public void OnBunnyActive(ArraySegment<byte> data, int offset)
    {
        int remoteUserId = BitConverter.ToInt32(data.Array, offset);
        offset += 4;

        bool isActive = BitConverter.ToBoolean(data.Array, offset);
        if (isActive)
        {
            if (_otherVisitorsByNetworkId.ContainsKey(remoteUserId))
            {
                if (!_remoteBunnies.ContainsKey(remoteUserId))
                {
                    var position = _otherVisitorsByNetworkId[remoteUserId].transform.position +
                                   _otherVisitorsByNetworkId[remoteUserId].transform.forward * 1.5f;
                    var rotationEuler = _otherVisitorsByNetworkId[remoteUserId].transform.rotation.eulerAngles;
                    rotationEuler.y += 180f;
                    var newBunny = Instantiate(Resources.Load<GameObject>("Bunny"));
                    newBunny.transform.position = position;
                    newBunny.transform.rotation = Quaternion.Euler(rotationEuler);
                    _remoteBunnies.Add(remoteUserId,newBunny);
                }
            }
        }
        else
        {
            if (_remoteBunnies.ContainsKey(remoteUserId))
            {
                Destroy(_remoteBunnies[remoteUserId]);
                _remoteBunnies.Remove(remoteUserId);
            }
        }
    }

    /// <summary>
    /// Tells the stand with that id whether the local visitor is currently in its zone, so it can
    /// update its content list accordingly.
    /// </summary>
    public void OnStandContentListChanged(int standId)
    {
        var targetStand = CurrentLocation.Stands.Find(s => s.ID == standId);

        var isSameZone = CurrentConcreteZone == targetStand.Zone;
        
        targetStand.UpdateContentsList(isSameZone);
    }

    /// <summary>
    /// Keeps a single self teleport: any old one is destroyed, a new view is placed 2 units in
    /// front of the local visitor, and the event id is sent as a 4-byte packet with the active
    /// flag.
    /// </summary>
    public void CreateTeleport(ExhibitionData data)
    {
        if (_aliveSelfEventTeleport != null)
        {
            Destroy(_aliveSelfEventTeleport.gameObject);
            _aliveSelfEventTeleport = null;
        }

        Vector3 mainPosition = LocalVisitor.transform.position + LocalVisitor.transform.forward * 2f;

        _aliveSelfEventTeleport = CreateEventTeleportView(data,mainPosition);
        
        List<byte> packet = new List<byte>();
        packet.AddRange(BitConverter.GetBytes(data.Id));
        
        _lanrolinNetworkClient.SendEventTeleportChange(true,packet);
    }

    /// <summary>
    /// The deactivation message is sent only if a self teleport actually existed.
    /// </summary>
    public void DeleteSelfTeleport()
    {
        if (_aliveSelfEventTeleport != null)
        {
            Destroy(_aliveSelfEventTeleport.gameObject);
            _aliveSelfEventTeleport = null;
            
            _lanrolinNetworkClient.SendEventTeleportChange(false,null);
        }
    }

    /// <summary>
    /// Payload: int32 owner network id, a 1-byte active flag, then an int32 event id when active.
    /// The owner's old view is removed first, so an inactive message just clears it.
    /// </summary>
    public async void OnTeleportEventChanged(ArraySegment<byte> data, int offset)
    {
        int remoteId = BitConverter.ToInt32(data.Array, offset);
        offset += 4;
        
        bool isTeleportActive = BitConverter.ToBoolean(data.Array, offset);
        offset += 1;
        
        RemoveEventTeleportView(remoteId);

        if (isTeleportActive)
        {
            int eventId = BitConverter.ToInt32(data.Array, offset);
            var eventData = await Singleton<LanrolinApplication>.Instance.CloudProvider.TryGetExhibitionInfo(eventId);
            if (eventData == null)
            {
                Debug.LogError($"Can not access to evnt with id: {eventId}");
                return;
            }
            
            await eventData.LoadPreview();
            
            // The owner may have left while event info loaded; then no view is created.
            if (!_otherVisitorsByNetworkId.TryGetValue(remoteId, out Visitor remoteVisitor))
                return;
            var visitorTransform = remoteVisitor.transform;
            var mainPosition = visitorTransform.position + visitorTransform.forward * 2f;
            var teleportView = CreateEventTeleportView(eventData,mainPosition);
            
            // Removed again because another message for the same owner may have added a view
            // during the awaits, and Add would throw on a duplicate key.
            RemoveEventTeleportView(remoteId);
            _remoteTeleports.Add(remoteId,teleportView.gameObject);
        }
    }

    /// <summary>
    /// Names the instance after the event id and name so views can be told apart in the hierarchy.
    /// </summary>
    private EventTeleport CreateEventTeleportView(ExhibitionData data,Vector3 targetPosition)
    {
        var view = Instantiate(Resources.Load<EventTeleport>("EventTeleport"),targetPosition,Quaternion.identity);
        view.Initialize(data);
        view.gameObject.name = $"Event teleport to event: {data.Id}_{data.Name}";
        return view;
    }

    private void RemoveEventTeleportView(int remoteUserId)
    {
        if (_remoteTeleports.ContainsKey(remoteUserId))
        {
            Destroy(_remoteTeleports[remoteUserId]);
            _remoteTeleports.Remove(remoteUserId);
        }
    }
    
    /// <summary>
    /// Payload: int32 remote id, int32 seat id, 1-byte busy flag. A busy seat is switched off and
    /// tagged with the remote id as its last occupant.
    /// </summary>
    public void OnSeatStatusChanged(ArraySegment<byte> data, int offset)
    {
        int remoteId = BitConverter.ToInt32(data.Array, offset);
        offset += 4;

        int seatId = BitConverter.ToInt32(data.Array, offset);
        offset += 4;

        bool isBusy = BitConverter.ToBoolean(data.Array, offset);
        offset += 1;
        
        if (_avaliableSeats.TryGetValue(seatId, out var seat))
        {
            seat.SetActive(!isBusy,remoteId); //if its taken, it disabled
        }
        else
        {
            Debug.LogError($"Can not set network status for seat: {seatId}");
            return;
        }
    }

    /// <summary>
    /// Shows the alert for 3 seconds and waits the same 3 seconds before switching. It then fetches
    /// the event, leaves a group carrier, which only happens for the group creator, and changes the
    /// event.
    /// </summary>
    private async void OnChangeEventWithGroup(int eventId)
    {
        UI.ShowAllert("Администратор группы инициировл перемещение в другую локацию!",3f);
        await Task.Delay(3000);
                   
        var eventData = await Singleton<LanrolinApplication>.Instance.CloudProvider.TryGetExhibitionInfo(eventId);
        if (eventData == null)
        {
            Debug.LogError($"Can not access to event with id: {eventId}");
            return;
        }

        CreateGroupTransfer();
        Singleton<LanrolinApplication>.Instance.ChangeEventTo(eventData);
    }
    
    /// <summary>
    /// The first int32 selects the message type and the rest is that type's payload. Types not
    /// handled here are ignored.
    /// </summary>
    public void OnPersonalMessageReceived(ArraySegment<byte> data, int offset)
    {
        var messageType = (PersonalMessageType) BitConverter.ToInt32(data.Array, offset);
        offset += 4;

        switch (messageType)
        {
            case PersonalMessageType.MuteForAll:
                _communicationProvider.SetLocalMute(true,true);
                break;
            case PersonalMessageType.UnmuteForAll:
                _communicationProvider.SetLocalMute(false,true);
                break;
            case PersonalMessageType.KickFromExhibition:
                Multiplayer.Disconnect();
                break;
            case PersonalMessageType.TeleportToAdmin:
                // TeleportToAdmin carries the admin's network id; the local visitor moves to that
                // visitor's transform if they are known.
                int adminRemoteId = BitConverter.ToInt32(data.Array, offset);
                offset += 4;

                if (_otherVisitorsByNetworkId.TryGetValue(adminRemoteId, out Visitor visitor))
                {
                    LocalVisitor.TeleportTo(visitor.transform);
                }
                else
                {
                    Debug.LogError($"Can not find admin");
                }
                break;
            case PersonalMessageType.GroupStatus:
                var status = BitConverter.ToBoolean(data.Array, offset);
                offset += 1;
                
                // For joining, every byte after the status flag up to the end of the underlying
                // array is handed to the group manager as group data.
                if (status)
                {
                    byte[] groupData = new byte[data.Array.Length - offset];
                    Buffer.BlockCopy(data.Array,offset,groupData,0,groupData.Length);

                    GroupManager.EnterInGroup(groupData);
                }
                else
                {
                    GroupManager.ExitFromGroup();
                }
                break;
            case PersonalMessageType.TeleportToInterestPoint:
                
                // Two int32 indices pick an interest point and then one of its visitor points;
                // out-of-range values throw.
                int interestIndex = BitConverter.ToInt32(data.Array, offset);
                offset += 4;

                int pointIndex = BitConverter.ToInt32(data.Array, offset);
                offset += 4;

                LocalVisitor.TeleportTo(CurrentLocation.InterstPoints[interestIndex].VisitorsPoints[pointIndex]);
                break;
            case PersonalMessageType.ChangeLocationWithGroup:
                
                int eventId = BitConverter.ToInt32(data.Array, offset);

                OnChangeEventWithGroup(eventId);
                break;
            case PersonalMessageType.ChangeGaleryFullscreenMode:
                var standId = BitConverter.ToInt32(data.Array, offset);
                offset += 4;
                
                var slotId = BitConverter.ToInt32(data.Array, offset);
                offset += 4;
                
                // Payload is int32 stand id, int32 slot id and a bool, forwarded to the same
                // handler used for gallery sync.
                var galeryFullscreenMode = BitConverter.ToBoolean(data.Array, offset);;
                
                OnGaleryFullscreenModeSynchronizeFromRemote(standId, slotId, galeryFullscreenMode);
                break;
        }
    }

    #endregion
    #region Admin Logic

    /// <summary>
    /// The admin methods below only pass their arguments on to the network client; the target
    /// visitor is given by network id.
    /// </summary>
    public void SendTeleportToAdmin(int remoteId)
    {
        _lanrolinNetworkClient.SendTeleportToAdmin(remoteId);
    }

    public void SendTeleportToInterestPoint(int remoteId, int pointId, int pointIndex)
    {
        _lanrolinNetworkClient.SendTeleportToInterestPoint(remoteId,pointId, pointIndex);
    }

    public void SendKick(int remoteId)
    {
        _lanrolinNetworkClient.SendKickVisitor(remoteId);
    }

    public void SendMuteForAll(int remoteId)
    {
        _lanrolinNetworkClient.SendMuteVisitorForAll(remoteId);
    }

    public void SendUnmuteForAll(int remoteId)
    {
        _lanrolinNetworkClient.SendUnMuteVisitorForAll(remoteId);
    }

    /// <summary>
    /// The network client reports the mute status through onCompleted.
    /// </summary>
    public void UpdateMuteStatus(int remoteId, Action<bool> onCompleted)
    {
        _lanrolinNetworkClient.GetVisitorMuteStatus(remoteId, onCompleted);
    }

    public void SendGroupStatusChange(byte[] groupData, Visitor visitor, bool enter)
    {
        _lanrolinNetworkClient.SendGroupStatus(groupData,visitor.Profile.RemoteId,enter);
    }

    public void SendChangeLocationForGroup(Visitor visitor, int exhibitionId)
    {
        _lanrolinNetworkClient.SendChangeLocationForGroup(visitor.Profile.RemoteId, exhibitionId);
    }
    
    /// <summary>
    /// Only the group creator sends; one message goes to each member of the group.
    /// </summary>
    public void SynchronizeGaleryFullscreenStateInGroup(int standNumber, int slotNumber, bool isFullscreenGaleryActive)
    {
        if (GroupManager.Group != null && GroupManager.Group.IsLocalVisitorCreator)
        {
            foreach (Visitor visitor in GroupManager.Group.Visitors)
            {
                _lanrolinNetworkClient.SendGaleryFullscreenStateForGroup(visitor.Profile.RemoteId, standNumber, slotNumber, isFullscreenGaleryActive);
            }
        }
    }

    /// <summary>
    /// Applied only when the local visitor is in the stand's zone, compared by zone Id; a missing
    /// stand or gallery slot is logged and ignored.
    /// </summary>
    public void OnGaleryFullscreenModeSynchronizeFromRemote(int standNumber, int slotNumber, bool isFullscreenGaleryActive)
    {
        var stand = CurrentLocation.Stands.FirstOrDefault(stand => stand.ID == standNumber);
        if (stand == null)
        {
            Debug.LogError($"Can not find stand {standNumber} for sync galery fullscreen state");
            return;
        }

        if (LocalVisitor.CurrentZone != null && LocalVisitor.CurrentZone.Id == stand.Zone.Id)
        {
            var galeryOnStand = stand.Galeries.FirstOrDefault(galery => galery.SlotNumber == slotNumber);
            if (galeryOnStand == null)
            {
                Debug.LogError($"Can not find galery {slotNumber} on stand {standNumber} for sync galery fullscreen state");
                return;
            }
            galeryOnStand.SetFullscreenModeFromRemote(isFullscreenGaleryActive);
        }
    }
    #endregion
    
    #region ExitLogic

    /// <summary>
    /// Leaves voice and multiplayer and then quits the application. The _leaving flag makes
    /// repeated calls from the various StartExhibition failure paths return early.
    /// </summary>
    public async void LeaveExhibitionAndQuit()
    {
        if (_leaving)
            return;

        _leaving = true;
        Singleton<LanrolinApplication>.Instance.CloudProvider.Metric_ExhibitionExit(Exhibition.Data.Id);
        await _communicationProvider.Uninitialize();   
        
        _lanrolinNetworkClient.Disconnect();
        
        LanrolinApplication.Quit();
    }

    /// <summary>
    /// Leaves without quitting: it disposes of the worldview, gallery cache and input state, leaves
    /// voice and the network, destroys the local visitor and then this object. The flag is cleared
    /// at the end so a later session can leave again.
    /// </summary>
    public async Task LeaveExhibition()
    {
        if (_leaving)
            return;

        _leaving = true;
        
        _worldviewBuilder.Destroy();
        
        StandScreenGalery.ClearGaleryesCache();

        Singleton<LanrolinApplication>.Instance.InputProvider.ResetProvider();

        Singleton<LanrolinApplication>.Instance.CloudProvider.Metric_ExhibitionExit(Exhibition.Data.Id);
        
        await _communicationProvider.LeaveExhibition();

        _lanrolinNetworkClient.Disconnect();
        
        LocalVisitor.Destroy();
        
        Destroy(gameObject);

        _leaving = false;
    }
    #endregion
}
