/*
 * Wraps one video entry from cloud content data. It keeps the URL and size, takes a cache file
 * name from the URL and holds a preview image when a preview URL is given. Restoring loads only
 * the preview, remotely or from cache. The video file is merely checked for in the videos cache
 * directory.
 */
using System.Threading.Tasks;

using UnityEngine.Networking;
using System.IO;
using UnityEngine.Video;

public class CatalogVideo
{
    public CatalogImage Preview { get => _previewImage; }
    public string URL { get; private set; }

    private CatalogImage _previewImage;
    private int _sizeBytes = 0;
    private string _idInCache = string.Empty;

    public CatalogVideo(CloudEntity.ContentData contentData)
    {
        URL = contentData.url;
        _sizeBytes = contentData.size;
        // Example: a URL ending in /clips/intro.mp4 gives intro.mp4.
        _idInCache = Path.GetFileName(URL) ?? "";

        if(contentData.preview_url != null && !string.IsNullOrEmpty(contentData.preview_url))
            _previewImage = new CatalogImage(contentData.preview_url);
    }

    public async Task RestoreFromRemote(IProgressView progressHandler)
    {
        if(_previewImage != null)
            await _previewImage.RestoreFromRemote(progressHandler);

        // When the video is cached, the preview loaded remotely above is loaded again from cache.
        if (AlliveInCache()) { await RestoreFromCache(); return; }
    }

    public async Task RestoreFromCache()
    {
        if (_previewImage != null)
            await _previewImage.RestoreFromCache();
    }

    private bool AlliveInCache() => File.Exists(Path.Combine(Catalog.Cache_VideosDirectoryPath, _idInCache));
}
