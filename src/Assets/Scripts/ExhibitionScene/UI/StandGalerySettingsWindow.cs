/*
 * Runs the settings panel for a stand screen gallery. Initialize binds the panel to a
 * StandScreenGalery, sets the share toggle from the gallery's sync flag and creates one
 * GaleryResourceView per media resource. The gallery's setters push sync, repeat and switch-time
 * state into the controls without notification, and upload clicks go back to the gallery.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class StandGalerySettingsWindow : UICanvasResizableWindow
{
    [SerializeField] private GaleryResourceView _resourceViewPrefab;
    [SerializeField] private RectTransform _resourceViewContainer;
    [SerializeField] private GameObject _adminControlsBlock;
    [SerializeField] private LanrolinToggle _shareModeToggle;
    [SerializeField] private LanrolinToggle _repeatAllToggle;
    [SerializeField] private TMP_Dropdown _switchResourceTimeDropdown;
    private StandScreenGalery _parentGalery;
    private List<GaleryResourceView> _resourceViews = new List<GaleryResourceView>();

    public void Initialize(StandScreenGalery galery, List<MediaResource> resources, List<string> timerVariants)
    {
        _parentGalery = galery;
        _shareModeToggle.isOn = galery.EnableNetworkSynchronization;
        // The listener is added after isOn is set, so the initial assignment does not reach the
        // gallery.
        _shareModeToggle.onValueChanged.AddListener(galery.OnChangeShareModeClick);

        foreach (var item in resources)
        {
            var resourceView = Instantiate(_resourceViewPrefab, _resourceViewContainer);
            resourceView.Initialize(item);
            _resourceViews.Add(resourceView);
        }
    }

    [ContextMenu("UploadFile")]
    public void OnUploadFileClick()
    {
        _parentGalery.OnUploadFileClick();
    }

    public void OnCloseClick()
    {
        CloseWindow();
    }

    public void StandScreenGalery_OnSynchronizationChanged(bool value)
    {
        _shareModeToggle.SetIsOnWithoutNotify(value);
    }

    public void StandScreenGalery_OnRepeatableStatusChanged(bool value)
    {
        _repeatAllToggle.SetIsOnWithoutNotify(value);
    }

    /// <summary>
    /// The index is a dropdown position, applied without notification so the change is not echoed
    /// back to the gallery.
    /// </summary>
    public void StandScreenGalery_OnSwitchContentTimeChanged(int index)
    {
        _switchResourceTimeDropdown.SetValueWithoutNotify(index);
    }

    /// <summary>
    /// The admin flag also reaches each resource view, so this only covers the views if it is
    /// called after Initialize.
    /// </summary>
    public void InitializeUIRuleFilter(bool admin)
    {
        _adminControlsBlock.SetActive(admin);
        foreach (var item in _resourceViews)
        {
            item.InitializeUIRuleFilter(admin);
        }
    }
}
