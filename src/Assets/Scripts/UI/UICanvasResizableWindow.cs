/*
 * Adds left-button dragging to a window. Each drag delta is converted from screen pixels to canvas
 * units with the root canvas scale factor, added to the anchored position, and then clamped to
 * limits that are fixed in Awake. When SeekSortingOrder is on, the window also resets its own
 * canvas sorting order to 0 when it wakes.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public abstract class UICanvasResizableWindow : UICanvasWindow,
    IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField] private bool SeekSortingOrder = true;
    [SerializeField] private Vector2 _defaultSize;

    private float _xExtents;
    private float _yExtents;

    private float _scaleFactor = 1f;

    protected override void Awake()
    {
        base.Awake();

        _rectTransform.pivot = new Vector2(0.5f, 0.5f);

        // Each limit is a quarter of the window's size plus half the screen size, and Screen.width
        // / 2 uses integer division. For example, an 800-wide window on a 1920-pixel screen gives
        // an x limit of 200 + 960 = 1160.
        _xExtents = _rectTransform.rect.width / 4f + Screen.width / 2;
        _yExtents = _rectTransform.rect.height / 4f + Screen.height / 2;

        if (SeekSortingOrder)
        {
            Canvas.overrideSorting = true;
            Canvas.sortingOrder = 0;
        }
    }

    protected override void Start()
    {
        base.Start();

        // The scale factor is the divisor for drag deltas: with a factor of 2, a 10-pixel drag
        // moves the window 5 canvas units.
        _scaleFactor = GetComponent<Canvas>().rootCanvas.scaleFactor;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // The += writes the unclamped position first and returns it. The clamped copy is
            // written back below, so the window does not stay outside the limits.
            Vector2 scaledPosition = _rectTransform.anchoredPosition += eventData.delta / _scaleFactor;

            if (scaledPosition.x < -_xExtents)
            {
                scaledPosition.x = -_xExtents;
            }
            else if (scaledPosition.x > _xExtents)
            {
                scaledPosition.x = _xExtents;
            }

            if (scaledPosition.y < -_yExtents)
            {
                scaledPosition.y = -_yExtents;
            }
            else if (scaledPosition.y > _yExtents)
            {
                scaledPosition.y = _yExtents;
            }

            _rectTransform.anchoredPosition = scaledPosition;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }
}
