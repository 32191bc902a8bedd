using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A screen of the location that shows an exhibition-wide image; the objects in its way give way.</summary>
public class GlobalScreenView : MonoBehaviour
{
    [SerializeField] private Image _screen;

    /// <summary>
    /// Starts as an empty array so Show can loop without a null check. A null from the SDK also
    /// becomes empty.
    /// </summary>
    private GameObject[] _conflictObjects = new GameObject[0];
    private ImageResource _resource;

    public void SetConflictObjectsFromSdk(GameObject[] conflictObjects)
    {
        _conflictObjects = conflictObjects ?? new GameObject[0];
    }

    /// <summary>
    /// Hides the conflict objects before loading. Nothing here turns them back on.
    /// </summary>
    public async Task Show(MediaObject2D media)
    {
        foreach (var conflictObject in _conflictObjects)
        {
            if (conflictObject != null)
            {
                conflictObject.SetActive(false);
            }
        }

        // Releases the previous image's data before replacing it.
        _resource?.Dispose();
        _resource = new ImageResource();
        _resource.Initialize(media);
        _screen.sprite = await _resource.GetPlayable() as Sprite;
    }

    private void OnDestroy()
    {
        _resource?.Dispose();
    }
}
