/*
 * Represents one media item addressed by a URI. It is set up from a 2D media object, a 3D media
 * object or a bare URL, and the item type is taken from the file extension. For 3D items with a
 * catalog id, catalog product data is also fetched. Load downloads the bytes into RawData.
 * Subclasses turn those bytes into a playable through GetPlayable, and Dispose drops the request,
 * the bytes and any cached playable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Numba.Awaiting;
using UnityEngine;
using UnityEngine.Networking;

public enum EMediaResourceType
{
    Uncknown,
    Image,
    Video,
    PDF,
    Model
}
public abstract class MediaResource : INetworkFile, IDisposable
{
	/// <summary>
	/// Left for subclasses to fill from GetPlayable; Dispose clears it.
	/// </summary>
	protected object CachedPlayable;
	private UnityWebRequest request;
    private string _name;
    private string _description = "The content has no description";
	public abstract Task<object> GetPlayable();

    /// <summary>
    /// Maps the URI's extension, compared case-insensitively, to a type: "media/Tank.glb" gives
    /// ".GLB" and so Model, while a name without a listed extension gives Uncknown.
    /// </summary>
    public static EMediaResourceType KnowResourceType(string uri){
        var format = Path.GetExtension(uri).ToUpperInvariant();
        switch (format)
        {
            case ".JPG":
            case ".PNG":
                return EMediaResourceType.Image;
            case ".MP4":
            case ".AVI":
                return EMediaResourceType.Video;
            case ".PDF":
                return EMediaResourceType.PDF;
            case ".FBX":
            case ".OBJ":
            case ".GLB":
                return EMediaResourceType.Model;
        }
        return EMediaResourceType.Uncknown;
    }
    public bool IsRepeatable {get; private set;}
    public bool IsSelected {get; private set;}

    public EMediaResourceType Type{get; private set;}

    public CatalogArmament CatalogArmamentInfo {get; private set;}
    public string URI {get; private set;}
    public byte[] RawData {get; private set;}

    /// <summary>
    /// Each event starts with an empty handler, so the Invoke calls below have a target even when
    /// nothing subscribed.
    /// </summary>
    public event Action<MediaResource, bool> SelectStatusChanged = (MediaResource r, bool s) => { };
	public event Action<MediaResource, bool> RepeatableStatusChanged = (MediaResource r, bool s) => { };
	public event Action<MediaResource, bool> RepeatableStatusChangedFromRemote = (MediaResource r, bool s) => { };
    /// <summary>
    /// A zero-length download counts as not loaded, the same as no download.
    /// </summary>
    public bool IsLoaded => RawData != null && RawData.Length > 0;
    public bool IsLoadingArmamentInfo {get; private set;} = false;

    #region INIT
    
    public void Initialize(MediaObject2D resource){
        _name = resource.name;
        _description = resource.description;
        URI = resource.url;
        Type = KnowResourceType(resource.url);
    }

    /// <summary>
    /// Catalog id -1 means no catalog entry, so no request is made. Otherwise the flag stays true
    /// until the lookup ends, and the finally clears it even when the lookup throws.
    /// </summary>
    public async void Initialize(MediaObject3D resource)
    {
        _name = resource.name;
        _description = resource.description;
        URI = resource.url;
        Type = EMediaResourceType.Model;
        if(resource.catalogId != -1){
            IsLoadingArmamentInfo = true;
            try
            {
                CatalogArmamentInfo = await LoadCatalogInfo(resource.catalogId);
            }
            finally
            {
                IsLoadingArmamentInfo = false;
            }
        }
    }

    /// <summary>
    /// Fetches the product, then each of its content ids one after another, and sorts the results
    /// into image, video and model lists by media type; any other type is only logged.
    /// </summary>
    private async Task<CatalogArmament> LoadCatalogInfo(int catalogId)
    {
        var requestFabric = new RequestFabric();
        var productResponse = await RequestExecuter.RunApiRequest<ProductResponse>(requestFabric.GetProductRequest(catalogId));
        var productInfo = productResponse.data;
        var contents = new Dictionary<int, CloudEntity.ContentData>();
        var images = new List<CatalogImage>();
        var videos = new List<CatalogVideo>();
        var models = new List<CatalogModel>();
        foreach (var contentId in productInfo.content)
        {
            var contentResponse = await RequestExecuter.RunApiRequest<ContentResponse>(requestFabric.GetContentInfoRequest(contentId));
            var contentData = contentResponse.data;
            // A content id listed twice makes Dictionary.Add throw, which ends the whole lookup.
            contents.Add(contentId, contentData);
            if(contentData.MediaType == CloudEntity.ContentType.Image){
                var contentImage = new CatalogImage(contentData);
                images.Add(contentImage);
            }
            else if(contentData.MediaType == CloudEntity.ContentType.Video){
                var contentVideo = new CatalogVideo(contentData);
                videos.Add(contentVideo);
            }
            else if(contentData.MediaType == CloudEntity.ContentType.Model){
                var contentModel = new CatalogModel(contentData);
                models.Add(contentModel);
            }
            else{
                Debug.LogError($"Uncnown content {contentData.format}");
            }
        }
        return new CatalogArmament(productInfo, null, "null", images, videos, models);
    }


    public void Initialize(string url){
        URI = url;
        Type = KnowResourceType(url);
    }
    #endregion
    public virtual void Dispose()
    {
        if(request != null)
		    request.Dispose();
        RawData = null;
        CachedPlayable = null;
    }

    public async Task Load(){
        if(string.IsNullOrEmpty(URI))
            return;

        // Frees the previous request and clears earlier bytes and the cached playable before a new
        // download.
        if(request != null)
            Dispose();

        if(!URI.Contains("https"))
            URI = URI.Replace("http", "https");

        request = LanrolinApplication.Instance.CloudProvider.ConfigureGetRequestHTTPS(URI);
        await request.SendWebRequest();
        // A request error becomes an ApplicationException naming the URI, and RawData keeps
        // whatever it held before.
        if(string.IsNullOrEmpty(request.error)){
            RawData = request.downloadHandler.data; 
        }else
            throw new ApplicationException($"Error while loading file: {URI}");  
    }

    /// <summary>
    /// Downloads from the given address with the plain HTTP request, leaving URI unchanged.
    /// </summary>
    public async Task Load(string uri){
        if(request != null)
            Dispose();

        request = LanrolinApplication.Instance.CloudProvider.GetRequestHTTP(uri);
        await request.SendWebRequest();
        if(string.IsNullOrEmpty(request.error)){
            RawData = request.downloadHandler.data; 
            return;
        }
        throw new ApplicationException($"Error while loading file: {uri}");  
    }
    
    public string Name{
        get{
            // Without a given name, the file name from URI is used and cached: ".../Tank.glb"
            // gives "Tank".
            if(string.IsNullOrEmpty(_name)){
                if(string.IsNullOrEmpty(URI)){
                    _name = "UNCKNOWN";
                }
                else{
                    _name = Path.GetFileNameWithoutExtension(URI);
                }
            }
            return _name;
        }
    }
    public string Description{
        get{
            return _description;
        }
    }

    public virtual void SetSelectStatus(bool value){
        // An unchanged value returns early, so listeners hear only real changes.
        if(IsSelected == value)
            return;
        IsSelected = value;
        SelectStatusChanged?.Invoke(this, value);
    }
	public virtual void SetRepeatableStatus(bool value, bool fromRemote = false)
	{
		if (IsRepeatable == value)
			return;
		IsRepeatable = value;
		// Remote changes raise a separate event from local ones.
		if (fromRemote){
			RepeatableStatusChangedFromRemote?.Invoke(this, value);
		}
		else{
			RepeatableStatusChanged?.Invoke(this, value);
		}

	}

	/// <summary>
	/// Two resources are equal when both have catalog info with the same DBID, or when neither has
	/// it and their URIs match. A resource with catalog info never equals one without.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj is MediaResource){
			var other = obj as MediaResource;
            var otherHaveCatalogInfo = other.CatalogArmamentInfo != null;
            var thisHaveCatalogInfo = CatalogArmamentInfo != null;
            if (otherHaveCatalogInfo != thisHaveCatalogInfo)
            {
                return false;
            }
            else if (otherHaveCatalogInfo)
            {
                return other.CatalogArmamentInfo.DBID == CatalogArmamentInfo.DBID;
            }
            else
            {
			    return other.URI == URI;
            }
		}
		return false;
	}
}
