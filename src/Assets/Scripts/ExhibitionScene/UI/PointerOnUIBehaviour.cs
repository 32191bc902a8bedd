/*
 * Reports the pointer entering and leaving this UI element to the exhibition's shared hover
 * handler.
 */
using UnityEngine.EventSystems;

public class PointerOnUIBehaviour : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        ExhibitionBehaviour.Instance.UI.UiHoverHandler.SetPointerOnUIStatus(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ExhibitionBehaviour.Instance.UI.UiHoverHandler.SetPointerOnUIStatus(false);
    }

    /// <summary>
    /// Clears the status on disable too, so a hidden element does not leave it set to true.
    /// </summary>
    protected override void OnDisable()
    {
        ExhibitionBehaviour.Instance.UI.UiHoverHandler.SetPointerOnUIStatus(false);
    }
}
