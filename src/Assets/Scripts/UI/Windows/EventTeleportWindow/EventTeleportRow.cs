/*
 * Displays one exhibition row with its name and preview sprite, and calls the given callback with
 * that exhibition when the row's button is clicked.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventTeleportRow : MonoBehaviour
{
    [SerializeField] private Image _eventPreviewImage;
    [SerializeField] private TMP_Text _eventNameField;
    private Action _onCreateTeleportClick;

    public async void Initialize(ExhibitionData eventData, Action<ExhibitionData> onCreateTeleportClick)
    {
        _eventNameField.text = eventData.Name;

        // The callback is set before the preview awaits, so clicks work while the image is still
        // loading.
        _onCreateTeleportClick = () =>
        {
            onCreateTeleportClick.Invoke(eventData);
        };

        if (eventData.ExhibitionImage == null)
        {
            await eventData.LoadPreview();
        }

        _eventPreviewImage.sprite = await eventData.ExhibitionImage.GetPlayable() as Sprite;
    }

    public void OnPlaceTeleportClick()
    {
        _onCreateTeleportClick?.Invoke();
    }
}
