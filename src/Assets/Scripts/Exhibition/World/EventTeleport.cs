using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A portal to another event: the local visitor walking into it changes the event.</summary>
public class EventTeleport : MonoBehaviour
{
    [SerializeField] private TMP_Text _eventNameField;
    [SerializeField] private Image _eventPreview;

    private ExhibitionData _eventData;
    /// <summary>
    /// Makes the event change fire at most once per teleport.
    /// </summary>
    private bool _isUsed;

    public ExhibitionData EventData => _eventData;

    /// <summary>
    /// The name appears at once; the preview follows when the image has loaded.
    /// </summary>
    public async void Initialize(ExhibitionData eventData)
    {
        _eventData = eventData;
        _eventNameField.text = eventData.Name;
        if (eventData.ExhibitionImage != null)
        {
            _eventPreview.sprite = await eventData.ExhibitionImage.GetPlayable() as Sprite;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        var visitor = other.GetComponent<Visitor>();
        // Colliders of other visitors also enter the trigger, but only the local visitor counts.
        if (_isUsed || visitor == null || visitor != Singleton<ExhibitionBehaviour>.Instance.LocalVisitor)
        {
            return;
        }

        _isUsed = true;
        Singleton<LanrolinApplication>.Instance.ChangeEventTo(_eventData);
    }
}
