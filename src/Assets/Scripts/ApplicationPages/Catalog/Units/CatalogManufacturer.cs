/*
 * Holds one manufacturer page with its logo and the armaments that belong to it. Both restore
 * methods load the logo first, from the network or from the cache. Then they add each listed
 * armament id that is in the page dictionary. The armaments set their own Manufacturer link
 * separately.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

public class CatalogManufacturer : ICatalogPage
{
    public string ID { get => _id; }
    public string Name { get => _name;  }
    public string Description { get => _description;  }
    public CatalogImage Logo { get => _logo; }
    public List<CatalogArmament> ChildArmaments { get => _childArmaments; }

    private List<CatalogArmament> _childArmaments = new List<CatalogArmament>();

    private string _id = string.Empty;
    private string _name = string.Empty;
    private string _description = string.Empty;
    private CatalogImage _logo;
    private List<string> _childArmamentsIds = new List<string>();

    public CatalogManufacturer(CloudEntity.Holding holdingInfo, List<string> childArmamentsIds, CloudEntity.ContentData logo)
    {
        _id = holdingInfo.tag;
        _name = holdingInfo.name;
        _description = holdingInfo.description;
        // Kept by reference. A null list would make both restore methods throw.
        _childArmamentsIds = childArmamentsIds;

        if (logo != null)
            _logo = new CatalogImage(logo);
    }

    public async Task<bool> RestoreFromRemote(Dictionary<string, ICatalogPage> pages, IProgressView progressHandler) 
    {
        // The logo is fully downloaded before any armament is linked. Ids not found in pages are
        // skipped.
        await RestoreMedia(progressHandler);
        if(_childArmamentsIds.Count > 0)
        {
            foreach(var armamentId in _childArmamentsIds)
            {
                if (pages.ContainsKey(armamentId))
                    _childArmaments.Add(pages[armamentId] as CatalogArmament);
            }
        }

        return true;
    }

    public async Task<bool> RestoreFromCache(Dictionary<string, ICatalogPage> pages)
    {
        // Passes no progress view because the logo is read from disk.
        await RestoreMedia(null, true);

        foreach (var armamentId in _childArmamentsIds)
        {
            if (pages.ContainsKey(armamentId))
                _childArmaments.Add(pages[armamentId] as CatalogArmament);
        }

        return true;
    }

    public async Task RestoreMedia(IProgressView progressHandler, bool fromCache = false)
    {
        if (_logo == null) return;

        if (fromCache)
            await _logo.RestoreFromCache();
        else
            await _logo.RestoreFromRemote(progressHandler);
    }

    /// <summary>
    /// Counts only the logo's server-reported size.
    /// </summary>
    public float GetMediaDataSize() => _logo == null ? 0 : _logo.Size;
}
