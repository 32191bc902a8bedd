/*
 * Displays one image resource with its name. The awaited playable is cast with as, so anything
 * other than a Sprite sets the sprite to null. Hovering over the UI toggles the bottom menu.
 */
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StandGaleryPhotoPlayer : SimpleWindow, IPointerHoverUiHandler
{
    #region Prewindow Properties
    //UI
    [SerializeField] private TextMeshProUGUI _photoNameField;
    [SerializeField]
    private Image _screen;
    [SerializeField]
    private GameObject _downMenu;

    #endregion Prewindow Properties
    public async Task LoadImage(ImageResource resource)
    {
        _screen.sprite = await resource.GetPlayable() as Sprite;
        _photoNameField.text = resource.Name;
    }

    public void SetPointerOnUIStatus(bool isPointerOnUI)
    {
        _downMenu.SetActive(isPointerOnUI);
    }
}
