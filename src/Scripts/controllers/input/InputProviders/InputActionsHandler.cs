/*
 * Base for components that take input events from an InputActionsProvider. Initialize registers
 * the component for a list of action types. The provider then calls the virtual On* methods, and
 * subclasses override only the ones they need.
 */
using System;
using UnityEngine;

public abstract class InputActionsHandler : MonoBehaviour
{
    [SerializeField]
    private EInputActionType[] HandlableInputActions;

    protected void Initialize(InputActionsProvider inputActionsProvider, EInputActionType[] handleActionTypes = null)
    {
        // Extra types are appended to the serialized list and the field is replaced, so a second
        // call adds them again as duplicates. A null argument registers only the serialized list.
        if (handleActionTypes != null)
        {
            var combined = new EInputActionType[HandlableInputActions.Length + handleActionTypes.Length];
            var count = 0;

            Array.Copy(HandlableInputActions, 0, combined, count, HandlableInputActions.Length);
            count += HandlableInputActions.Length;

            Array.Copy(handleActionTypes, 0, combined, count, handleActionTypes.Length);

            HandlableInputActions = combined;
        }

        inputActionsProvider.RegisterInputHandler(this, HandlableInputActions);
    }

    public virtual void OnHorizontalDirectionUpdate(Vector2 direction) { }
    public virtual void OnVerticalDirectionUpdate(float direction) { }
    public virtual void OnLookDeltaUpdate(Vector2 lookDelta) { }
    public virtual void OnZoomDeltaUpdate(float zoomDelta) { }
    public virtual void OnBoostUpdate(bool boost) { }
    public virtual void OnJump() { }
}
