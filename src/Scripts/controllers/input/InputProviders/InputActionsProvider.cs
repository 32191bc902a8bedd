/*
 * Dispatches input actions to registered handlers. Each action type maps to a list of handlers,
 * and subclasses call the protected Update methods to pass a value to every handler of that type.
 * The map gets an empty list for each enum value on the first registration, and updates are
 * dropped until then. ResetProvider discards all registrations and returns to the uninitialized
 * state, so the next registration rebuilds the lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class InputActionsProvider : MonoBehaviour
{
    private bool _isInitialized;
    private Dictionary<EInputActionType, List<InputActionsHandler>> _inputActionHandlersMap = new();

    public void RegisterInputHandler(InputActionsHandler inputActionsHandler, EInputActionType[] handleActionTypes)
    {
        // Initialization is lazy, so the very first registration still finds a list for every
        // action type.
        if (!_isInitialized)
        {
            Initialize();
        }

        // Null or empty types register nothing, but the map is already initialized at this point,
        // so updates start being delivered.
        if (handleActionTypes == null || handleActionTypes.Length <= 0)
        {
            return;
        }

        for (int i = 0; i < handleActionTypes.Length; i++)
        {
            // Duplicates are not checked. Registering the same handler twice for a type makes it
            // receive each update twice.
            _inputActionHandlersMap[handleActionTypes[i]].Add(inputActionsHandler);
        }
    }

    public virtual void ResetProvider()
    {
        // Replacing the dictionary drops every handler reference, so handlers must register again.
        _inputActionHandlersMap = new Dictionary<EInputActionType, List<InputActionsHandler>>();
        _isInitialized = false;
    }

    private void Initialize()
    {
        Array inputTypes = Enum.GetValues(typeof(EInputActionType));

        foreach (EInputActionType actionType in inputTypes)
        {
            // The key check keeps existing entries if Initialize runs on a map that already has
            // them.
            if (_inputActionHandlersMap.ContainsKey(actionType) == false)
            {
                _inputActionHandlersMap.Add(actionType, new List<InputActionsHandler>());
            }
        }

        _isInitialized = true;
    }

    protected void UpdateHorizontalDirection(Vector2 direction)
    {
        // Before any registration there are no lists, so the update is dropped instead of failing
        // on a missing key.
        if (!_isInitialized)
        {
            return;
        }

        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.HorizontalDirection])
        {
            handler.OnHorizontalDirectionUpdate(direction);
        }
    }
    protected void UpdateVerticalDirection(float direction)
    {
        if (!_isInitialized)
        {
            return;
        }

        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.VerticalDirection])
        {
            handler.OnVerticalDirectionUpdate(direction);
        }
    }
    protected void UpdateLookDelta(Vector2 lookDelta)
    {
        if (!_isInitialized)
        {
            return;
        }

        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.LookDelta])
        {
            handler.OnLookDeltaUpdate(lookDelta);
        }
    }

    protected void UpdateBoost(bool enabled)
    {
        if (!_isInitialized)
        {
            return;
        }

        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.Boost])
        {
            handler.OnBoostUpdate(enabled);
        }
    }

    protected void UpdateZoomDelta(float zoomDelta)
    {
        if (!_isInitialized)
        {
            return;
        }

        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.Zoom])
        {
            handler.OnZoomDeltaUpdate(zoomDelta);
        }
    }

    protected void UpdateJump(bool jump)
    {
        if (!_isInitialized)
        {
            return;
        }

        // The jump flag is not passed on. Every Jump handler gets OnJump whatever the value of
        // jump.
        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.Jump])
        {
            handler.OnJump();
        }
    }
}
