/*
 * Moves each given player view under this fullscreen window and stretches it to fill the window.
 * It resets offsets, scale, position and rotation, then places the view last so it draws above
 * earlier siblings.
 */
using UnityEngine;

public class StandGaleryFullscreenWindow : UICanvasWindow
{
    private StandScreenGalery _activeGalery;

    public void InitNewGalery(StandScreenGalery galery, RectTransform[] playersViews)
    {
        foreach (var item in playersViews)
        {
            item.SetParent(transform);
            item.anchorMin = Vector2.zero;
            item.anchorMax = Vector2.one;
            item.offsetMin = Vector2.zero;
            item.offsetMax = Vector2.zero;
            item.localScale = Vector3.one;
            item.anchoredPosition3D = Vector3.zero;
            item.localRotation = Quaternion.identity;
            item.SetAsLastSibling();
        }
    }

}
