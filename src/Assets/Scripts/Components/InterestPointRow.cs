/*
 * Shows an interest point's name in a list row. On click, it passes the point and the row's
 * position among its siblings to the callback given at setup.
 */
using System;
using TMPro;
using UnityEngine;
using LanrolinSDK;

public class InterestPointRow : MonoBehaviour
{
    [SerializeField] private TMP_Text _standNameField;

    private VSDK_InterestPoint _point;
    private Action<VSDK_InterestPoint, int> OnClickAction;

    public void Initialize(VSDK_InterestPoint point, Action<VSDK_InterestPoint, int> onClick)
    {
        _point = point;
        _standNameField.text = _point.Name;
        OnClickAction = onClick;
    }

    public void OnClick()
    {
        OnClickAction?.Invoke(_point, transform.GetSiblingIndex());
    }
}
