/*
 * Shows or hides a page through a CanvasGroup, switching its visibility, interactivity and raycast
 * blocking together.
 */
using UnityEngine;

public class UIPageCanvas : MonoBehaviour
{
    [SerializeField] CanvasGroup _canvasGroup;

    private void Awake()
    {
        // Falls back to a CanvasGroup on this object, adding one if none exists, so Show and Hide
        // have a group once Awake has run.
        if (_canvasGroup == null)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        if (_canvasGroup == null)
        {
            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }

    public virtual void Show()
    {
        _canvasGroup.blocksRaycasts = true;
        _canvasGroup.interactable = true;
        _canvasGroup.alpha = 1f;
    }

    public virtual void Hide()
    {
        _canvasGroup.blocksRaycasts = false;
        _canvasGroup.interactable = false;
        _canvasGroup.alpha = 0f;
    }
}
