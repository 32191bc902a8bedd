/*
 * Shows one MediaResource's name and selection toggle and keeps the two in step in both
 * directions. OnDestroy drops the resource subscription made in Initialize, so Initialize must run
 * first.
 */
using TMPro;
using UnityEngine;

public class GaleryResourceView : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI _resourceNameField;
	[SerializeField] private LanrolinToggle _repeatableToggle;
	[SerializeField] private LanrolinToggle _selectedToggle;

	private MediaResource _resource;
	public void Initialize(MediaResource resource)
	{
		_resource = resource;
		_resourceNameField.text = resource.Name;
		_selectedToggle.isOn = resource.IsSelected;
		_selectedToggle.onValueChanged.AddListener(OnSelectedChange);
		resource.SelectStatusChanged += SetSelectedFromRemote;
	}
	
	private void OnDestroy()
	{
		_resource.SelectStatusChanged -= SetSelectedFromRemote;
	}

	/// <summary>
	/// Uses SetIsOnWithoutNotify so that a change coming from the resource does not loop back
	/// through OnSelectedChange.
	/// </summary>
	private void SetSelectedFromRemote(MediaResource resource, bool value)
	{
		if(_selectedToggle.isOn == value)
			return;
		
		_selectedToggle.SetIsOnWithoutNotify(value);
	}
	
	private void SetRepeatableFromRemote(MediaResource resource, bool value)
	{
	}

	private void OnRepeatableChange(bool value)
	{
		_resource.SetRepeatableStatus(value, false);
	}
	
	/// <summary>
	/// Once the resource is selected, this row cannot deselect it: the toggle is silently forced
	/// back on. Otherwise the new value is passed to the resource.
	/// </summary>
	private void OnSelectedChange(bool value)
	{
		if (_resource.IsSelected)
		{
			_selectedToggle.SetIsOnWithoutNotify(true);
		}
		else
		{
			_resource.SetSelectStatus(value);
		}
	}

	public void InitializeUIRuleFilter(bool admin)
	{
	}
}
