/*
 * Shows one media resource as a row in the podium settings window, with its name, a selection
 * toggle, a loading indicator and an animation button. Initialize must run first. It subscribes to
 * the resource's events, so selection changes, load progress and errors coming from the resource
 * update the row. When the user flips the toggle, the row asks the parent window before changing
 * the resource's selection. OnDestroy detaches the resource handlers.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PodiumResourceView : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _resourceNameField;
    [SerializeField]
    private LanrolinToggle _selectedToggle;
    [SerializeField]
    private GameObject _loadingAnimation;
    [SerializeField]
    private GameObject _animationButton;
    /// <summary>
    /// Set by Initialize; asked whether the model may change, and told when the animation list
    /// should open.
    /// </summary>
    private PodiumSettingsWindow _parentWindow;

    public ModelResource Resource { get; private set; }

    public void Initialize(PodiumSettingsWindow parentWindow, MediaResource resource)
    {
        _parentWindow = parentWindow;
        Resource = resource as ModelResource;
        _resourceNameField.text = resource.Name;
        _selectedToggle.isOn = resource.IsSelected;
        _selectedToggle.onValueChanged.AddListener(OnSelectedChange);
        resource.SelectStatusChanged += SetSelectedFromRemote;
        Resource.ErrorEvent += _resource_ErrorEvent;
        Resource.ProgressProcessEvent += _resource_ProgressProcessEvent;
        Resource.LoadedEvent += _resource_LoadedEvent;
    }

    public void ActivateAnimationButton()
    {
        _animationButton.SetActive(true);
    }

    private void _resource_LoadedEvent()
    {
    }

    private void _resource_ProgressProcessEvent(float progress)
    {
        // Shows the indicator on any progress below 1 while hidden, and hides it only when
        // progress equals exactly 1; for example, 0.3 shows it and 1 hides it.
        if (!_loadingAnimation.activeInHierarchy && progress < 1)
        {
            _loadingAnimation.SetActive(true);
        }
        if (progress == 1)
        {
            _loadingAnimation.SetActive(false);
        }
    }

    private void _resource_ErrorEvent(string error)
    {
        _loadingAnimation.SetActive(false);
        _resourceNameField.color = Color.red;
    }

    private void SetSelectedFromRemote(MediaResource resource, bool value)
    {
        if (!value)
        {
            _animationButton.SetActive(false);
        }
        // Uses SetIsOnWithoutNotify so OnSelectedChange does not run and call SetSelectStatus back
        // on the resource.
        if (_selectedToggle.isOn == value)
            return;

        _selectedToggle.SetIsOnWithoutNotify(value);
    }

    private void OnRepeatableChange(bool value)
    {
        
    }

    private void OnSelectedChange(bool value)
    {
        if (!_parentWindow.CanChangeModel())
        {
            // A refused change puts the toggle back to the resource's current state without firing
            // onValueChanged again.
            _selectedToggle.SetIsOnWithoutNotify(Resource.IsSelected);
            return;
        }

        if (!value)
        {
            _animationButton.SetActive(false);
        }
        Resource.SetSelectStatus(value);
    }

    public void OnAnimationButtonClick()
    {
        _parentWindow.OnActivateAnimationListWindowClick();
    }

    private void OnDestroy()
    {
        Resource.SelectStatusChanged -= SetSelectedFromRemote;
        Resource.ErrorEvent -= _resource_ErrorEvent;
        Resource.ProgressProcessEvent -= _resource_ProgressProcessEvent;
        Resource.LoadedEvent -= _resource_LoadedEvent;
    }
}
