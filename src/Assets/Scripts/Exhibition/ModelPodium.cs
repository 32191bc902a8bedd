/*
 * Shows one 3D model at a time from a gallery slot's list of model resources on a stand podium,
 * and keeps the choice and animation state in step with other visitors. Selection events from the
 * resources, UI clicks and incoming network frames all lead to ChangeResource. In shared mode they
 * do not load anything directly: they serialize the requested index and flags, and the load
 * happens when a frame arrives in Deserialize. ChangeResource asks the parent stand for permission
 * before each load. It then frames and scales the loaded model with CorrectPivotAndScale and
 * reports the new model and its animations through ResourceChangedEvent.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Object = System.Object;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Events;
using TriLibCore;
using TriLibCore.Extensions;
using TMPro;


/// <summary>
/// Initialize must run before the zone events or Deserialize reach this podium, because it builds
/// the resource list and subscribes to the zone.
/// </summary>
public class ModelPodium : NetworkContent
{
    /// <summary>
    /// Raised after each finished change; both arguments are null when the podium is cleared to no
    /// model.
    /// </summary>
    public Action<MediaResource, AnimationExtension> ResourceChangedEvent;

    [SerializeField] private Transform _spawnPoint;
    [SerializeField] private Vector3 _size;
    [SerializeField] private GameObject _settingsButton;
    [SerializeField] private TMP_Text _contentDescriptionText;

    /// <summary>
    /// Replaces the fit-to-podium scale in CorrectPivotAndScale when _hasCustomScale is set by
    /// SetSizeAndUiPositionFromSDK.
    /// </summary>
    private float _customScaleMultiplayer = 1f;
    private bool _hasCustomScale;
    private PodiumSettingsWindow _settingsWindow;

    private List<MediaResource> _resources = new List<MediaResource>();
    /// <summary>
    /// Index of the model actually shown, or -1 for none.
    /// </summary>
    private int _currentResourceNumber = -1;
    /// <summary>
    /// Requested index, which can run ahead of _currentResourceNumber while a load or a network
    /// round trip is pending; Serialize sends this value rather than the shown one.
    /// </summary>
    private int _potencialResourceNumber = -1;

    public bool IsModelLoading { get; private set; }
    /// <summary>
    /// Cleared only by the callback passed to the parent stand's RequestLoadModelAccept;
    /// ChangeResource polls it before loading.
    /// </summary>
    private bool _loadingBlockedByParent = true;

    /// <summary>
    /// Requested share mode that Serialize sends; the effective flag is the inherited
    /// _enableNetworkSynchronization.
    /// </summary>
    private bool _potencialSynchronizationEnabled;

    private MediaGalery3D _podiumData;
    private bool _isLocalVisitorStandAdmin;
    private int _standNumber;
    private int _slotNumber;
    private ArmamentPage _armamentWindow;
    private StandView _parentStand;

    /// <summary>
    /// Starts with no animation so that Serialize writes only the single false flag byte until a
    /// model with clips is loaded.
    /// </summary>
    AnimationInfo _animationInfo = new AnimationInfo() { HasAnimation = false };
    private AnimationExtension _currentAnimations;

    public void Initialize(MediaGalery3D podium, bool isLocalVisitorStandAdmin, int standId, int slotId, StandView parentStand)
    {
        _isLocalVisitorStandAdmin = isLocalVisitorStandAdmin;
        _parentStand = parentStand;
        _podiumData = podium;
        _standNumber = standId;
        _slotNumber = slotId;
        // Dispose runs before the list is cleared, so the cached scene objects of the previous
        // resources are destroyed while they can still be reached.
        Dispose();


        _resources.Clear();
        foreach (var media in podium.Media)
        {
            var resource = new ModelResource();
            resource.Initialize(media);
            _resources.Add(resource);

            resource.SelectStatusChanged += Resource_SelectStatusChanged;
        }
        // The current index is kept across re-initialization unless the new list is too short for
        // it; in that case both indices fall back to -1.
        if (_currentResourceNumber >= _resources.Count)
            _currentResourceNumber = _potencialResourceNumber = -1;
        // Removing each listener before adding it keeps repeated Initialize calls from registering
        // the handler twice.
        _parentZone.OnLocalVisitorColliderEvent.RemoveListener(Zone_OnLocalVisitorEnter);
        _parentZone.OnLocalVisitorColliderEvent.AddListener(Zone_OnLocalVisitorEnter);

        _parentZone.OnLocalVisitorActivationByDistanceEvent.RemoveListener(Zone_OnLocalVisitorDistance);
        _parentZone.OnLocalVisitorActivationByDistanceEvent.AddListener(Zone_OnLocalVisitorDistance);
    }

    public void SetSizeAndUiPositionFromSDK(LanrolinSDK.VSDK_Galery3D sdkPodium)
    {
        _size = sdkPodium.Size;
        _hasCustomScale = sdkPodium.CustomDefaultScale;
        if (_hasCustomScale)
        {
            _customScaleMultiplayer = sdkPodium.DefaultScaleMultiplayer;
        }
        if (sdkPodium.GaleryUI != null)
        {
            // The settings button's grandparent is treated as the root of the podium UI, so that
            // whole group is moved to the point given by the SDK.
            Transform uiParent = _settingsButton.transform.parent.parent;
            uiParent.localPosition = sdkPodium.GaleryUI.localPosition;
            uiParent.localRotation = sdkPodium.GaleryUI.localRotation;
        }
        else
            Debug.LogError(string.Format("Incorrect ModelPodium UI point on stand: {0}", _standNumber));


    }


    private void OnDestroy()
    {
        foreach (var resource in _resources)
        {
            (resource as ModelResource).SelectStatusChanged -= Resource_SelectStatusChanged;
        }
    }

    /// <summary>
    /// Hides the shown model by deselecting it, and does nothing when no model is current; the
    /// index itself is kept.
    /// </summary>
    private void Disable()
    {
        if (_currentResourceNumber < 0)
            return;

        var resource = _resources[_currentResourceNumber] as ModelResource;
        resource.SetSelectStatus(false);
    }

    /// <summary>
    /// Stand admins always get the settings button with the full filter. Other visitors lose the
    /// button and the window while sharing is on, because the shared state is driven from
    /// elsewhere; when sharing is off they get the filtered window.
    /// </summary>
    private void UpdateUIVisibleByRules()
    {
        if (_isLocalVisitorStandAdmin)
        {
            if (_settingsWindow != null)
                _settingsWindow.InitializeUIRuleFilter(true);

            _settingsButton.SetActive(true);

            return;
        }

        if (EnableNetworkSynchronization)
        {
            if (_settingsWindow != null)
            {
                _settingsWindow.CloseWindow();
            }

            _settingsButton.SetActive(false);
        }
        else
        {
            if (_settingsWindow != null)
                _settingsWindow.InitializeUIRuleFilter(false);

            _settingsButton.SetActive(true);
        }
    }

    #region Events
    /// <summary>
    /// Entering the collider zone builds the settings window. Leaving it turns sharing off locally
    /// and then destroys the window after closing it immediately.
    /// </summary>
    private async void Zone_OnLocalVisitorEnter(bool enter)
    {
        if (enter)
        {
            InitializeSettingsWindow();
            return;
        }

        _enableNetworkSynchronization = false;

        if (_settingsWindow != null)
        {
            await _settingsWindow.CloseWindow(0);
            Destroy(_settingsWindow.gameObject);
            _settingsWindow = null;
        }
    }

    /// <summary>
    /// Entering the distance range shows the current model again only if it is still loaded.
    /// Leaving the range turns sharing off, hides the model and destroys every cached model, so the
    /// next selection has to download again.
    /// </summary>
    void Zone_OnLocalVisitorDistance(bool enter)
    {
        if (_resources.Count == 0)
            return;

        if (enter)
        {
            if (_currentResourceNumber >= 0)
            {
                var resource = _resources[_currentResourceNumber] as ModelResource;
                if (resource.IsLoaded)
                    resource.SetSelectStatus(true);
            }
        }
        else
        {
            _enableNetworkSynchronization = false;
            Disable();
            Dispose();
        }
    }
    #endregion
    #region NetworkSynchronization

    /// <summary>
    /// Returns false and leaves the UI untouched when the incoming mode equals the current one;
    /// otherwise it aligns both flags and refreshes the window and the button.
    /// </summary>
    private bool OnShareModeChangedRemote(bool share)
    {
        if (_enableNetworkSynchronization == share)
            return false;

        _enableNetworkSynchronization = _potencialSynchronizationEnabled = share;
        _settingsWindow?.StandScreenGalery_OnSynchronizationChanged(share);
        UpdateUIVisibleByRules();

        return true;
    }

    /// <summary>
    /// The frame is a 4-byte resource index, then a 1-byte share flag, then the AnimationInfo
    /// bytes, in the order Deserialize reads them. For example, index 2 with sharing on and no
    /// animation gives 4 + 1 + 1 = 6 bytes.
    /// </summary>
    public override byte[] Serialize()
    {
        List<byte> frame = new List<byte>();
        frame.AddRange(BitConverter.GetBytes(_potencialResourceNumber));
        frame.AddRange(BitConverter.GetBytes(_potencialSynchronizationEnabled));

        frame.AddRange(_animationInfo.Serialize());

        return frame.ToArray();
    }

    public async override void Deserialize(ArraySegment<byte> data, int offset)
    {
        if (data == null || data.Count == 0 || data.Count == offset)
            return;

        // Five bytes are the minimum for the index plus the share flag; the AnimationInfo part is
        // checked separately in its own Deserialize.
        if (data.Array == null || offset < 0 || data.Array.Length - offset < 5)
            return;

        int numberResource = BitConverter.ToInt32(data.Array, offset);
        offset += 4;
        var syncState = BitConverter.ToBoolean(data.Array, offset++);

        // The share flag is applied before anything else, so a frame that turns sharing off stops
        // here without changing the model.
        OnShareModeChangedRemote(syncState);
        if (!_enableNetworkSynchronization) return;

        // Index -1 is valid and clears the podium; any other index outside the list drops the
        // frame.
        if (numberResource < -1 || numberResource >= _resources.Count)
            return;

        if (numberResource != _currentResourceNumber)
        {
            // The previous index is saved because ChangeResource overwrites _currentResourceNumber
            // before it returns.
            var currentNumber = _currentResourceNumber;

            _potencialResourceNumber = numberResource;
            await ChangeResource(numberResource);

            // Incoming animation state is applied after a model change only when the podium was
            // empty before. In other cases the state that ChangeResource has just reset to stopped
            // on the first clip is kept.
            if (currentNumber == -1)
            {
                _animationInfo = new AnimationInfo();
                _animationInfo.Deserialize(data.Array, offset);
                if (_currentAnimations != null)
                {
                    _currentAnimations.Apply(_animationInfo);
                }
            }
        }
        else
        {
            _animationInfo = new AnimationInfo();
            _animationInfo.Deserialize(data.Array, offset);
            if (_currentAnimations != null)
            {
                _currentAnimations.Apply(_animationInfo);
            }
        }
    }

    #endregion
    #region UI Events


    /// <summary>
    /// Does not change the local mode. It records the request and sends it, and the mode takes
    /// effect only when a frame reaches OnShareModeChangedRemote through Deserialize.
    /// </summary>
    public void OnChangeShareModeClick(bool value)
    {
        if (value == _enableNetworkSynchronization)
            return;

        _potencialSynchronizationEnabled = value;
        SynchronizeState();
    }

    public void OnUploadFileClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.UI.GetUploadFileWindowInstance().Initialize("3d", _standNumber, _slotNumber);
    }



    #endregion

    #region Instantiate Assets


    private async Task InstantiateModel(ModelResource model)
    {
        // GetPlayable returns null when loading failed, and in that case no wrapper, collider or
        // behaviours are added.
        GameObject go = await model.GetPlayable() as GameObject;
        if (go == null)
            return;

        float extraScale = 1f;
        // This one model name gets a doubled scale. The returned size is divided back by the same
        // factor, so its trigger collider matches the size without the extra factor.
        if (model.Name == "stanok_istok_glbrevers.glb")
            extraScale = 2f;
        GameObject newRoot = CorrectPivotAndScale(go, out Vector3 size, extraScale);
        size /= extraScale;

        newRoot.name = model.Name;
        // The pivot wrapper's origin is the base centre of the model's bounds, so zeroing its
        // local position stands the model on the spawn point.
        newRoot.transform.parent = _spawnPoint;
        newRoot.transform.localPosition = Vector3.zero;
        newRoot.transform.localRotation = Quaternion.identity;
        newRoot.transform.localScale = Vector3.one;

        // From here on the resource caches the wrapper instead of the raw TriLib root, so later
        // SetSelectStatus and Dispose calls act on the wrapper.
        model.UpdateCached(newRoot);

        if (_podiumData.auto_rotation)
            newRoot.AddComponent<AutorotateBehaviour>();

        var collider = newRoot.AddComponent<BoxCollider>();
        collider.size = size;
        // The collider's centre is raised by half the height because the wrapper's origin is at
        // the bottom of the model, not its middle.
        collider.center = new Vector3(0, size.y / 2, 0);
        collider.isTrigger = true;

        newRoot.AddComponent<InteractiveBehaviour>();

        if (_armamentWindow != null)
        {
            newRoot.AddComponent<CatalogModelHelper>().Initialize(_armamentWindow);
        }

        LanrolinHelpExstensions.SetLayerRecursively(newRoot, LayerMask.NameToLayer("Light_Real_Time_ON"));
    }

    #endregion
    #region Galery Actions

    /// <summary>
    /// Remembers whether the window was open, rebuilds it from scratch and reopens it without
    /// animation if it had been open.
    /// </summary>
    public async void RefreshSettingsWindow()
    {
        bool opened = _settingsWindow != null && _settingsWindow.IsOpened;
        if (_settingsWindow != null)
        {
            await _settingsWindow.CloseWindow(0);
            // DestroyImmediate is used so the old window object is gone before
            // InitializeSettingsWindow creates its replacement.
            DestroyImmediate(_settingsWindow.gameObject);
            _settingsWindow = null;
        }
        InitializeSettingsWindow();

        if (opened)
            _settingsWindow.OpenWindow(0);
    }

    /// <summary>
    /// ChangeResource deselects and then reselects the same index, and re-runs its animation
    /// detection.
    /// </summary>
    public void ReloadCurrentResource()
    {
        if (_currentResourceNumber != -1)
            ChangeResource(_currentResourceNumber);
    }

    /// <summary>
    /// A selection that is already shown or already pending is ignored. A deselection clears the
    /// podium only when it concerns the shown model and no other model is pending. For example,
    /// with current = pending = 1, deselecting resource 1 sets pending to -1.
    /// </summary>
    private void Resource_SelectStatusChanged(MediaResource resource, bool selected)
    {
        int index = _resources.IndexOf(resource);
        if (selected)
        {
            if (_currentResourceNumber == index)
                return;
            if (_potencialResourceNumber == index)
                return;

            _potencialResourceNumber = index;
            OnChangeResource();
        }
        else
        {
            if (_currentResourceNumber == _potencialResourceNumber && _potencialResourceNumber == index)
            {
                _potencialResourceNumber = -1;
                OnChangeResource();
            }
        }
    }

    #endregion
    #region Settings Menu

    public void OnOpenSettingsMenuClick()
    {
        _settingsWindow.OpenWindow();
    }
    /// <summary>
    /// In shared mode only the request is sent, and the change arrives back through Deserialize.
    /// Otherwise the pending index is loaded at once.
    /// </summary>
    void OnChangeResource()
    {
        if (_enableNetworkSynchronization)
        {
            SynchronizeState();
            return;
        }

        ChangeResource(_potencialResourceNumber);
    }

    // ANIMATION
    public void OnPlayingAnimationStateSwitch(bool isPlaying)
    {
        // In shared mode the animation is not applied here; the new state goes out through
        // SynchronizeState and is applied when it comes back in Deserialize.
        _animationInfo.AnimationState = isPlaying ? LanrolinAnimationState.Playing : LanrolinAnimationState.Finished;
        if (_enableNetworkSynchronization)
        {
            SynchronizeState();
            return;
        }

        _currentAnimations.Apply(_animationInfo);
    }

    public void OnStopAnimationClick()
    {
        _animationInfo.AnimationState = LanrolinAnimationState.Stopped;
        if (_enableNetworkSynchronization)
        {
            SynchronizeState();
            return;
        }

        _currentAnimations.Apply(_animationInfo);
    }

    public void OnAnimationClick(AnimationState animation, int index)
    {
        _animationInfo.ActiveAnimationName = animation.name;
        _animationInfo.AnimationState = LanrolinAnimationState.Playing;
        if (_enableNetworkSynchronization)
        {
            SynchronizeState();
            return;
        }

        _currentAnimations.Apply(_animationInfo);
    }

    #endregion

    /// <summary>
    /// Created only once and left closed. UpdateUIVisibleByRules runs after Initialize, so the
    /// window's filter matches the visitor's rights from the start.
    /// </summary>
    private void InitializeSettingsWindow()
    {
        if (_settingsWindow == null)
        {
            _settingsWindow = Singleton<ExhibitionBehaviour>.Instance.UI.GetPodiumSettingsWindowInstance();
            _settingsWindow.Initialize(this, _resources);
            UpdateUIVisibleByRules();
            _settingsWindow.CloseWindow(0);
        }
    }

    /// <summary>
    /// A call made while another load is in progress is dropped, not queued. In shared mode a later
    /// pending index is still reached, because the end of this method loads
    /// _potencialResourceNumber again when it differs.
    /// </summary>
    private async Task ChangeResource(int resourceIndex)
    {
        if (_resources.Count == 0 || IsModelLoading)
        {
            return;
        }

        IsModelLoading = true;

        _loadingBlockedByParent = true;
        // Polls once per second until the parent stand invokes the callback, so loads on one stand
        // proceed only as the stand allows them.
        _parentStand.RequestLoadModelAccept(() => { _loadingBlockedByParent = false; });
        while (_loadingBlockedByParent)
        {
            await Task.Delay(1000);
        }

        if (_armamentWindow != null)
        {
            Destroy(_armamentWindow.gameObject);
            _armamentWindow = null;
        }

        // Disable currentResource
        if (_currentResourceNumber != -1)
        {
            var currentResource = _resources[_currentResourceNumber] as ModelResource;
            // Deselecting the old resource hides its scene object but keeps it cached for a quick
            // switch back.
            currentResource.SetSelectStatus(false);
        }

        if (resourceIndex == -1)
        {
            IsModelLoading = false;
            _parentStand.OnModelLoaded();
            // If a newer request arrived during the wait, this recurses to load it instead of
            // settling on the stale index.
            if (_enableNetworkSynchronization && resourceIndex != _potencialResourceNumber)
            {
                _currentResourceNumber = resourceIndex;
                await ChangeResource(_potencialResourceNumber);
                return;
            }

            // Current and pending are set to the same index only after loading succeeded, which
            // marks the podium as settled.
            _currentResourceNumber = _potencialResourceNumber = resourceIndex;

            _currentAnimations = null;
            _animationInfo = new AnimationInfo() { HasAnimation = false };
            _contentDescriptionText.text = string.Empty;
            ResourceChangedEvent?.Invoke(null, null);
            return;
        }

        MediaResource resource = _resources[resourceIndex];

        var modelResource = resource as ModelResource;
        if (modelResource.CatalogArmamentInfo != null)
        {
            var window = Singleton<ExhibitionBehaviour>.Instance.UI.GetCatalogArmamentWindowInstance();
            await window.Initialize(null, null, ArmamentSelectFilter.Finder, null, modelResource.CatalogArmamentInfo);
            window.Show();
            _armamentWindow = window;
        }
        
        // Load/Enable new resource
        if (!modelResource.IsLoaded)
        {
            await InstantiateModel(modelResource);
        }
        else
        {
            if (modelResource.CatalogArmamentInfo != null)
            {
                var loadedModel = await modelResource.GetPlayable() as GameObject;
                // A cached model keeps its old CatalogModelHelper, which is pointed at the newly
                // created window because the previous one was destroyed above.
                loadedModel.GetComponent<CatalogModelHelper>().Initialize(_armamentWindow);
            }
        }

        resource.SetSelectStatus(true);

        IsModelLoading = false;
        _parentStand.OnModelLoaded();

        if (_enableNetworkSynchronization && resourceIndex != _potencialResourceNumber)
        {
            _currentResourceNumber = resourceIndex;
            await ChangeResource(_potencialResourceNumber);
            return;
        }

        _currentResourceNumber = _potencialResourceNumber = resourceIndex;

        _currentAnimations = null;
        _animationInfo = new AnimationInfo() { HasAnimation = false };

        _contentDescriptionText.text = _resources[_currentResourceNumber].Description;

        // Reads the animation clips from the cached wrapper, so it finds clips anywhere inside the
        // imported hierarchy.
        var go = await (_resources[_currentResourceNumber] as ModelResource).GetPlayable() as GameObject;

        var animationComponent = go?.GetComponentInChildren<Animation>();
        if (animationComponent != null && animationComponent.GetClipCount() > 0)
        {
            // A model with clips starts stopped on its first clip. _currentAnimations stays null
            // for models without clips.
            _animationInfo = new AnimationInfo()
            {
                HasAnimation = true,
                ActiveAnimationName = animationComponent.GetAllAnimationClips()[0].name,
                AnimationState = LanrolinAnimationState.Stopped,
            };

            _currentAnimations = new AnimationExtension(animationComponent, _animationInfo);

            List<SkinnedMeshRenderer> renderers = new List<SkinnedMeshRenderer>();
            go.GetComponentsInChildren(true, renderers);
            foreach (SkinnedMeshRenderer skinnedMeshRenderer in renderers)
            {
                // Skinned meshes keep updating even when their bounds are off screen, so an
                // animated model is not frozen by culling.
                skinnedMeshRenderer.updateWhenOffscreen = true;
            }
        }

        ResourceChangedEvent?.Invoke(_resources[_currentResourceNumber], _currentAnimations);
    }

    /// <summary>
    /// Destroys each resource's cached scene object and leaves the list and both indices unchanged.
    /// </summary>
    private void Dispose()
    {
        foreach (var resource in _resources)
        {
            (resource as ModelResource).Dispose();
        }
    }

    /// <summary>
    /// Wraps the model in a new root whose origin is the bottom centre of its renderer bounds, then
    /// scales it uniformly. By default the scale is set by the podium size on the model's largest
    /// axis; for example, with _size (1, 2, 1) and bounds 4 x 1 x 2 the largest axis is X, so scale
    /// = 1 / 4 * 0.8 = 0.2 and size comes back as (0.8, 0.2, 0.4).
    /// </summary>
    private GameObject CorrectPivotAndScale(GameObject go, out Vector3 size, float forceMultiplayer = 1)
    {

        Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
        var bounds = renderers.EncapsulatedBounds();

        // Finds the bottom centre of the bounds in world space and converts it into the model's
        // local space, so it can be used as a child position.
        Vector3 originalCenter = go.transform.InverseTransformPoint(bounds.center - new Vector3(0, bounds.extents.y, 0));

        GameObject newRoot = new GameObject("Model");
        newRoot.transform.parent = go.transform;
        newRoot.transform.localPosition = originalCenter;

        float sizeX = bounds.extents.x * 2;
        float sizeY = bounds.extents.y * 2;
        float sizeZ = bounds.extents.z * 2;

        // When sizes are equal, the earlier axis in X, Y, Z order wins because the comparisons are
        // strict.
        SnapAxis snapAxis = SnapAxis.X;
        float maxScale = sizeX;

        if (sizeY > maxScale)
        {
            maxScale = sizeY;
            snapAxis = SnapAxis.Y;
        }
        if (sizeZ > maxScale)
        {
            maxScale = sizeZ;
            snapAxis = SnapAxis.Z;
        }

        //normalize
        float scale = 1;
        if (_hasCustomScale)
        {
            scale = _customScaleMultiplayer;
        }
        else
        {
            switch (snapAxis)
            {
                case SnapAxis.X:
                    scale = _size.x / sizeX * 0.8f;
                    break;
                case SnapAxis.Y:
                    scale = _size.y / sizeY * 0.8f;
                    break;
                case SnapAxis.Z:
                    scale = _size.z / sizeZ * 0.8f;
                    break;
            }
        }

        scale *= forceMultiplayer;
        // The model is scaled while the wrapper is still its child, so the wrapper's world
        // position moves with it and stays on the scaled model's base.
        go.transform.localScale = Vector3.one * scale;
        // With the default world-position-keeping parenting, the wrapper and then the model keep
        // their world poses as the hierarchy is reversed.
        newRoot.transform.parent = null;
        newRoot.transform.localScale = Vector3.one;
        go.transform.parent = newRoot.transform;

        size = new Vector3(sizeX, sizeY, sizeZ) * scale;
        return newRoot;
    }
}


#region Animation

/// <summary>
/// Animation part of the podium frame: one flag byte, and only when the flag is true, a 4-byte
/// UTF-8 name length, the name bytes and a 4-byte state. For example, "Run" that is playing takes 1
/// + 4 + 3 + 4 = 12 bytes.
/// </summary>
public struct AnimationInfo
{
    public bool HasAnimation;
    public string ActiveAnimationName;
    public LanrolinAnimationState AnimationState;

    public byte[] Serialize()
    {
        var list = new List<byte>();

        list.AddRange(BitConverter.GetBytes(HasAnimation));

        if (HasAnimation)
        {
            var nameBytes = System.Text.Encoding.UTF8.GetBytes(ActiveAnimationName);
            int length = nameBytes.Length;

            list.AddRange(BitConverter.GetBytes(length));
            list.AddRange(nameBytes);

            list.AddRange(BitConverter.GetBytes((int)AnimationState));
        }

        return list.ToArray();
    }

    public void Deserialize(byte[] data, int offset)
    {
        // A missing or empty tail is read as no animation and is not treated as an error.
        if (data == null || offset < 0 || offset >= data.Length)
        {
            HasAnimation = false;
            return;
        }

        HasAnimation = BitConverter.ToBoolean(data, offset);
        offset++;

        if (HasAnimation)
        {
            if (data.Length - offset < 4)
            {
                HasAnimation = false;
                return;
            }

            int length = BitConverter.ToInt32(data, offset);
            offset += 4;

            // The length must leave room for both the name and the 4-byte state that follows it;
            // otherwise the whole record is treated as having no animation.
            if (length < 0 || length > data.Length - offset - 4)
            {
                HasAnimation = false;
                return;
            }

            ActiveAnimationName = System.Text.Encoding.UTF8.GetString(data, offset, length);
            offset += length;
            AnimationState = (LanrolinAnimationState)BitConverter.ToInt32(data, offset);
        }
    }
}

#endregion
