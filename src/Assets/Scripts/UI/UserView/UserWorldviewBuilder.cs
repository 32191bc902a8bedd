/*
 * Chooses which camera strategy drives the view and forwards input to it. It switches strategies
 * on its own as a single zoom value crosses configured bands. Initialize sets up input handling
 * and gives the observed object to every serialized strategy. SetActiveWorldviewBehaviourStrategy
 * must then activate one strategy before any input arrives, because the input handlers call the
 * current strategy directly. Zoom deltas update _currentZoom, which selects first person at or
 * below the threshold, the center view up to the center maximum, and the out-zoom view above that;
 * the active strategy also receives the zoom value.
 */
using System;
using System.Linq;
using UnityEngine;

public class UserWorldviewBuilder : InputActionsHandler
{
    [SerializeField] private float _zoomSpeed = 1;
    /// <summary>
    /// Zoom values at or below this select _minZoomWorldviewType.
    /// </summary>
    [SerializeField] private float _minZoomWorldviewTreshold = 0.5f;
    [SerializeField] private float _centerZoomDefaulValue = 3;
    /// <summary>
    /// Upper bound of the center band; the clamp ceiling sits 5% above it, so with the default of
    /// 15 zoom can reach 15.75.
    /// </summary>
    [SerializeField] private float _centerZoomMaxValue = 15;
    [SerializeField] private EWorldviewType _minZoomWorldviewType = EWorldviewType.FirstPerson;
    [SerializeField] private EWorldviewType _centerZoomWorldviewType = EWorldviewType.FreeLookAutorotate;
    [SerializeField] private EWorldviewType _outZoomWorldviewType = EWorldviewType.PhotoMode;
    
    [SerializeField] private WorldviewStrategy[] _viewBehaviours;

    private float _currentZoom = 0;
    
    /// <summary>
    /// Strategy that receives input and per-frame updates; it is null until the first
    /// SetActiveWorldviewBehaviourStrategy call.
    /// </summary>
    private WorldviewStrategy _currentWorldview;
    private void Update()
    {
        if (_currentWorldview != null)
        {
            _currentWorldview.OnFrameUpdate();
        }
    }
    
    public void Initialize(ICameraTargetOwner observableObject, InputActionsProvider inputActionsProvider, EInputActionType[] handleActionTypes = null)
    {
        // Base setup runs first, then every strategy receives the object it observes, whichever
        // one later becomes active.
        Initialize(inputActionsProvider, handleActionTypes);
        foreach (var viewBehaviour in _viewBehaviours)
        {
            viewBehaviour.Initialize(observableObject);
        }
    }
    
    public void SetActiveWorldviewBehaviourStrategy(EWorldviewType worldviewType)
    {
        // None falls back to the center-zoom type.
        EWorldviewType correctWorldviewType = worldviewType == EWorldviewType.None ? this._centerZoomWorldviewType : worldviewType;
        // The first strategy whose RepresentedWorldview matches is chosen, so any later duplicates
        // are ignored.
        WorldviewStrategy viewBehaviourToSet = _viewBehaviours.First(behaviour => behaviour.RepresentedWorldview == correctWorldviewType);
        if (viewBehaviourToSet == null)
        {
            throw new Exception(String.Format("Can not find View Behaviour with type {0} \n {1}",correctWorldviewType, worldviewType));
        }
        // The previous strategy is deactivated before the new one is activated, so only one is
        // active at a time.
        if (_currentWorldview != null)
        {
            _currentWorldview.SetActiveStrategyBehaviour(false);
        }
        _currentWorldview = viewBehaviourToSet;
        // On entering a view, zoom is moved into that view's band if it lies outside it: first
        // person resets a zoom above the threshold to 0, the center view lifts a zoom at or below
        // the threshold to the default (3), and the out view lifts anything up to the center
        // maximum to 5% beyond it (15.75 with defaults). When the switch comes from zooming, the
        // value is already inside the band and is kept.
        if (_currentWorldview.RepresentedWorldview == _minZoomWorldviewType)
        {
            if (_currentZoom > _minZoomWorldviewTreshold)
            {
                _currentZoom = 0;
            }
        }
        else if (_currentWorldview.RepresentedWorldview == _centerZoomWorldviewType)
        {
            if (_currentZoom <= _minZoomWorldviewTreshold)
            {
                _currentZoom = _centerZoomDefaulValue;
            }
        }
        else if (_currentWorldview.RepresentedWorldview == _outZoomWorldviewType)
        {
            if (_currentZoom <= _centerZoomMaxValue)
            {
                _currentZoom = _centerZoomMaxValue + _centerZoomMaxValue * .05f;
            }
        }
        else if (_currentWorldview.RepresentedWorldview != EWorldviewType.Operator)
        {
            throw new Exception(String.Format("Unhandled zoom for worldview type: {0}", _currentWorldview));
        }
        _currentWorldview.SetActiveStrategyBehaviour(true);
        _currentWorldview.ApplyZoom(_currentZoom);
    }
    
    public override void OnZoomDeltaUpdate(float zoomDelta)
    {
        // The delta is scaled, added and clamped to [0, center max + 5%]; with defaults, zoom 3
        // and delta −2.6 give 0.4.
        _currentZoom = Mathf.Clamp(_currentZoom += zoomDelta * _zoomSpeed, 0, _centerZoomMaxValue + _centerZoomMaxValue * .05f);
        // Crossing a band boundary switches strategy before zoom is applied, so the new strategy
        // gets the value; for example, 0.4 ≤ 0.5 switches the center view to first person, which
        // keeps 0.4. From the operator view, any zoom delta switches to one of the three banded
        // views.
        SwitchWorldviewTypeByZoomChangingIfNeed();
        _currentWorldview.ApplyZoom(_currentZoom);
    }

    /// <summary>
    /// The direction, look, boost and jump handlers pass input unchanged to the current strategy
    /// and require one to be active.
    /// </summary>
    public sealed override void OnHorizontalDirectionUpdate(Vector2 direction)
    {
        _currentWorldview.ApplyHorizontalDirectionChange(direction);
    }

    public sealed override void OnVerticalDirectionUpdate(float direction)
    {
        _currentWorldview.ApplyVerticalDirectionChange(direction);
    }

    public sealed override void OnLookDeltaUpdate(Vector2 lookDelta)
    {
        _currentWorldview.ApplyLookChange(lookDelta);
    }

    public sealed override void OnBoostUpdate(bool boostEnabled)
    {
        _currentWorldview.ApplyBoostChange(boostEnabled);
    }

    public sealed override void OnJump()
    {
        _currentWorldview.ApplyJump();
    }

    /// <summary>
    /// Bands are (−∞, threshold] for first person, (threshold, center max] for the center view, and
    /// above that the out view; the strategy is set only when the band's type differs from the
    /// current one.
    /// </summary>
    private void SwitchWorldviewTypeByZoomChangingIfNeed()
    {
        if (_currentZoom <= this._minZoomWorldviewTreshold)
        {
            if (this._currentWorldview.RepresentedWorldview != this._minZoomWorldviewType)
            {
                this.SetActiveWorldviewBehaviourStrategy(this._minZoomWorldviewType);
            }
        }
        else if (this._currentZoom > this._minZoomWorldviewTreshold && this._currentZoom <= this._centerZoomMaxValue)
        {
            if (this._currentWorldview.RepresentedWorldview != this._centerZoomWorldviewType)
            {
                this.SetActiveWorldviewBehaviourStrategy(this._centerZoomWorldviewType);
            }
        }
        else if (this._currentWorldview.RepresentedWorldview != this._outZoomWorldviewType)
        {
            this.SetActiveWorldviewBehaviourStrategy(this._outZoomWorldviewType);
        }
    }

    public void Destroy()
    {
    }

    /// <summary>
    /// Delegates to the active strategy and does nothing before one is set.
    /// </summary>
    public void ResetView()
    {
        if (this._currentWorldview != null)
        {
            this._currentWorldview.ResetView();
        }
    }
}
