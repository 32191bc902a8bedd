/*
 * Builds visitor avatars in two queued stages. First a metadata download creates a male or female
 * preloader body and sets it up as a local PC, remote PC or remote VR visitor. Then a model
 * download copies its skinned mesh and material onto that preloader. Two coroutines on a holder
 * that survives scene loads each take one builder at a time from their own queue, and wait for
 * that builder's _isAvatarLoaded flag before taking the next. BuildAvatar polls the same flag to
 * detect the end of the metadata stage, resets it, queues the model stage and returns the Visitor
 * without waiting for the model.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using UnityEngine;
using ReadyPlayerMe;
using TMPro;
using UnityEngine.Animations.Rigging;

/// <summary>
/// Each instance carries one profile through both stages. Its fields hold the current loader and
/// the preloader object, and for VR visitors the tracking, rig and bone transforms found by name.
/// </summary>
public class AvatarLanrolinBuilder
{

    /// <summary>
    /// Static field initializers run before this body, so both queues exist when StartCoroutine
    /// runs each consumer up to its first yield. DontDestroyOnLoad keeps the consumers running
    /// across scene loads.
    /// </summary>
    static AvatarLanrolinBuilder()
    {
        _coroutineHolder = new GameObject("CoroutineHolder_AvatarsBuilder").AddComponent<CoroutineHolder>();
        UnityEngine.Object.DontDestroyOnLoad(_coroutineHolder.gameObject);
        _coroutineHolder.StartCoroutine(DequeueMetadataProcess());
        _coroutineHolder.StartCoroutine(DequeueProcess());
    }
    /// <summary>
    /// An empty MonoBehaviour that gives the static code a component to run coroutines on.
    /// </summary>
    private class CoroutineHolder : MonoBehaviour { }
    private static CoroutineHolder _coroutineHolder;
    private static Queue<AvatarLanrolinBuilder> _avatarBuildersQueue = new Queue<AvatarLanrolinBuilder>();
    private static Queue<AvatarLanrolinBuilder> _avatarMetadataBuildersQueue = new Queue<AvatarLanrolinBuilder>();

    /// <summary>
    /// Runs model downloads one at a time. After starting a builder's load it yields every frame
    /// until that builder's flag turns true. When the queue is empty it checks again the next
    /// frame.
    /// </summary>
    private static IEnumerator DequeueProcess()
    {
        while (true)
        {
            AvatarLanrolinBuilder builder;
            if (_avatarBuildersQueue.TryDequeue(out builder))
            {
                builder.StartLoadingAvatar();
                while (!builder._isAvatarLoaded)
                {
                    yield return null;
                }
            }
            else
            {
                yield return null;
            }
        }
    }
    /// <summary>
    /// Same pattern for metadata downloads, waiting on the same per-builder flag that the visitor
    /// setup handlers set.
    /// </summary>
    private static IEnumerator DequeueMetadataProcess()
    {
        while (true)
        {
            AvatarLanrolinBuilder builder;
            if (_avatarMetadataBuildersQueue.TryDequeue(out builder))
            {
                builder.StartLoadingMetadata();
                while (!builder._isAvatarLoaded)
                {
                    yield return null;
                }
            }
            else
            {
                yield return null;
            }
        }
    }

    private AvatarLoader _avatarLoader;
    private UnityEngine.Transform mainCamera;
    private UnityEngine.Transform leftHand;
    private UnityEngine.Transform rightHand;
    private UnityEngine.Transform rigHead;
    private UnityEngine.Transform rigLeftHandTarget;
    private UnityEngine.Transform rigRightHandTarget;
    private UnityEngine.Transform avatarHead;
    private UnityEngine.Transform avatarLeftArm;
    private UnityEngine.Transform avatarRightArm;
    private Visitor _loadedVisitor;
    private GameObject _loadedVisitorGameObject;
    private UserProfile _profile;
    private int _networkId = -1;

    /// <summary>
    /// Completion signal for both stages. The setup handlers, the model handler and the final model
    /// failure set it; the queue coroutines and BuildAvatar's polling loop read it.
    /// </summary>
    private bool _isAvatarLoaded = false;
    /// <summary>
    /// Counts failed model downloads only. Metadata failures are retried without any count.
    /// </summary>
    private int _avatarLoadAttempts;

    public AvatarLanrolinBuilder(UserProfile profile, int networkId)
    {
        _profile = profile;
        _networkId = networkId;
    }

    /// <summary>
    /// Returns once the metadata stage has created and configured the visitor. The model download
    /// is only queued here, so the returned Visitor still carries the preloader body until
    /// OnRealAvatarModelLoaded swaps its mesh.
    /// </summary>
    public async Task<Visitor> BuildAvatar(bool isLocal = false)
    {
        _avatarLoader = new AvatarLoader();
        // predownload metadata for getting gender for loading correct male\female preloader
        _avatarLoader.OnCompleted += CreateAvatarPreloader;
        // Handlers run in subscription order, so CreateAvatarPreloader has already put the
        // preloader instance into e.Avatar when the setup handler chosen below configures it.
        if (isLocal)
        {
            _avatarLoader.OnCompleted += OnLocalPcAvatarLoaded;
        }
        else
        {
            // VR profiles get the tracked IK setup; every other remote profile gets the PC setup.
            _avatarLoader.OnCompleted += _profile.isVR ? OnRemoteVrAvatarLoaded : OnRemotePcAvatarLoaded;
        }
        // A metadata failure restarts the same load at once, with no attempt limit. Meanwhile the
        // metadata queue keeps waiting on this builder.
        _avatarLoader.OnFailed += (s, e) =>
        {
            Debug.LogError("Avatar metadata loading error: " + e.Url + ". Error type: " + e.Type + " \n " + e.Message);
            StartLoadingMetadata();
        };

        // Loading starts only when the metadata coroutine reaches this builder, after every
        // earlier builder in that queue has completed.
        _avatarMetadataBuildersQueue.Enqueue(this);

        // Checks every 100 ms until the setup handler sets the flag.
        while (!_isAvatarLoaded) { await Task.Delay(100); }

        // Cleared so the same flag can tell the model-queue coroutine that the model stage has
        // ended.
        _isAvatarLoaded = false;

        // A fresh loader keeps the metadata-stage handlers from firing on the model download.
        _avatarLoader = new AvatarLoader();
        _avatarLoader.OnCompleted += OnRealAvatarModelLoaded;
        _avatarLoader.OnFailed += (s, e) =>
        {
            Debug.LogError("Avatar loading error: " + e.Url + ". Error type: " + e.Type + " \n " + e.Message);
            // Example: the first failure makes the count 1 and retries, the second makes it 2 and
            // retries, and the third makes it 3 and stops. So at most three downloads are tried,
            // and setting the flag then releases the model queue.
            if (++_avatarLoadAttempts < 3)
                StartLoadingAvatar();
            else
                _isAvatarLoaded = true; // the visitor keeps its preloader body
        };

        _avatarBuildersQueue.Enqueue(this);

        // This runs before the queued model load, so callers get the preloader-bodied visitor.
        return _loadedVisitor;
    }


    /// <summary>
    /// Both stages load the same avatar_data. Which stage runs depends on which loader is current
    /// when the coroutine calls in.
    /// </summary>
    private void StartLoadingAvatar()
    {
        _avatarLoader.LoadAvatar(_profile.avatar_data);
    }

    private void StartLoadingMetadata()
    {
        _avatarLoader.LoadMetadata(_profile.avatar_data);
    }

    // metadata preloader callback
    private void CreateAvatarPreloader(object sender, CompletionEventArgs e)
    {
        // Any gender other than Masculine, Feminine included, gets the female preloader.
        if (e.Metadata.OutfitGender == OutfitGender.Masculine)
        {
            e.Avatar = GameObject.Instantiate(Resources.Load<GameObject>("AvatarPreloaderMan"));
        }
        else if (e.Metadata.OutfitGender == OutfitGender.Feminine)
        {
            e.Avatar = GameObject.Instantiate(Resources.Load<GameObject>("AvatarPreloaderWoman"));
        }
        else
        {
            e.Avatar = GameObject.Instantiate(Resources.Load<GameObject>("AvatarPreloaderWoman"));
        }
        // Kept so the model stage can find the preloader and swap its mesh.
        _loadedVisitorGameObject = e.Avatar;
    }

    // avatar callbacks

    private void OnRemotePcAvatarLoaded(object sender, CompletionEventArgs e)
    {
        // The layer is applied before the name canvas and emitter are instantiated, and those
        // children keep their prefab layers.
        e.Avatar.SetLayerRecursively(LayerMask.NameToLayer("RemoteVisitor"));
        // Example: network id 7 gives a name starting with Visitor_7_, followed by the
        // communication id and the display name.
        e.Avatar.name = $"Visitor_{_networkId}_{_profile.CommunicationId}_{_profile.DisplayName}";
        var spawnPoint = Singleton<ExhibitionBehaviour>.Instance.CurrentLocation.GetSpawnPoint();
        _loadedVisitor = (e.Avatar.AddComponent<Visitor>());
        _loadedVisitor.transform.position = spawnPoint.position;
        _loadedVisitor.transform.rotation = spawnPoint.rotation;
        CameraTooNearRendererDisabler visitorDisabler = e.Avatar.AddComponent<CameraTooNearRendererDisabler>();
        visitorDisabler.ControlableVisitor = _loadedVisitor;
        visitorDisabler.MinCameraWorkingDistance = 0.5f;
        visitorDisabler.MaxCameraWorkingDistance = 50;
        // With root motion off, animation clips do not move the avatar's root transform.
        _loadedVisitor._animator = e.Avatar.GetComponent<Animator>();
        _loadedVisitor._animator.applyRootMotion = false;
        RuntimeAnimatorController avatarAnimatorController;
        // Only Masculine selects the male controller; every other value uses the female one.
        // Instantiate gives each visitor its own controller copy.
        if (e.Metadata.OutfitGender == OutfitGender.Masculine)
        {
            avatarAnimatorController = GameObject.Instantiate(Resources.Load<RuntimeAnimatorController>("LanrolinAnimations/AnimatorControllers/MaleFullbody"));
        }
        else
        {
            avatarAnimatorController = GameObject.Instantiate(Resources.Load<RuntimeAnimatorController>("LanrolinAnimations/AnimatorControllers/FemaleFullbody"));
        }
        _loadedVisitor._animator.runtimeAnimatorController = avatarAnimatorController;
        e.Avatar.AddComponent<VisitorViewSynchronizer>();

        // normalize skin
        Material skin = e.Avatar.GetComponentInChildren<SkinnedMeshRenderer>().material;
        // Reading .material gives this renderer its own material copy, so these values affect this
        // avatar only. The model stage later replaces it with the downloaded shared material and
        // sets the same values again.
        skin.SetFloat("_BumpScale", 0.1f);
        skin.SetFloat("_Smoothness", 0.1f);

        // name rig
        var nameCanvas = GameObject.Instantiate(Resources.Load<GameObject>("NameCanvas"), e.Avatar.transform);
        // Places the name label 2.08 units above the avatar root.
        nameCanvas.transform.localPosition = new Vector3(0, 2.08f, 0);
        _loadedVisitor._displayNameField = nameCanvas.GetComponentInChildren<TextMeshProUGUI>();
        _loadedVisitor._displaySpeakingAnimator = nameCanvas.GetComponentInChildren<Animator>();

        _loadedVisitor._particleSystem = GameObject.Instantiate(Resources.Load<ParticleSystem>("EmojiParticleEmitter"), e.Avatar.transform);

        // false marks the visitor as remote; the local path passes true.
        _loadedVisitor.Initialize(false, _profile);
        // Releases the metadata queue and BuildAvatar's wait.
        _isAvatarLoaded = true;
    }

    private void OnRemoteVrAvatarLoaded(object sender, CompletionEventArgs e)
    {
        var spawnPoint = Singleton<ExhibitionBehaviour>.Instance.CurrentLocation.GetSpawnPoint();
        // The avatar becomes a child of a tracking-origin prefab, whose camera and hand objects
        // later serve as the VR targets of the IK maps.
        GameObject trackingSystem = GameObject.Instantiate(Resources.Load<GameObject>("XROriginRemote"));
        e.Avatar.transform.parent = trackingSystem.transform;

        // Lookups use exact object names, and the last match in hierarchy order wins. A name that
        // is not found leaves the field at its previous value, which is null on a fresh builder.
        foreach (Transform child in trackingSystem.GetComponentsInChildren<Transform>())
        {
            if (child.name == "Main Camera")
            {
                mainCamera = child;
            }
            if (child.name == "LeftHand interactor")
            {
                leftHand = child;
            }
            if (child.name == "RightHand interactor")
            {
                rightHand = child;
            }
        }

        // The IK rig is parented under the avatar and aligned with it, so its constraints move
        // with the avatar.
        GameObject rig = GameObject.Instantiate(Resources.Load<GameObject>("VRRigForAvatar"));
        rig.transform.parent = e.Avatar.transform;
        rig.transform.position = e.Avatar.transform.position;
        rig.transform.rotation = e.Avatar.transform.rotation;

        foreach (Transform child in rig.GetComponentsInChildren<Transform>())
        {
            if (child.name == "IKHead")
            {
                rigHead = child;
            }
            if (child.name == "LeftHand target")
            {
                rigLeftHandTarget = child;
            }
            if (child.name == "RightHand target")
            {
                rigRightHandTarget = child;
            }
        }
        // The parent moves first, then the avatar's world pose is set equal to it, which clears
        // any offset between them.
        trackingSystem.transform.position = spawnPoint.position;
        trackingSystem.transform.rotation = spawnPoint.rotation;
        e.Avatar.transform.position = trackingSystem.transform.position;
        e.Avatar.transform.rotation = trackingSystem.transform.rotation;
        // Layer and name are set on the tracking root, so they cover the camera, hands, avatar and
        // rig together.
        trackingSystem.SetLayerRecursively(LayerMask.NameToLayer("RemoteVisitor"));
        trackingSystem.name = $"Visitor_{_networkId}_{_profile.CommunicationId}_{_profile.DisplayName}";

        e.Avatar.AddComponent<VisitorViewSynchronizer>();
        _loadedVisitor = e.Avatar.AddComponent<Visitor>();
        RigBuilder rigBuilder = e.Avatar.AddComponent<RigBuilder>();
        AvatarController controller = e.Avatar.AddComponent<AvatarController>();

        List<RigLayer> rigLayers = new List<RigLayer>();
        // A single active layer built from the rig prefab's Rig component.
        rigLayers.Add(new RigLayer(rig.GetComponent<Rig>(), true));
        rigBuilder.layers = rigLayers;

        // setup maps and ik referere ot the rig, we will not instantiate another rig in the prefab we just get transforms
        foreach (Transform child in e.Avatar.GetComponentsInChildren<Transform>())
        {
            // This search also walks the rig parented above, because the rig is now under the
            // avatar.
            if (child.name == "Head")
            {
                avatarHead = child;
            }
            if (child.name == "LeftArm")
            {
                avatarLeftArm = child;
            }
            if (child.name == "RightArm")
            {
                avatarRightArm = child;
            }
        }

        // Each map ties a tracked object to an IK target with position and Euler rotation offsets.
        // The hands mirror each other: left (-0.05, -0.03, -0.12) against right (0.05, -0.03,
        // -0.12), and rotations (0, 90, 110) against (0, -90, -110).
        controller.Head = new MapTransform { vrTarget = mainCamera, ikTarget = rigHead, trackingPositionOffset = new Vector3(0, -0.1f, -0.15f), trackingRotationOffset = new Vector3(0, 0, 0) };
        controller.LeftHand = new MapTransform { vrTarget = leftHand, ikTarget = rigLeftHandTarget, trackingPositionOffset = new Vector3(-0.05f, -0.03f, -0.12f), trackingRotationOffset = new Vector3(0, 90f, 110f) };
        controller.RightHand = new MapTransform { vrTarget = rightHand, ikTarget = rigRightHandTarget, trackingPositionOffset = new Vector3(0.05f, -0.03f, -0.12f), trackingRotationOffset = new Vector3(0, -90f, -110f) };
        controller.IkHead = rigHead;
        controller.XROrigin = trackingSystem;


        // The head constraint drives the avatar's Head bone.
        rigHead.GetComponent<MultiParentConstraint>().data.constrainedObject = (avatarHead);

        // The two-bone constraint sits on the target's parent. Root, mid and tip are the arm, its
        // first child and that child's first child, so each arm needs two levels of children or
        // GetChild throws.
        var leftHandConstraint = rigLeftHandTarget.parent.GetComponent<TwoBoneIKConstraint>();
        leftHandConstraint.data.root = avatarLeftArm;
        leftHandConstraint.data.mid = avatarLeftArm.GetChild(0);
        leftHandConstraint.data.tip = avatarLeftArm.GetChild(0).GetChild(0);

        var rightHandConstraint = rigRightHandTarget.parent.GetComponent<TwoBoneIKConstraint>();
        rightHandConstraint.data.root = avatarRightArm;
        rightHandConstraint.data.mid = avatarRightArm.GetChild(0);
        rightHandConstraint.data.tip = avatarRightArm.GetChild(0).GetChild(0);

        // Toggling the RigBuilder makes it build again, now with the layers and constraint
        // bindings assigned above.
        rigBuilder.enabled = false;
        rigBuilder.enabled = true;

        // The right arm is passed first, then the left.
        e.Avatar.AddComponent<AvatarHandsLimits>().CreateAvatarHandsLimits(avatarRightArm.gameObject, avatarLeftArm.gameObject);

        _loadedVisitor._animator = e.Avatar.GetComponent<Animator>();
        _loadedVisitor._animator.applyRootMotion = false;
        RuntimeAnimatorController avatarAnimatorController;
        if (e.Metadata.OutfitGender == OutfitGender.Masculine)
        {
            avatarAnimatorController = GameObject.Instantiate(Resources.Load<RuntimeAnimatorController>("LanrolinAnimations/AnimatorControllers/MaleFullbody"));
        }
        else
        {
            avatarAnimatorController = GameObject.Instantiate(Resources.Load<RuntimeAnimatorController>("LanrolinAnimations/AnimatorControllers/FemaleFullbody"));
        }
        _loadedVisitor._animator.runtimeAnimatorController = avatarAnimatorController;
        // The emitter goes under the tracking root, while PC visitors keep it under the avatar.
        _loadedVisitor._particleSystem = GameObject.Instantiate(Resources.Load<ParticleSystem>("EmojiParticleEmitter"), trackingSystem.transform);

        CameraTooNearRendererDisabler visitorDisabler = e.Avatar.AddComponent<CameraTooNearRendererDisabler>();
        visitorDisabler.ControlableVisitor = _loadedVisitor;
        visitorDisabler.MinCameraWorkingDistance = 0.5f;
        visitorDisabler.MaxCameraWorkingDistance = 50;

        var nameCanvas = GameObject.Instantiate(Resources.Load<GameObject>("NameCanvas"), e.Avatar.transform);
        nameCanvas.transform.localPosition = new Vector3(0, 2.08f, 0);
        _loadedVisitor._displayNameField = nameCanvas.GetComponentInChildren<TextMeshProUGUI>();
        _loadedVisitor._displaySpeakingAnimator = nameCanvas.GetComponentInChildren<Animator>();

        // Initialized as remote. Setting the flag afterwards releases the metadata queue and
        // BuildAvatar.
        _loadedVisitor.Initialize(false, _profile);
        _isAvatarLoaded = true;
    }

    private void OnLocalPcAvatarLoaded(object sender, CompletionEventArgs e)
    {
        // The local avatar gets a name prefix, the Player tag and the Player layer on its whole
        // hierarchy.
        e.Avatar.name = "LocalPlayer_" + e.Avatar.name;
        e.Avatar.tag = "Player";
        e.Avatar.SetLayerRecursively(LayerMask.NameToLayer("Player"));
        var spawnPoint = Singleton<ExhibitionBehaviour>.Instance.CurrentLocation.GetSpawnPoint();
        _loadedVisitor = (e.Avatar.AddComponent<Visitor>());
        _loadedVisitor.transform.position = spawnPoint.position;
        _loadedVisitor.transform.rotation = spawnPoint.rotation;

        e.Avatar.AddComponent<Rigidbody>().useGravity = false;
        _loadedVisitor._characterController = e.Avatar.AddComponent<CharacterController>();
        // Capsule example: a center of 0.98 and a height of 1.75 put the bottom at 0.98 - 0.875 =
        // 0.105 and the top at 1.855 above the root, with a 0.3 radius and a 40 degree slope
        // limit.
        _loadedVisitor._characterController.slopeLimit = 40;
        _loadedVisitor._characterController.center = new Vector3(0, 0.98f, 0);
        _loadedVisitor._characterController.height = 1.75f;
        _loadedVisitor._characterController.radius = 0.3f;
        _loadedVisitor._animator = e.Avatar.GetComponent<Animator>();
        _loadedVisitor._animator.applyRootMotion = false;
        RuntimeAnimatorController avatarAnimatorController;
        if (e.Metadata.OutfitGender == OutfitGender.Masculine)
        {
            avatarAnimatorController = GameObject.Instantiate(Resources.Load<RuntimeAnimatorController>("LanrolinAnimations/AnimatorControllers/MaleFullbody"));
        }
        else
        {
            avatarAnimatorController = GameObject.Instantiate(Resources.Load<RuntimeAnimatorController>("LanrolinAnimations/AnimatorControllers/FemaleFullbody"));
        }
        _loadedVisitor._animator.runtimeAnimatorController = avatarAnimatorController;
        _loadedVisitor._particleSystem = GameObject.Instantiate(Resources.Load<ParticleSystem>("EmojiParticleEmitter"), e.Avatar.transform);
        // Only the local visitor gets a VoiceHandler. Unlike remote visitors, it gets no name
        // canvas or near-camera renderer disabler.
        e.Avatar.AddComponent<VoiceHandler>();
        e.Avatar.AddComponent<VisitorViewSynchronizer>();
        // true marks the visitor as local.
        _loadedVisitor.Initialize(true, _profile);
        _isAvatarLoaded = true;
    }

    private void OnRealAvatarModelLoaded(object sender, CompletionEventArgs e)
    {

        // Set before the copy, so the model queue moves on even if the copy below throws.
        _isAvatarLoaded = true;

        //copy model from real avatar to virtual preloader avatar (with loaded visitor script)
        if (_loadedVisitorGameObject != null)
        {
            // Only the first SkinnedMeshRenderer on each object is used. The preloader keeps its
            // own bones and components and takes the downloaded mesh and shared material.
            SkinnedMeshRenderer virtualSkinnedMesh = _loadedVisitorGameObject.GetComponentInChildren<SkinnedMeshRenderer>();
            SkinnedMeshRenderer loadedSkinnedMesh = e.Avatar.GetComponentInChildren<SkinnedMeshRenderer>();
            virtualSkinnedMesh.sharedMesh = loadedSkinnedMesh.sharedMesh;
            virtualSkinnedMesh.sharedMaterial = loadedSkinnedMesh.sharedMaterial;
            // This edits the shared material itself, so every renderer that uses it sees these
            // values.
            virtualSkinnedMesh.sharedMaterial.SetFloat("_BumpScale", 0.1f);
            virtualSkinnedMesh.sharedMaterial.SetFloat("_Smoothness", 0.1f);
        }

        // Destroyed after a random 0.5 to 1.5 seconds, even when no preloader existed to receive
        // its mesh.
        UnityEngine.Object.Destroy(e.Avatar, UnityEngine.Random.Range(0.5f, 1.5f));

    }

}
