/*
 * Turns Unity Input System callbacks into calls on an IMovablePlayer and on scene objects found by
 * raycasting from the cursor. Callback methods only store input state in fields (move vector,
 * shift, jump, rotation flags, cursor position), and Update reads that state each frame to rotate
 * and move the player. Look, click and navigation raycasts all start from the cursor position last
 * stored by OnPlayerLook. Activate must run before Update or mouse rotation touch _player, and
 * Deactivate switches to the "NONE" map, which makes Update's map-name check skip its work.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System;

// command abstract executor; lets class handle which player inputs to subscribe into (not only player movement)
public class ExhibitionDefaultInputStrategy : MonoBehaviour, IPointerHoverUiHandler
{
    /// <summary>
    /// Action map chosen by Activate; Update does nothing unless this map is the current one.
    /// </summary>
    [SerializeField] protected string _handledInputMapName;
    [SerializeField] protected PlayerInput _input;
    [SerializeField] private LayerMask _raycastMask;
    [SerializeField] private float _mouseScrollSpeed;
    protected IMovablePlayer _player;
    protected bool _isRotateByMouseEnabled;
    private float _angleRotationByKeyboard;
    protected Vector2 _moveDirection = Vector2.zero;
    protected bool _isShiftPressed;
    protected bool _isJumpPressed;
    protected bool _isPointerOnUI;
    protected bool _isPlayerMoveBlocked;
    /// <summary>
    /// Kept between 0 and 1 by Update; at 60 fps holding shift adds 3/60 = 0.05 per frame, so it
    /// goes from 0 to 1 in about a third of a second.
    /// </summary>
    protected float _accelerationPercent;
    protected float _verticalMouseSensivity = 1f;
    protected float _horizontalMouseSensivity = 1f;
    /// <summary>
    /// Written only by OnPlayerLook; OnClick and OnMouseNavigation cast their rays from this stored
    /// position.
    /// </summary>
    protected Vector2 _currentMousePosition;
    public event Action<Vector2> MouseDeltaChangedEvent;
    public event Action<float> MouseScrollEvent;
    /// <summary>
    /// Set when a navigation press hits an INavigatableObject and cleared on release; while set, it
    /// receives the scaled mouse deltas in OnMouseMove.
    /// </summary>
    private INavigatableObject _currentNavigating;
    /// <summary>
    /// Remembered so that every OnLocalUserStartLook is later matched by an OnLocalUserEndLook.
    /// </summary>
    private ILookObject _currentLookObject;
    public bool IsPlayerMoveInputBlocked => _isPlayerMoveBlocked;
    public bool IsPointerOnUI => _isPointerOnUI;

    public void Activate(IMovablePlayer player)
    {
        _player = player;
        _input.SwitchCurrentActionMap(_handledInputMapName);
    }

    public void Deactivate()
    {
        _input.SwitchCurrentActionMap("NONE");
        _player = null;
    }

    public void SetPointerOnUIStatus(bool isOnUI)
    {
        _isPointerOnUI = isOnUI;
    }

    public void SetPlayerMoveBlocking(bool block)
    {
        _isPlayerMoveBlocked = block;
    }

    public void OnPlayerMove(InputAction.CallbackContext context)
    {
        _moveDirection = context.ReadValue<Vector2>();
    }

    public void OnPlayerLook(InputAction.CallbackContext context)
    {
        _currentMousePosition = context.ReadValue<Vector2>();
        // Look rays reach 10 units, while clicks and navigation reach 30; a pointer over UI or a
        // miss ends any current look.
        if (!_isPointerOnUI && Physics.Raycast(Camera.main.ScreenPointToRay(_currentMousePosition), out RaycastHit hitLook, 10f, _raycastMask))
        {
            ILookObject recognizedComponent = hitLook.collider.gameObject.GetComponent<ILookObject>(); // check on look-at object
            if (recognizedComponent != null)
            {
                // A new target gets a start call, the same target gets a look call on each cursor
                // update, and a different target ends the old one before the new one starts.
                if (_currentLookObject == null)
                {
                    _currentLookObject = recognizedComponent;
                    _currentLookObject.OnLocalUserStartLook();
                }
                else
                {
                    if (_currentLookObject == recognizedComponent)
                    {
                        recognizedComponent.OnLocalUserLook();
                    }
                    else
                    {
                        _currentLookObject.OnLocalUserEndLook();
                        _currentLookObject = recognizedComponent;
                        _currentLookObject.OnLocalUserStartLook();
                    }
                }
            }
            else
            {
                // Hitting a collider that has no ILookObject also ends the current look.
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

    public void OnClick(InputAction.CallbackContext context)
    {
        // Only the Started phase clicks, so one press triggers one OnLocalUserClick, not a second
        // call on Performed or Canceled.
        if (context.phase != InputActionPhase.Started)
            return;

        if (!_isPointerOnUI && Physics.Raycast(Camera.main.ScreenPointToRay(_currentMousePosition), out RaycastHit hitClick, 30f, _raycastMask))
        {
            IClickableObject recognizedComponent = hitClick.collider.gameObject.GetComponent<IClickableObject>(); // check on clickable object
            if (recognizedComponent != null)
                recognizedComponent.OnLocalUserClick();
        }
    }

    public void OnPlayerRotateByKeyboard(InputAction.CallbackContext context)
    {
        _angleRotationByKeyboard = context.ReadValue<float>();
    }

    public void OnMouseMove(InputAction.CallbackContext context)
    {
        Vector2 mouseDelta = context.ReadValue<Vector2>();
        // The scaled delta goes to listeners and to navigation, while body rotation gets the raw x
        // with the horizontal sensitivity passed separately.
        Vector2 smoothDelta = new(mouseDelta.x * _horizontalMouseSensivity, mouseDelta.y * _verticalMouseSensivity);

        if (_isRotateByMouseEnabled)
        {
            // Needs _player, so Activate must have run before mouse rotation is held.
            _player.OnBodyRotation(mouseDelta.x, _horizontalMouseSensivity);
            MouseDeltaChangedEvent?.Invoke(smoothDelta);
        }

        // navigational logic is here because of mouse move
        if (_currentNavigating != null)
        {
            _currentNavigating.OnNavigationProcess(smoothDelta);
        }
    }

    public void OnPlayerRotateByMouse(InputAction.CallbackContext context)
    {
        switch (context.phase)
        {
            // Started is ignored, so the flag changes only when the action performs or cancels.
            case InputActionPhase.Performed:
                _isRotateByMouseEnabled = true;
                break;
            case InputActionPhase.Canceled:
                _isRotateByMouseEnabled = false;
                break;
        }
    }

    public void OnShiftPressed(InputAction.CallbackContext context)
    {
        switch (context.phase)
        {
            case InputActionPhase.Performed:
                _isShiftPressed = true;
                break;
            case InputActionPhase.Canceled:
                _isShiftPressed = false;
                break;
        }
    }

    public void OnJump(InputAction.CallbackContext context)
    {
        // A jump pressed while blocked is dropped; otherwise the flag lasts until Update clears
        // it.
        if (_isPlayerMoveBlocked)
            return;
        if (context.phase == InputActionPhase.Performed)
            _isJumpPressed = true;
    }

    public void OnMouseNavigation(InputAction.CallbackContext context)
    {
        switch (context.phase)
        {
            case InputActionPhase.Performed:
                // A miss, or a hit on a collider without INavigatableObject, leaves any current
                // navigation target unchanged.
                if (!_isPointerOnUI && Physics.Raycast(Camera.main.ScreenPointToRay(_currentMousePosition), out RaycastHit hitClick, 30f, _raycastMask))
                {
                    INavigatableObject recognizedComponent = hitClick.collider.gameObject.GetComponent<INavigatableObject>(); // check on navigatable object
                    if (recognizedComponent != null)
                    {
                        _currentNavigating = recognizedComponent;
                        _currentNavigating.OnNavigationStart();
                    }
                }
                break;
            case InputActionPhase.Canceled:
                // Release ends navigation even when the pointer is over UI, so a started
                // navigation always gets its end call.
                if (_currentNavigating != null)
                {
                    _currentNavigating.OnNavigationEnd();
                    _currentNavigating = null;
                }
                break;
        }
    }

    public void OnMouseScroll(InputAction.CallbackContext context)
    {
        float speed = context.ReadValue<Vector2>().y;
        // Only the sign of the scroll is kept: with y = 120, speed 10 and deltaTime 0.02 the
        // result is -0.2, y = -120 gives +0.2, and y = 0 gives 0.
        speed = speed == 0 ? 0 : _mouseScrollSpeed * Time.deltaTime * (speed / Math.Abs(speed)) * -1f;
        MouseScrollEvent?.Invoke(speed);
    }

    public void Update()
    {
        if (_input.currentActionMap.name != _handledInputMapName)
            return;

        if (!_isPlayerMoveBlocked)
        {
            if (!_isRotateByMouseEnabled)
            {
                // Keyboard turning is scaled by 5 with sensitivity 1, and it is skipped while
                // mouse rotation is held.
                _player.OnBodyRotation(_angleRotationByKeyboard * 5, 1);
            }

            if (_isShiftPressed)
            {
                // The ramp changes by 3 per second up or down, so releasing shift slows the player
                // down gradually.
                _accelerationPercent += Time.deltaTime * 3;
                if (_accelerationPercent > 1)
                    _accelerationPercent = 1;
            }
            else
            {
                _accelerationPercent -= Time.deltaTime * 3;
                if (_accelerationPercent < 0)
                    _accelerationPercent = 0;
            }

            // Called every unblocked frame, even with a zero direction, so the player sees the
            // acceleration fall off.
            _player.OnBodyMove(_moveDirection, _accelerationPercent, _isJumpPressed);
        }

        // Cleared on every frame, including blocked ones, so one press reaches at most one
        // OnBodyMove call.
        _isJumpPressed = false;
    }

    public void OnSensivityVerticalChanged(float value)
    {
        // Not clamped; the new value is used from the next OnMouseMove onward.
        _verticalMouseSensivity = value;
    }

    public void OnSensivityHorizontalChanged(float value)
    {
        _horizontalMouseSensivity = value;
    }
}
