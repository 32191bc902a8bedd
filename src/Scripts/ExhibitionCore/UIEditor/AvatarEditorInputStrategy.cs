/*
 * Turns horizontal mouse movement into avatar rotation while the right button is held. Activate
 * stores the rotation callback and switches the PlayerInput to the named action map, and the two
 * handlers receive input action callbacks.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class AvatarEditorInputStrategy : MonoBehaviour
{
    [SerializeField] private string _handledInputMapName;
    [SerializeField] private PlayerInput _input;

    private System.Action<float> OnAvatarRotateEvent;
    private bool _isRightClicked;

    public void Activate(System.Action<float> onAvatarRotate)
    {
        OnAvatarRotateEvent = onAvatarRotate;

        _input.SwitchCurrentActionMap(_handledInputMapName);
    }

    public void OnRightClick(InputAction.CallbackContext context)
    {
        // Performed sets the hold flag and Canceled clears it; other phases leave it unchanged.
        switch (context.phase)
        {
            case InputActionPhase.Performed:
                _isRightClicked = true;
                break;
            case InputActionPhase.Canceled:
                _isRightClicked = false;
                break;
        }
    }

    public void OnMouseHorizontalMove(InputAction.CallbackContext context)
    {
        if(_isRightClicked)
        {
            var result = context.ReadValue<float>();
            
            // Does nothing if Activate was never called.
            OnAvatarRotateEvent?.Invoke(result);
        }
    }
}
