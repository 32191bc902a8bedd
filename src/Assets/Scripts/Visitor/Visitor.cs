/*
 * Drives one avatar in the exhibition scene, either the local player or a remote one, as chosen by
 * Initialize, which must run before Start because Start reads the profile and the local flag. For
 * the local visitor it moves the CharacterController and owns a child camera target whose height
 * follows zoom and worldview. It also handles sitting and teleporting, and reacts to trigger
 * colliders by switching zone state and voice channels through the ExhibitionBehaviour singleton.
 * Remote visitors get a name label and a capsule collider so they can be clicked. Visibility
 * changes can be delayed, and only the latest request takes effect.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Threading.Tasks;
using Numba.Awaiting;

public class Visitor : MonoBehaviour, IClickableObject, ICameraTargetOwner, ISitable
{
    [SerializeField] private float _verticalVelocity = 0;
    [SerializeField] private LayerMask _groundDetectingLayerMask;

    [Header("Components")]
    [SerializeField] public CharacterController _characterController;
    [SerializeField] public Animator _animator;
    [SerializeField] public TextMeshProUGUI _displayNameField;
    [SerializeField] public Animator _displaySpeakingAnimator;
    [SerializeField] public ParticleSystem _particleSystem;

    public VisitorViewSynchronizer ViewSynchronizer { get; private set; }
    public CommunicationAgent CommunicationAgent { get; private set;}
    
    private bool _isLocalVisitor;
    public UserProfile Profile { get; private set;}
    public bool IsVisible { get; private set;} = true;
    private bool _isWalkByNavMeshAgent;
    public float CurrentSpeed { get; set; }

    private bool _isSitting;
    public bool IsSitting { get { return _isSitting; } }

    private SittingPlace _currentSittingPlace;
    private Transform _transform;
    /// <summary>
    /// Voice subzone the local visitor is inside; while set, the voice channel is the subzone's
    /// rather than its parent zone's.
    /// </summary>
    private IVoiceSubzone _currentSubzone;
    /// <summary>
    /// Ticket counter for SetVisiblity: each call takes the next number, and after its delay a call
    /// applies only if no newer call has started.
    /// </summary>
    private int _visibilityChanges;
    private Zone _currentZone;
    public Zone CurrentZone { get { return _currentZone; } }

    /// <summary>
    /// True for Admin, Speaker and GrandMaster; any other role, Operator included, gives false.
    /// </summary>
    public bool HasSpeakerRole
    {
        get
        {
            return Profile.AccessRole == ExhibitionAccessRole.Admin || Profile.AccessRole == ExhibitionAccessRole.Speaker || Profile.AccessRole == ExhibitionAccessRole.GrandMaster;
        }
    }

    [SerializeField]
    private float _animationSmothFactor = 0.5f;

    #region Movement Settings
    [SerializeField, Header("Movement Settings")] private float _moveSpeed = 1f;
    [SerializeField] private float _moveBoostSpeed = 3.5f;
    [SerializeField] private float _rotationAnglePerSecond = 90;

    [SerializeField] private float _gravity = -9.81f;
    [SerializeField] private float _jumpHeight = 1f;
    [SerializeField] private float _jumpBoostHeight = 1.5f;
    /// <summary>
    /// Seat position saved by SitDown, which StandUp moves the avatar back to.
    /// </summary>
    private UnityEngine.Vector3 _standUpPosition = UnityEngine.Vector3.zero;
	#endregion Movement Settings

	#region ICameraTargetOwner
	#region Worldview Settings
	private WorldviewVisitorSettings _worldviewSettings = new WorldviewVisitorSettings();

    [SerializeField] private Transform _avatarSitPlace;
    #endregion Worldview Settings

    private CameraTargetOwnerMoveBehaviour _currentMoveStrategy;
	public CameraTargetOwnerMoveBehaviour OwnerMoveBehaviour { get { return _currentMoveStrategy; } }

	private Transform _cameraTarget;
	public Transform CameraTarget {  get { return _cameraTarget; } }

    /// <summary>
    /// Running height animation, kept so a new zoom request can stop it before starting another.
    /// </summary>
    private Coroutine _cameraTargetOffsetCoroutine;

	public Transform Owner { get { return _transform; } }
    #endregion ICameraTargetOwner

    /// <summary>
    /// Sets up the visitor after spawning: profile, VR flag and operator role go to the view
    /// synchronizer, and a new CameraTarget child is created at the reset height. Every
    /// camera-target method and OnDestroy dereference what this creates, so it must run first.
    /// </summary>
    public void Initialize(bool isLocal, UserProfile profile)
    {
        _isLocalVisitor = isLocal;
        Profile = profile;

        ViewSynchronizer = GetComponent<VisitorViewSynchronizer>();
        ViewSynchronizer.Initialize(isLocal, profile.isVR, Profile.AccessRole == ExhibitionAccessRole.Operator);

        CommunicationAgent = new CommunicationAgent();

        _cameraTarget = new GameObject("CameraTarget").transform;
        _cameraTarget.parent = transform; 
        ResetCameraTarget();
    }

    /// <summary>
    /// Puts the camera target straight above the pivot at CameraTargetResetOffsetY and clears any
    /// rotation, dropping any zoom height; with the default of 2.5 it sits 2.5 units up.
    /// </summary>
    public void ResetCameraTarget()
    {
        _cameraTarget.localRotation = Quaternion.identity;
        _worldviewSettings.CurrentTargetOffset = Vector3.up * _worldviewSettings.CameraTargetResetOffsetY;
        _cameraTarget.localPosition = _worldviewSettings.CurrentTargetOffset;
    }

    /// <summary>
    /// Maps a zoom value inside the open range between ZoomForMinCameraTargetOffset and
    /// ZoomForMaxCameraTargetOffset linearly onto the target height range, then animates to it.
    /// Values on or outside the bounds are ignored. With the defaults, a zoom of 1.225 gives
    /// offsetPercent 0.775 / 0.0155 = 50, so the height is 1.7 + 0.8 / 100 * 50 = 2.1.
    /// </summary>
    public void ApplyZoom(float value)
    {
        if(value <= _worldviewSettings.ZoomForMinCameraTargetOffset || value >= _worldviewSettings.ZoomForMaxCameraTargetOffset) return;

        // Stopping the previous animation keeps two coroutines from writing the target position at
        // once.
        if (_cameraTargetOffsetCoroutine != null)
        {
            StopCoroutine(_cameraTargetOffsetCoroutine);
            _cameraTargetOffsetCoroutine = null;
        }

        float offsetPercent = (value - _worldviewSettings.ZoomForMinCameraTargetOffset) / 
            ((_worldviewSettings.ZoomForMaxCameraTargetOffset - _worldviewSettings.ZoomForMinCameraTargetOffset) / 100);

        float offsetMultiplier = (_worldviewSettings.CameraTargetMaxZoomOffsetY - _worldviewSettings.CameraTargetMinZoomOffsetY) / 100 * offsetPercent;
        
        _cameraTargetOffsetCoroutine = StartCoroutine(SmoothUpdateTargetOffset(Vector3.up * (_worldviewSettings.CameraTargetMinZoomOffsetY + offsetMultiplier)));
    }

    /// <summary>
    /// Lerps from the current position to the target over a fixed 30 frames, whatever the frame
    /// time. The factor runs 1/30, 2/30 … 30/30, so the last frame lands exactly on the target.
    /// </summary>
    private IEnumerator SmoothUpdateTargetOffset(Vector3 targetOffset)
    {
        const int animationFrameCount = 30;
        float frameCount = 0f;
        float deltaTime = 1f / animationFrameCount;
        Vector3 startOffset = _cameraTarget.localPosition;

        while(frameCount < animationFrameCount)
        {
            _cameraTarget.localPosition = Vector3.Lerp(startOffset, targetOffset, (frameCount + 1f) * deltaTime);

            frameCount += 1f;
            yield return new WaitForEndOfFrame();
		}
    }

	/// <summary>
	/// Each view sets a reset height, a visibility and a move strategy, then resets the camera
	/// target. First person hides the model after 300 ms. Third person and both free-look modes
	/// show it after 500 ms. Operator hides it at once and flies. Photo mode moves the camera
	/// target instead of the body. An unknown value only logs an error and keeps the old strategy.
	/// </summary>
	public void OnWorldviewChanged(EWorldviewType viewBehaviour)
	{
		switch (viewBehaviour)
		{
            case EWorldviewType.FirstPerson:
            {
                _worldviewSettings.CameraTargetResetOffsetY = 1.7f;
                SetVisiblity(isVisible: false, delayMs: 300);//fix for clipping the camera through the visitor model
                _currentMoveStrategy = new VisitorGroundMoveBehaviour(_transform, _characterController, _animator);

                ResetCameraTarget();
                break;
            }

            case EWorldviewType.ThirdPerson:
            {
                _worldviewSettings.CameraTargetResetOffsetY = 2.5f;
                SetVisiblity(isVisible: true, delayMs: 500);//fix for clipping the camera through the visitor model
                _currentMoveStrategy = new VisitorGroundMoveBehaviour(_transform, _characterController, _animator);

                ResetCameraTarget();
                break;
            }

            case EWorldviewType.FreeLookAutorotate:
            case EWorldviewType.FreeLookManualRotate:
            {
                _worldviewSettings.CameraTargetResetOffsetY = 2.5f;
                SetVisiblity(isVisible: true, delayMs: 500);//fix for clipping the camera through the visitor model
                _currentMoveStrategy = new VisitorGroundMoveBehaviour(_transform, _characterController, _animator);

                ResetCameraTarget();
                break;
            }

            case EWorldviewType.Operator:
            {
                _worldviewSettings.CameraTargetResetOffsetY = 0f;
                SetVisiblity(isVisible: false);
                _currentMoveStrategy = new VisitorFlyMoveBehaviour(_transform, _characterController);
                
                ResetCameraTarget();
                break;
            }
            
            case EWorldviewType.PhotoMode:
            {
                _worldviewSettings.CameraTargetResetOffsetY = 1.7f;
                SetVisiblity(isVisible: true);
                _currentMoveStrategy = new VisitorPhotoModeBehaviour(_cameraTarget);

                ResetCameraTarget();
                break;
            }

            default:
            {
                Debug.LogError($"Visitor uncknown {viewBehaviour} worldview type");
                break;
            }
        }
    }

    /// <summary>
    /// The transform is cached here because the move strategies, Owner and the movement methods all
    /// use _transform.
    /// </summary>
    private void Awake()
    {
        _transform = transform;
	}

    private void Start()
    {
        // Local non-VR avatars look up the SitPlace bone under Armature/Hips, which SitDown aligns
        // with the seat. Remote avatars get a name label and a clickable capsule 1.8 high centred
        // 1 up, so it spans 0.1 to 1.9.
        if (_isLocalVisitor)
        {
            if (!Profile.isVR)
            {
                _avatarSitPlace = _transform.Find("Armature").Find("Hips").Find("SitPlace");
            }
        }
        else
        {
            if (_displayNameField != null)
            {
                _displayNameField.text = Profile.DisplayName;
            }

            var clickableCapsule = gameObject.AddComponent<CapsuleCollider>();
            clickableCapsule.height = 1.8f;
            clickableCapsule.radius = 0.3f;
            clickableCapsule.center = new Vector3(0, 1f, 0);
        }
    }

    /// <summary>
    /// Switches every SkinnedMeshRenderer under the avatar after delayMs. For example, a hide with
    /// 300 ms followed by a show with 0 ms makes the show apply at once; the hide then wakes
    /// holding an old ticket and is dropped.
    /// </summary>
    public async void SetVisiblity(bool isVisible, int delayMs = 0)
    {
        int visibilityChange = ++_visibilityChanges;
        await Task.Delay(delayMs);
        if (visibilityChange != _visibilityChanges)
            return;

        var renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var renderer in renderers)
        {
            renderer.enabled = isVisible;
        }
        IsVisible = isVisible;
    }

    /// <summary>
    /// Sets the emoji as the particle material's _BaseMap and lets the system emit for a single
    /// frame; Stop with no arguments only halts emission, so particles already emitted finish their
    /// lifetime.
    /// </summary>
    public async void ExpressEmoji(Texture2D texture)
    {
        if (_particleSystem != null)
        {
            _particleSystem.GetComponent<Renderer>().material.SetTexture("_BaseMap", texture);
            _particleSystem.Play();
            await new WaitForEndOfFrame();
            _particleSystem.Stop();
        }
    }

    public void SetActiveSpeakSign(bool isActive)
    {
        if (_displaySpeakingAnimator != null)
        {
            _displaySpeakingAnimator.SetBool("Speaking", isActive);
        }
    }

    /// <summary>
    /// Only sets animator parameters; it moves nothing.
    /// </summary>
    public void OnBodyMoveByCamera(Vector2 dir, float speed)
    {
        _animator.SetFloat("Speed", speed);
        _animator.SetFloat("MoveDirectionRelativeForward", dir.y);
        _animator.SetFloat("MoveDirectionsRelativeRight", dir.x);
    }

    /// <summary>
    /// Zeroes every locomotion parameter, including RotateAngle, which OnBodyMoveByCamera never
    /// sets.
    /// </summary>
    public void OnBodyStay()
    {
        _characterController.Move(Vector3.zero);
        _animator.SetFloat("Speed", 0);
        _animator.SetFloat("MoveDirectionRelativeForward", 0);
        _animator.SetFloat("MoveDirectionsRelativeRight", 0);
        _animator.SetFloat("RotateAngle", 0);
    }

    /// <summary>
    /// Speed blends from _moveSpeed to _moveBoostSpeed by accelerationPercent; 0.5 with the
    /// defaults gives 1 + 0.5 * 2.5 = 2.25. Rotation steps toward the requested turn at a rate
    /// scaled by the larger mouse sensitivity.
    /// </summary>
    public void OnBodyFly(Vector2 direction, Quaternion deltaRotation, float accelerationPercent, float strongVerticalAcceleration, Vector2 mouseSensivity)
    {
        var currentSpeed = _moveSpeed + accelerationPercent * (_moveBoostSpeed - _moveSpeed);
        direction *= currentSpeed;
        var moveDirection = _transform.TransformDirection(new Vector3(direction.x, 0, direction.y));

        var rotation = (_transform.rotation * deltaRotation).eulerAngles;
        // Dropping roll keeps the flying body from tilting sideways.
        rotation.z = 0;
        _transform.rotation = Quaternion.RotateTowards(_transform.rotation, Quaternion.Euler(rotation), _rotationAnglePerSecond * System.Math.Max(mouseSensivity.x, mouseSensivity.y) * Time.deltaTime);

        // Vertical motion is added after TransformDirection, so it stays on world Y whatever the
        // body's pitch.
        moveDirection.y += strongVerticalAcceleration * currentSpeed;
        _characterController.Move(moveDirection * Time.deltaTime);
    }

    /// <summary>
    /// Frees any seat already held. The controller is then disabled so direct position writes are
    /// not overridden, and the sit animation starts. After one update the body moves so the
    /// SitPlace bone meets the seat. After a second update the bone is measured again and the body
    /// moves by any remaining gap. The seat is reported as taken only at the end, and
    /// _avatarSitPlace must already be set.
    /// </summary>
    public async void SitDown(SittingPlace seat)
    {
        if (_currentSittingPlace != null)
        {
            Singleton<ExhibitionBehaviour>.Instance.Multiplayer.SendSeatStatus(_currentSittingPlace.SeatId, false);
            _currentSittingPlace = null;
        }

        _characterController.enabled = false;
        _animator.SetBool("Sit", true);

        await new WaitForUpdate();
        
        _standUpPosition = seat.transform.position;
        Vector3 delta = seat.transform.position - _avatarSitPlace.position;
        _transform.position += delta;
        _transform.forward = seat.transform.forward;

        await new WaitForUpdate();
        Vector3 delta2 = seat.transform.position - _avatarSitPlace.position;
        _transform.position += delta2;

        _currentSittingPlace = seat;
        _isSitting = true;
        Singleton<ExhibitionBehaviour>.Instance.Multiplayer.SendSeatStatus(_currentSittingPlace.SeatId, true);
    }

    /// <summary>
    /// Needs a held seat, since _currentSittingPlace is dereferenced. The controller is re-enabled
    /// only after the position write, so the jump back is not overridden.
    /// </summary>
    public void StandUp()
    {
        _isSitting = false;
        _animator.SetBool("Sit", false);
        _transform.position = _standUpPosition;
        _characterController.enabled = true;
        ResetCameraTarget();

        Singleton<ExhibitionBehaviour>.Instance.Multiplayer.SendSeatStatus(_currentSittingPlace.SeatId, false);
        _currentSittingPlace = null;
    }

    /// <summary>
    /// Before moving, leaves zone state as an exit would: voice returns to the parent zone's
    /// channel, the zone is reported as left and both zone fields are cleared. It then stands up if
    /// seated and moves with the controller disabled, since an enabled CharacterController
    /// overrides direct transform writes.
    /// </summary>
    public void TeleportTo(Transform endPoint)
    {
        if (_currentSubzone != null)
        {
            Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.JoinToChannel(_currentSubzone.ParentZone.VoiceZoneName, false);
        }
        if(_currentZone != null)
        {
            Singleton<ExhibitionBehaviour>.Instance.OnLocalVisitorSwitchZoneState(_currentZone.Id.ToString(), false);
            _currentZone.LocalVisitorColliderExecuteEvent(false);
            _currentZone = null;
            _currentSubzone = null;
        }

        if (_isSitting)
        {
            StandUp();
        }

        _characterController.enabled = false;
        _transform.rotation = endPoint.rotation;
        _transform.position = endPoint.position;
        _characterController.enabled = true;

        Singleton<ExhibitionBehaviour>.Instance.ResetCameraToHead();
    }

    public void OnLocalUserClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.UI.ShowVisitorProfile(Profile);
    }

    /// <summary>
    /// Only the local visitor reacts. A collider with a Zone counts only as a zone, even if it also
    /// has a subzone. Entering a zone leaves any subzone channel, with an alert naming the zone,
    /// and reports the zone as entered. Entering a subzone switches voice to that subzone. Any
    /// PlayerOnTriggerExecutableBehaviour on the collider runs in either case.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (!_isLocalVisitor) return;

        var zone = other.GetComponent<Zone>();
        if (zone != null)
        {
            if (_currentSubzone != null)
            {
                Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.LeaveConcreteZoneChannel();
                _currentSubzone = null;
                Singleton<ExhibitionBehaviour>.Instance.UI.ShowAllert(I2.Loc.LocalizationManager.GetTranslation("AllertWindow/ChangeChatChannel") + " " + zone.Name, duration: 3f);
            }

            Singleton<ExhibitionBehaviour>.Instance.OnLocalVisitorSwitchZoneState(zone.Id.ToString(), true);
            zone.LocalVisitorColliderExecuteEvent(true);
            _currentZone = zone;
        }
        else
        {
            var subzone = other.GetComponent<IVoiceSubzone>();
            if (subzone != null)
            {
                _currentSubzone = subzone;
                Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.JoinToChannel(_currentSubzone.VoiceName, false);
                Singleton<ExhibitionBehaviour>.Instance.UI.ShowAllert(I2.Loc.LocalizationManager.GetTranslation("AllertWindow/ChangeChatChannel") + " Meetingroom", duration: 3f);
            }
        }

        var triggerExecutable = other.GetComponent<PlayerOnTriggerExecutableBehaviour>();
        if(triggerExecutable != null)
        {
            triggerExecutable.OnTriggerEnterExecute();
        }
    }

    /// <summary>
    /// Leaving a zone clears _currentZone only when it is that zone, so leaving an overlapping
    /// older zone after entering a new one keeps the new one. Leaving the current subzone returns
    /// voice to its parent zone's channel, and exits from other subzones change nothing.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (!_isLocalVisitor) return;

        var zone = other.GetComponent<Zone>();
        if (zone != null)
        {
            Singleton<ExhibitionBehaviour>.Instance.OnLocalVisitorSwitchZoneState(zone.Id.ToString(), false);
            zone.LocalVisitorColliderExecuteEvent(false);

            if (_currentZone == zone)
            {
                _currentZone = null;
            }
        }
        else
        {
            var subzone = other.GetComponent<IVoiceSubzone>();
            if (subzone != null && subzone == _currentSubzone)
            {
                Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.JoinToChannel(_currentSubzone.ParentZone.VoiceZoneName, false);
                _currentSubzone = null;
            }
        }

        var triggerExecutable = other.GetComponent<PlayerOnTriggerExecutableBehaviour>();
        if (triggerExecutable != null)
        {
            triggerExecutable.OnTriggerExitExecute();
        }
    }

    /// <summary>
    /// VR visitors other than operators are removed through their parent object when they have one,
    /// taking the whole parent hierarchy. Every other visitor removes only this object.
    /// </summary>
    public void Destroy()
    {
        if (Profile.isVR && Profile.AccessRole != ExhibitionAccessRole.Operator)
        {
            if (transform.parent == null)
            {
                Destroy(gameObject);
            }
            else
            {
                Destroy(transform.parent.gameObject);
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Relies on Initialize having set ViewSynchronizer.
    /// </summary>
    private void OnDestroy()
    {
        ViewSynchronizer.enabled = false;
    }
}

/// <summary>
/// Camera-target heights and zoom bounds used by Visitor: zoom from 0.45 to 2 maps linearly to
/// heights from 1.7 to 2.5.
/// </summary>
public class WorldviewVisitorSettings
{
    public float CameraTargetResetOffsetY = 2.5f;

    public float CameraTargetMinZoomOffsetY = 1.7f;
    public float CameraTargetMaxZoomOffsetY = 2.5f;

    public float ZoomForMaxCameraTargetOffset = 2f;
    public float ZoomForMinCameraTargetOffset = 0.45f;

    /// <summary>
    /// ResetCameraTarget overwrites this with the reset height.
    /// </summary>
    public Vector3 CurrentTargetOffset = Vector3.up * 2.5f;
}
