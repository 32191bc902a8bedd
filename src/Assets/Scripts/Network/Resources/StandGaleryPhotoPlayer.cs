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
        Sprite sprite = await resource.GetPlayable() as Sprite;
        _screen.sprite = sprite;
        _photoNameField.text = resource.Name;
    }

    public void SetPointerOnUIStatus(bool isPointerOnUI)
    {
        _downMenu.SetActive(isPointerOnUI);
    }
}
