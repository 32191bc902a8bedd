/*
 * Describes one gallery item that is addressed by a URI. Its kind is inferred from the file
 * extension, and its bytes are fetched over HTTPS by Load, which does nothing until an Initialize
 * call has set URI. Subclasses turn RawData into something playable through GetPlayable and may
 * cache the result in CachedPlayable. Selection is tracked separately and is reported through
 * SelectStatusChanged only when it actually changes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine.Networking;

public abstract class ScreenGaleryResource : INetworkFile, IDisposable
{
    #region INetworkFile Interface
    /// <summary>
    /// The extension is matched case-insensitively, so "a/photo.jpg" gives ".jpg", then ".JPG",
    /// then Image. A URI with no extension, or with a query after it such as "x.png?v=1", falls to
    /// Uncknown.
    /// </summary>
    public static EScreenGaleryResourceType KnowResourceType(string uri)
    {
        string extensions = Path.GetExtension(uri);
        switch (extensions.ToUpperInvariant())
        {
            case ".JPG":
            case ".PNG":
                return EScreenGaleryResourceType.Image;
            case ".MP4":
                return EScreenGaleryResourceType.Video;
            case ".PDF":
                return EScreenGaleryResourceType.PDF;
            default:return EScreenGaleryResourceType.Uncknown;
        }
    }

    public event Action<ScreenGaleryResource, bool> SelectStatusChanged;
    #endregion

    public bool IsSelected { get; private set; }

    public bool Repeatable;

    private UnityWebRequest request;

    private MediaObject2D _resource;
    private string _name;

    public EScreenGaleryResourceType Type
    {
        get; private set;
    }

    public string URI { get; private set; }

    public byte[] RawData { get; private set; }

    protected object CachedPlayable;

    /// <summary>
    /// This is true only after a successful Load that returned at least one byte.
    /// </summary>
    public bool IsLoaded => RawData != null && RawData.Length > 0;

    public void Initialize(MediaObject2D resource)
    {
        _resource = resource;
        URI = resource.url;

        Type = KnowResourceType(resource.url);
    }

    public void Initialize(string url)
    {
        URI = url;
        Type = KnowResourceType(url);
    }

    public virtual void Dispose()
    {
        if (request != null)
            request.Dispose();

        RawData = null;
        CachedPlayable = null;
    }

    public async Task Load()
    {
        if (string.IsNullOrEmpty(URI))
            return;

        // Disposing here also clears RawData and CachedPlayable from the previous load before the
        // new request replaces the old one.
        if (request != null)
            this.Dispose();

        request = LanrolinApplication.Instance.CloudProvider.ConfigureGetRequestHTTPS(URI);
        await request.SendWebRequest();

        // On a download error RawData stays null, so IsLoaded is still false when the exception
        // propagates.
        if (string.IsNullOrEmpty(request.downloadHandler.error))
        {
            RawData = request.downloadHandler.data;
            return;
        }
        else
        {
            throw new ApplicationException("Error while loading file: " + URI);
        }
    }

    public abstract Task<object> GetPlayable();

    /// <summary>
    /// The name comes from the MediaObject2D if one was given. Otherwise it is "NONE" when there is
    /// no URI, or else the file name without its extension, cached after the first read.
    /// </summary>
    public string Name
    {
        get
        {
            if (_resource != null)
                return _resource.name;

            if (string.IsNullOrEmpty(URI))
                return "NONE";

            if (string.IsNullOrEmpty(_name))
                _name = Path.GetFileNameWithoutExtension(URI);

            return _name;
        }
    }

    public void SetSelectStatus(bool value)
    {
        if (IsSelected == value)
            return;

        IsSelected = value;
        this.SelectStatusChanged?.Invoke(this, value);
    }
}
