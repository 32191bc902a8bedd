/*
 * Turns Unity Input System callbacks into the base provider's Update* calls and into pointer
 * interactions with scene objects. The state it shares is a set of blocking flags and the
 * pointer-on-UI flag. It also holds the look-interactable mode, active while that button is held,
 * and the object currently hovered or navigated. OnLookPosition stores the pointer position that
 * OnClick and OnLookInteractable later use for their raycasts. Hover uses a 10-unit ray, while
 * clicks and navigation use 30.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public sealed class PCInputActionsProvider : InputActionsProvider, IPointerHoverUiHandler
{
    [SerializeField]
    private LayerMask _raycastMask;

    [SerializeField]
    private float _mouseScrollSpeed;

    private float _verticalMouseSensivity = 1f;
    private float _horizontalMouseSensivity = 1f;

    private bool _isLookInteractable;
    private Vector2 _currentMousePosition;
    private bool _isPointerOnUI;
    /// <summary>
    /// Move blocking also stops boost and jump; jump blocking stops only jump.
    /// </summary>
    private bool _isPlayerMoveBlocked;
    private bool _isPlayerJumpBlocked;

    private INavigatableObject _currentNavigating;
    private ILookObject _currentLookObject;

    public void SetPointerOnUIStatus(bool isOnUI)
    {
        _isPointerOnUI = isOnUI;
    }

    public void SetPlayerMoveBlocking(bool value)
    {
        _isPlayerMoveBlocked = value;
    }

    public void SetPlayerJumpBlocking(bool value)
    {
        _isPlayerJumpBlocked = value;
    }

    public void OnHorizontalDirection(InputAction.CallbackContext context)
    {
        if (_isPlayerMoveBlocked)
        {
            return;
        }

        UpdateHorizontalDirection(context.ReadValue<Vector2>());
    }

    public void OnVerticalDirection(InputAction.CallbackContext context)
    {
        if (_isPlayerMoveBlocked)
        {
            return;
        }

        UpdateVerticalDirection(context.ReadValue<float>());
    }

    /// <summary>
    /// Look deltas are used only while the look-interactable button is held. They go to the
    /// navigated object if there is one, otherwise to the camera.
    /// </summary>
    public void OnLookDelta(InputAction.CallbackContext context)
    {
        if (_isPointerOnUI && !_isLookInteractable)
        {
            return;
        }

        Vector2 rawLookDelta = context.ReadValue<Vector2>();

        Vector2 lookDelta = new Vector2(rawLookDelta.x * _horizontalMouseSensivity, rawLookDelta.y * _verticalMouseSensivity);

        if (_isLookInteractable)
        {
            if (_currentNavigating == null)
            {
                UpdateLookDelta(lookDelta);
            }
            else
            {
                _currentNavigating.OnNavigationProcess(lookDelta);
            }
        }
    }

    public void OnLookPosition(InputAction.CallbackContext context)
    {
        // Moving onto UI ends any current hover. The pointer position is still tracked only while
        // the look-interactable button is held.
        if (_isPointerOnUI)
        {
            if (_currentLookObject != null)
            {
                _currentLookObject.OnLocalUserEndLook();
                _currentLookObject = null;
            }

            if (!_isLookInteractable)
            {
                return;
            }
        }

        _currentMousePosition = context.ReadValue<Vector2>();

        // Hover raycasts run only while not look-interacting. Each object gets a start callback
        // and repeated look callbacks, then an end callback when the ray leaves it, hits a
        // different object, or hits nothing.
        if (!_isLookInteractable)
        {
            Ray ray = Camera.main.ScreenPointToRay(_currentMousePosition);

            if (Physics.Raycast(ray, out var hit, 10f, _raycastMask))
            {
                var lookObject = hit.collider.gameObject.GetComponent<ILookObject>();

                if (lookObject != null)
                {
                    if (_currentLookObject == null)
                    {
                        _currentLookObject = lookObject;
                        _currentLookObject.OnLocalUserStartLook();
                    }
                    else
                    {
                        if (_currentLookObject == lookObject)
                        {
                            lookObject.OnLocalUserLook();
                        }
                        else
                        {
                            _currentLookObject.OnLocalUserEndLook();
                            _currentLookObject = lookObject;
                            _currentLookObject.OnLocalUserStartLook();
                        }
                    }
                }
                else
                {
                    if (_currentLookObject != null)
                    {
                        _currentLookObject.OnLocalUserEndLook();
                        _currentLookObject = null;
                    }
                }
            }
            else if (_currentLookObject != null)
            {
                _currentLookObject.OnLocalUserEndLook();
                _currentLookObject = null;
            }
        }
    }

    public void OnBoost(InputAction.CallbackContext context)
    {
        if (_isPlayerMoveBlocked)
        {
            return;
        }

        // The Started phase is ignored. Both press and release are dropped while movement is
        // blocked.
        switch (context.phase)
        {
            case InputActionPhase.Performed:
                UpdateBoost(true);
                break;

            case InputActionPhase.Canceled:
                UpdateBoost(false);
                break;
        }
    }

    public void OnJump(InputAction.CallbackContext context)
    {
        if (_isPlayerMoveBlocked || _isPlayerJumpBlocked)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            UpdateJump(true);
        }
    }

    public void OnZoom(InputAction.CallbackContext context)
    {
        if (_isPointerOnUI)
        {
            return;
        }

        float mouseScroll = context.ReadValue<Vector2>().y;

        // Only the scroll sign is kept, and it is inverted. Example: y = 120, speed 10, deltaTime
        // 0.02 gives -0.2; a scroll of zero stays zero.
        mouseScroll = mouseScroll == 0 ? 0 : _mouseScrollSpeed * Time.deltaTime * (mouseScroll / Mathf.Abs(mouseScroll)) * -1;

        UpdateZoomDelta(mouseScroll);
    }

    public void OnClick(InputAction.CallbackContext context)
    {
        // Clicks act on button release, using the last pointer position stored by OnLookPosition.
        if (context.phase != InputActionPhase.Canceled)
        {
            return;
        }

        if (!_isPointerOnUI)
        {
            Ray ray = Camera.main.ScreenPointToRay(_currentMousePosition);

            if (Physics.Raycast(ray, out var hit, 30f, _raycastMask))
            {
                var clickableObj = hit.collider.gameObject.GetComponent<IClickableObject>();

                if (clickableObj != null)
                {
                    clickableObj.OnLocalUserClick();
                }
            }
        }
    }

    public void OnLookInteractable(InputAction.CallbackContext context)
    {
        if (_isPointerOnUI && !_isLookInteractable)
        {
            return;
        }

        switch (context.phase)
        {
            // The mode turns on even when the ray hits nothing; then look deltas drive the camera
            // instead of an object.
            case InputActionPhase.Started:
                Ray ray = Camera.main.ScreenPointToRay(_currentMousePosition);

                if (Physics.Raycast(ray, out var hit, 30f, _raycastMask))
                {
                    var navigatableObject = hit.collider.gameObject.GetComponent<INavigatableObject>();

                    if (navigatableObject != null)
                    {
                        _currentNavigating = navigatableObject;
                        _currentNavigating.OnNavigationStart();
                    }
                }

                _isLookInteractable = true;
                break;

            case InputActionPhase.Canceled:
                // On release, any navigated object gets its end callback before the mode turns
                // off.
                if (_currentNavigating != null)
                {
                    _currentNavigating.OnNavigationEnd();
                    _currentNavigating = null;
                }

                _isLookInteractable = false;
                break;
        }
    }

    public void OnSensivityVerticalChanged(float value)
    {
        _verticalMouseSensivity = value;
    }

    public void OnSensivityHorizontalChanged(float value)
    {
        _horizontalMouseSensivity = value;
    }

    public override sealed void ResetProvider()
    {
        // The current hover and navigation references are dropped without calling their end
        // callbacks.
        base.ResetProvider();

        _isPlayerJumpBlocked = false;
        _isPlayerMoveBlocked = false;
        _isPointerOnUI = false;
        _isLookInteractable = false;
        _currentNavigating = null;
        _currentLookObject = null;
    }
}
