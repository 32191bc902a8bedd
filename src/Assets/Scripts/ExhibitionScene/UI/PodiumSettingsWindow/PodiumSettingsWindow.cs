/*
 * Drives a podium's settings panel. Initialize binds the panel to a ModelPodium, builds one
 * PodiumResourceView per media resource and subscribes to the podium's resource-change event. When
 * the podium reports a new resource, the panel moves its subscription to that resource's
 * AnimationExtension and rebuilds the list of animation rows. Each later state change from that
 * extension rebuilds the rows again and syncs the play toggle. Row clicks, buttons and toggles are
 * forwarded to the podium, and OnDestroy removes both event subscriptions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PodiumSettingsWindow : UICanvasResizableWindow
{
    [SerializeField]
    private PodiumResourceView _resourceViewPrefab;
    [SerializeField]
    private RectTransform _resourceViewContainer;
    [SerializeField]
    private GameObject _adminControlsBlock;
    [SerializeField]
    private LanrolinToggle _shareModeToggle;
    [SerializeField]
    private AnimationRow _animationPrefab;
    [SerializeField]
    private RectTransform _animationsContainer;
    [SerializeField]
    private LanrolinToggle _playSwitchToggle;
    [SerializeField]
    private GameObject _animationWindow;

    private ModelPodium _parentPodium;
    private AnimationExtension _currentAnimations;
    /// <summary>
    /// Filled in Initialize; Resource_Changed looks up the view for the changed resource in this
    /// list.
    /// </summary>
    private List<PodiumResourceView> _resourceViews = new List<PodiumResourceView>();

    public void Initialize(ModelPodium podium, List<MediaResource> resources)
    {
        _parentPodium = podium;
        _shareModeToggle.isOn = podium.EnableNetworkSynchronization;
        // The listener is added after isOn is set, so the initial assignment does not call back
        // into the podium.
        _shareModeToggle.onValueChanged.AddListener(podium.OnChangeShareModeClick);
        podium.ResourceChangedEvent += Resource_Changed;
        foreach (MediaResource item in resources)
        {
            var resourceView = Instantiate(_resourceViewPrefab, _resourceViewContainer);
            resourceView.Initialize(this, item);
            _resourceViews.Add(resourceView);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Initialize must have run before destruction, since _parentPodium is dereferenced here
        // without a check.
        _parentPodium.ResourceChangedEvent -= Resource_Changed;
        if (_currentAnimations != null)
            _currentAnimations.StateChangedEvent -= _currentAnimations_StateChangedEvent;
    }

    private void Resource_Changed(MediaResource resource, AnimationExtension animations)
    {
        foreach (Transform item in _animationsContainer)
        {
            Destroy(item.gameObject);
        }

        // Destroy only takes effect at the end of the frame, so the children are detached now to
        // leave the container empty before new rows are instantiated.
        _animationsContainer.DetachChildren();
        if (_currentAnimations != null)
            _currentAnimations.StateChangedEvent -= _currentAnimations_StateChangedEvent;
        _currentAnimations = null;
        // The toggle is reset without notification so that this cleanup does not trigger the
        // podium's OnPlayingAnimationStateSwitch.
        _playSwitchToggle.SetIsOnWithoutNotify(false);
        // A null extension leaves the row list empty and no animation subscription active.
        if (animations == null)
        {
            return;
        }
        _currentAnimations = animations;
        _currentAnimations.StateChangedEvent += _currentAnimations_StateChangedEvent;
        // First throws if the resource has no view built in Initialize.
        var view = _resourceViews.First(v => v.Resource.Equals(resource));
        if (_currentAnimations.AnimationsCount > 0)
        {
            view.ActivateAnimationButton();
        }
        foreach (AnimationState item in _currentAnimations)
        {
            // A row is marked as selected when its clip name matches the name of the currently
            // played animation.
            Instantiate(_animationPrefab, _animationsContainer).Initialize(item, AnimationClipClick, _currentAnimations.CurrentPlayedAnimation.name == item.name);
        }
    }

    private void _currentAnimations_StateChangedEvent(AnimationInfo animationInfo)
    {
        // The rows are rebuilt on every state change so the selected mark follows the clip that is
        // now playing.
        _playSwitchToggle.SetIsOnWithoutNotify(animationInfo.AnimationState == LanrolinAnimationState.Playing);
        for (int i = 0; i < _animationsContainer.childCount; i++)
        {
            Destroy(_animationsContainer.GetChild(i).gameObject);
        }
        _animationsContainer.DetachChildren();
        foreach (AnimationState item in _currentAnimations)
        {
            Instantiate(_animationPrefab, _animationsContainer).Initialize(item, AnimationClipClick, _currentAnimations.CurrentPlayedAnimation.name == item.name);
        }
    }

    private void AnimationClipClick(AnimationState animation, int index)
    {
        _parentPodium.OnAnimationClick(animation, index);
    }

    public void OnCloseClick()
    {
        CloseWindow();
    }

    /// <summary>
    /// The value is set without notification so a state received from the podium is not sent back
    /// through the toggle's listener.
    /// </summary>
    public void StandScreenGalery_OnSynchronizationChanged(bool value)
    {
        _shareModeToggle.SetIsOnWithoutNotify(value);
    }

    public void InitializeUIRuleFilter(bool admin)
    {
        _adminControlsBlock.SetActive(admin);
    }

    public bool CanChangeModel()
    {
        return !_parentPodium.IsModelLoading;
    }

    [ContextMenu("UploadFile")]
    public void OnUploadFileClick()
    {
        _parentPodium.OnUploadFileClick();
    }

    public void OnPlayingAnimationStateSwitch(bool isPlaying)
    {
        _parentPodium.OnPlayingAnimationStateSwitch(isPlaying);
    }

    public void OnStopAnimationClick()
    {
        _parentPodium.OnStopAnimationClick();
    }

    public void OnActivateAnimationListWindowClick()
    {
        _animationWindow.SetActive(true);
    }
}
