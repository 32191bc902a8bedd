/*
 * Turns the loaded raw image bytes into a centred Sprite, building it once and caching it in
 * CachedPlayable for later calls, while Dispose destroys that sprite and its texture.
 */
using UnityEngine;
using System.Threading.Tasks;
using UnityEngine.Networking;

public class ImageResource : MediaResource
{
    private bool _needCreateMipMap = false;
    public ImageResource()
    {
        _needCreateMipMap = false;
    }
    public ImageResource(bool needCreateMipMap)
    {
        _needCreateMipMap = needCreateMipMap;
    }

    public override async Task<object> GetPlayable()
    {
        //Load to memory
        //Transform to texture2d
        if (CachedPlayable != null)
        {
            return CachedPlayable;
        }

        if (!IsLoaded)
        {
            await Load();
        }

        // Missing or empty data yields null and leaves the cache unset, so a later call tries
        // again.
        if (RawData == null || RawData.Length == 0)
        {
            return null;
        }

        // LoadImage replaces the 1x1 size with the decoded image's dimensions.
        var texture = new Texture2D(1, 1, TextureFormat.RGBA32, _needCreateMipMap);
        texture.hideFlags = HideFlags.HideAndDontSave;
        texture.LoadImage(RawData);
        texture.Apply();
        // A centre pivot at 100 pixels per unit makes a 200x100 image 2x1 world units.
        CachedPlayable = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f);
        return CachedPlayable;
    }

    public override void Dispose()
    {
        if (CachedPlayable != null)
        {
            Sprite sprite = (Sprite)CachedPlayable;
            Object.Destroy((Texture2D)sprite.texture);
            Object.Destroy(sprite);
            base.Dispose();
        }
    }
}
