/*
 * Shows and hides a canvas window by fading its CanvasGroup alpha and switching raycast blocking
 * and interactivity on or off together, with the result kept in IsOpened. Awake reads the required
 * components and sets the starting state from _isHideOnAwake. OpenWindow and CloseWindow return
 * early when the window is already in the requested state. They change input only after any fade
 * has finished, and then raise AfterOpen or AfterClose for subclasses.
 */
using System;
using System.Threading.Tasks;
using Numba.Tweens;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Canvas))]
[RequireComponent(typeof(CanvasGroup))]
public abstract class UICanvasWindow : UIBehaviour
{
    [SerializeField] private bool _isHideOnAwake = true;

    public bool IsOpened { get; private set; }

    protected event Action AfterOpen = null;
    protected event Action AfterClose = null;

    private CanvasGroup _canvasGroup;
    protected RectTransform _rectTransform;

    protected Canvas Canvas { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        _canvasGroup = GetComponent<CanvasGroup>();
        _rectTransform = GetComponent<RectTransform>();
        Canvas = GetComponent<Canvas>();

        _canvasGroup.alpha = _isHideOnAwake ? 0 : 1;
        _canvasGroup.blocksRaycasts = !_isHideOnAwake;
        _canvasGroup.interactable = !_isHideOnAwake;

        IsOpened = !_isHideOnAwake;
    }

    public void SetLayerOrder(int order)
    {
        // A nested canvas uses its own sortingOrder only when overrideSorting is on.
        Canvas.overrideSorting = true;
        Canvas.sortingOrder = order;
    }

    public virtual async Task OpenWindow(float duration = 0)
    {
        if (IsOpened)
        {
            return;
        }

        // A zero duration takes a path with no await, so the base method finishes synchronously.
        if (duration == 0)
        {
            _canvasGroup.alpha = 1;
        }
        else
        {
            // The fade-in always starts from alpha 0, while closing fades from the current alpha.
            // IsOpened changes only after the tween completes.
            await Tween.Create(0f, 1f, (value) =>
            {
                _canvasGroup.alpha = value;
            }, duration, Ease.Linear, 1, LoopType.Forward).Play();
        }

        _canvasGroup.blocksRaycasts = true;
        _canvasGroup.interactable = true;

        IsOpened = true;
        AfterOpen?.Invoke();
    }

    public void OpenWindowImmediately()
    {
        // This calls OpenWindow with duration 0. With the base implementation the window is open
        // when the call returns, but an override may still await.
        _ = OpenWindow();
    }

    public virtual async Task CloseWindow(float duration = 0)
    {
        if (!IsOpened)
        {
            return;
        }

        if (duration == 0)
        {
            _canvasGroup.alpha = 0;
        }
        else
        {
            await Tween.Create(_canvasGroup.alpha, 0, (value) =>
            {
                _canvasGroup.alpha = value;
            }, duration, Ease.Linear, 1, LoopType.Forward).Play();
        }
        _canvasGroup.blocksRaycasts = false;
        _canvasGroup.interactable = false;

        IsOpened = false;

        AfterClose?.Invoke();
    }
}
