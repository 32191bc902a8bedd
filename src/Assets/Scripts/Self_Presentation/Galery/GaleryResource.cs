/*
 * A thumbnail in the gallery strip. Initialize stores the type and source path, sets the video
 * icon and fits the preview to the sprite's width-to-height ratio. A click reports the thumbnail's
 * position among its siblings to the gallery, so that order must match the gallery's resource
 * list.
 */
using UnityEngine;
using UnityEngine.UI;

public class GaleryResource : MonoBehaviour
{
    [SerializeField] Image _videoIcon;
    [SerializeField] Image _previewImageContainer;
    [SerializeField] Image _highlightImage;
    [SerializeField] AspectRatioFitter _ratioFitter;

    Galery _galery;
    private GaleryResourceType _type = GaleryResourceType.Image;
    private string _pathToSource;

    public Sprite Sprite => _previewImageContainer.sprite;
    public GaleryResourceType ResourceType => _type;
    public string PathToSource => _pathToSource;
    RectTransform _transform;

    public void Initialize(Galery galery, GaleryResourceType type, string sourcePath, Sprite previewImage = null)
    {
        _transform = GetComponent<RectTransform>();

        _galery = galery;
        _type = type;
        _pathToSource = sourcePath;

        if (type == GaleryResourceType.Image)
        {
            _videoIcon.enabled = false;
            // An image without a preview logs an error and returns, leaving the previous sprite
            // and ratio in place.
            if (previewImage == null)
            {
                Debug.LogError("SPRITE did not find:" + sourcePath);
                return;
            }
            // A 1920 by 1080 texture gives 1.78. The float cast keeps integer division from
            // truncating the ratio to 1.
            _ratioFitter.aspectRatio = (float)previewImage.texture.width / previewImage.texture.height;
            _previewImageContainer.sprite = previewImage;
        }
        else if (type == GaleryResourceType.Video)
        {
            _videoIcon.enabled = true;
            if (previewImage == null)
            {
                // A video may lack a preview; the icon then shows on its own.
                _previewImageContainer.enabled = false;
                return;
            }
            _previewImageContainer.sprite = previewImage;
            _ratioFitter.aspectRatio = (float)previewImage.texture.width / previewImage.texture.height;
        }
    }

    public float GetAspectRatio()
    {
        return (float)Sprite.texture.width / Sprite.texture.height;
    }

    //OnClick from inspector
    public void OnClick()
    {
        int selectedIndex = _transform.GetSiblingIndex();
        _galery.OnResourceSelected(selectedIndex);
    }

    public void SetActiveHiglight(bool value)
    {
        _highlightImage.enabled = value;
    }

    public void DestroyImage()
    {
        if (_previewImageContainer.sprite == null)
            return;
        // The texture is destroyed first because it is reached through the sprite. The true
        // argument permits destroying assets.
        DestroyImmediate(_previewImageContainer.sprite.texture, true);
        DestroyImmediate(_previewImageContainer.sprite, true);
    }
}
