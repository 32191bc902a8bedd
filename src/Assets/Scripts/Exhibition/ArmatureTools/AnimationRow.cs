/*
 * A list row that shows an animation state's name in two text fields, can be highlighted, and on
 * click hands its animation and its current sibling index to a callback given at setup.
 */
using System;
using TMPro;
using UnityEngine;

public class AnimationRow : MonoBehaviour
{
    [SerializeField] private TMP_Text _animationNameField;
    [SerializeField] private TMP_Text _hoverField;
    [SerializeField] private GameObject _highlight;
    
    private AnimationState _animation;    
    private Action<AnimationState, int> OnClickAction;

    public void Initialize(AnimationState animation, Action<AnimationState,int> onClick, bool isActiveAnimations)
    {
        _animation = animation;
        _animationNameField.text = _animation.name;
        _hoverField.text = _animation.name;
        _highlight.SetActive(isActiveAnimations);
        OnClickAction = onClick;
    }

    public void OnClick()
    {
        // The index is read at click time, so it reflects the row's current order under its
        // parent, not its order when it was initialized.
        OnClickAction?.Invoke(_animation, transform.GetSiblingIndex());
    }
}
