/*
 * Links a catalog product to its category and manufacturer pages, and loads its photos, videos and
 * 3D models. The owner first calls RestoreFromRemote or RestoreFromCache with the full page
 * dictionary to link the parents, then RestoreMedia to fetch the media. The three media lists come
 * in through the constructor and are shared as is through the public properties. GetMediaDataSize
 * adds up the byte sizes that the server reported for that media.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

public class CatalogArmament : ICatalogPage
{
    public CatalogCategory Parent { get => _parent; }
    public string ID { get => _id; }
    public int DBID { get; private set; }
    public string Name { get => _name; }
    public string Header { get => _header; }
    public string ShortDescription { get => _shortDescription; }
    public string FullDescription { get => _fullDescription; }
    public string TTH { get => _tth; }
    public CatalogManufacturer Manufacturer { get => _manufacturer; }
    public List<CatalogImage> Photos { get => _photos; }
    public List<CatalogVideo> Videos { get => _videos; }
    public List<CatalogModel> Models { get => _models; }

    private CatalogCategory _parent;
    private CatalogManufacturer _manufacturer;

    private string _id = string.Empty;
    private string _header = string.Empty;
    private string _name = string.Empty;
    private string _shortDescription = string.Empty;
    private string _fullDescription = string.Empty;
    private string _tth = string.Empty;

    private string _manufacturerId = string.Empty;
    private string _parentCategoryId = string.Empty;

    private List<CatalogImage> _photos = new List<CatalogImage>();
    private List<CatalogVideo> _videos = new List<CatalogVideo>();
    private List<CatalogModel> _models = new List<CatalogModel>();

    /// <summary>
    /// Name takes the product's header and Header takes the product's name. The three lists are
    /// stored as passed, not copied, so the caller's lists and this object share the same items.
    /// </summary>
    public CatalogArmament(CloudEntity.Product armamentInfo, string manufacturerID, string categoryId, List<CatalogImage> photos,  List<CatalogVideo> videos, List<CatalogModel> models)
    {
        _name = armamentInfo.header;
        _header = armamentInfo.name;
        DBID = armamentInfo.id;
        _id = armamentInfo.tag;
        _shortDescription = armamentInfo.short_description;
        _fullDescription = armamentInfo.full_description;
        _tth = armamentInfo.specs;

        _manufacturerId = manufacturerID;
        _parentCategoryId = categoryId;

        _photos = photos;
        _videos = videos;
        _models = models;
    }


    /// <summary>
    /// Contains no await, so it finishes synchronously and always returns true. If the parent
    /// category id is in pages, the armament registers itself in that category's ChildArmaments.
    /// The parent page must be a CatalogCategory, because the as cast gives null for any other page
    /// type.
    /// </summary>
    public async Task<bool> RestoreFromRemote(Dictionary<string, ICatalogPage> pages, IProgressView progressHandler)
    {
        if (pages.ContainsKey(_parentCategoryId))
        {
            _parent = pages[_parentCategoryId] as CatalogCategory;
            _parent.AddArmamentToChild(this);
        }
        // An empty manufacturer id leaves the manufacturer null. A non-empty id must be a key in
        // pages, or the dictionary indexer throws KeyNotFoundException.
        _manufacturer = string.IsNullOrEmpty(_manufacturerId) ? null : pages[_manufacturerId] as CatalogManufacturer;

        return true;
    }

    public async Task<bool> RestoreFromCache(Dictionary<string, ICatalogPage> pages)
    {
        if (pages.ContainsKey(_parentCategoryId))
        {
            _parent = pages[_parentCategoryId] as CatalogCategory;
            _parent.AddArmamentToChild(this);
        }
        _manufacturer = string.IsNullOrEmpty(_manufacturerId) ? null : pages[_manufacturerId] as CatalogManufacturer;

        return true;
    }

    /// <summary>
    /// Always downloads, with fromCache left false. Images, then videos, then models, each waits
    /// for the one before it.
    /// </summary>
    public async Task RestoreMedia(IProgressView progressHolder)
    {
        await RestoreImages(progressHolder);
        await RestoreVideos(progressHolder);
        await RestoreModels(progressHolder);
    }

    /// <summary>
    /// A null or empty list does nothing. Items are restored one at a time in list order, and an
    /// exception from any item stops the rest.
    /// </summary>
    public async Task RestoreImages(IProgressView progressHandler, bool fromCache = false)
    {
        if (_photos != null && _photos.Count > 0)
        {
            foreach (var image in _photos)
            {
                if (fromCache)
                    await image.RestoreFromCache();
                else
                    await image.RestoreFromRemote(progressHandler);
            }
        }
    }
    public async Task RestoreModels(IProgressView progressHandler, bool fromCache = false) 
    {
        if (_models != null && _models.Count > 0)
        {
            foreach (var model in _models)
            {
                if (fromCache)
                    await model.RestoreFromCache();
                else
                    await model.RestoreFromRemote(progressHandler);
            }
        }
    }
    public async Task RestoreVideos(IProgressView progressHandler, bool fromCache = false)
    {
        if (_videos != null && _videos.Count > 0)
        {
            foreach (var video in _videos)
            {
                if (fromCache)
                    await video.RestoreFromCache();
                else
                    await video.RestoreFromRemote(progressHandler);
            }
        }
    }

    /// <summary>
    /// Videos add only their preview size. A model or image built from a bare URL reports 0.
    /// Example: photos of 100 and 200, one video with a 50 preview, one with none, and a 1000 model
    /// give 1350.
    /// </summary>
    public float GetMediaDataSize()
    {
        float fullSize = 0f;

        _photos.ForEach(img => { fullSize += img.Size; });
        _videos.Where(vid => vid.Preview != null).ToList().ForEach(vid => { fullSize += vid.Preview.Size; });
        _models.ForEach(mod => { fullSize += mod.Size; });
        return fullSize;
    }
}
