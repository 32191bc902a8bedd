/*
 * Card for one exhibition. Initialize fills the name, description, image and type mark from an
 * ExhibitionData and stores a selection callback, which OnEnterClick later calls with that same
 * data.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExhibitionView : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _nameField;
    [SerializeField]
    private TextMeshProUGUI _descriptionField;
    [SerializeField]
    private Image _exhibitionImage;
    [SerializeField]
    private GameObject _invitationOnlyMark;
    [SerializeField]
    private GameObject _demoMark;

    private ExhibitionData _info;
    private Action<ExhibitionData> _onExhibitionSelect;

    public async void Initialize(ExhibitionData info, Action<ExhibitionData> onExhibitionSelect)
    {
        _info = info;
        _onExhibitionSelect = onExhibitionSelect;
        _nameField.text = info.Name;
        _descriptionField.text = info.Description;
        // For this fixed URI or an empty one, no image is loaded; the image is cleared and tinted
        // red.
        if (info.ExhibitionImage.URI == "https://edit.exhibitions.example" || string.IsNullOrEmpty(info.ExhibitionImage.URI))
        {
            _exhibitionImage.sprite = null;
            _exhibitionImage.color = Color.red;
        }
        else
        {
            // Because the method is async void, Initialize can return to its caller before the
            // image loads, and the type marks below are then set only after the await completes.
            _exhibitionImage.sprite = (await info.ExhibitionImage.GetPlayable()) as Sprite;
        }
        // Only Private and Demo switch on a mark; NONE and Public leave both marks as they are.
        switch (info.ExhibitionType)
        {
            case ExhibitionType.Private:
                _invitationOnlyMark.SetActive(true);
                break;
            case ExhibitionType.Demo:
                _demoMark.SetActive(true);
                break;
            case ExhibitionType.NONE:
            case ExhibitionType.Public:
                break;
            default:
                // Any unlisted enum value throws here, but in an async void method the exception
                // does not reach Initialize's caller.
                throw new Exception("Unexpected exhibition type while create exhibition card");
        }
    }

    public void OnEnterClick()
    {
        // Does nothing if Initialize has not yet set a callback.
        _onExhibitionSelect?.Invoke(_info);
    }
}
