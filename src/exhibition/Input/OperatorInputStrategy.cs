/*
 * Turns input callbacks into a per-frame fly command for the player. Mouse deltas compose into a
 * rotation gathered between frames, and the altitude axis is stored as read. Update ramps an
 * acceleration fraction from shift and sends everything to OnBodyFly.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class OperatorInputStrategy : ExhibitionDefaultInputStrategy
{
    private float _strongVerticalAcceleration;
    private Quaternion _accumulatedRotation = Quaternion.identity;

    public void OnFlyAltitude(InputAction.CallbackContext context)
    {
        _strongVerticalAcceleration = context.ReadValue<float>();
    }

    public new void OnMouseMove(InputAction.CallbackContext context)
    {
        if (_isRotateByMouseEnabled)
        {
            Vector2 mouseDelta = context.ReadValue<Vector2>();
            Vector2 smoothDelta = new(mouseDelta.x * _horizontalMouseSensivity, mouseDelta.y * _verticalMouseSensivity);
            // Vertical motion becomes negated pitch and horizontal becomes yaw; composing keeps
            // every mouse event of one frame.
            _accumulatedRotation *= Quaternion.Euler(-smoothDelta.y, smoothDelta.x, 0f);
        }
        else
        {
            _accumulatedRotation = Quaternion.identity;
        }
    }

    private new void Update()
    {
        if (_input.currentActionMap.name != _handledInputMapName)
            return;

        if (!_isPlayerMoveBlocked)
        {
            if (_isShiftPressed)
            {
                // Shift fills the fraction over two seconds, and release drains it in one: 0.5
                // reaches 0 after half a second.
                _accelerationPercent += Time.deltaTime / 2f;
                if (_accelerationPercent > 1)
                    _accelerationPercent = 1;
            }
            else
            {
                _accelerationPercent -= Time.deltaTime;
                if (_accelerationPercent < 0)
                    _accelerationPercent = 0;
            }

            _player.OnBodyFly(_moveDirection, _accumulatedRotation, _accelerationPercent, _strongVerticalAcceleration, new Vector2(_horizontalMouseSensivity, _verticalMouseSensivity));
        }

        // The reset runs even when movement is blocked, so a blocked frame's turn never carries
        // over.
        _accumulatedRotation = Quaternion.identity;
    }
}
