/*
 * Builds the category tree by linking each category to its parent and to the child pages listed by
 * id. The parameterless constructor makes the root, which both restore methods skip. A non-root
 * category adds itself to its parent's ChildCategories. It then adds every child id that exists in
 * the page dictionary. The cache path also loads the icon from disk first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public class CatalogCategory : ICatalogPage
{
    public const string RootCategoryTag = "Root";

    public CatalogCategory Parent { get => _parent; }
    public string ID { get => _id; }
    public int DBID { get; private set; }
    public string Name { get => _name; }
    public int ChildCategoriesCount { get => _childCategories.Count; }
    public int ChildArmamentsCount { get => _childArmaments.Count; }   
    public List<CatalogCategory> ChildCategories { get => _childCategories; }
    public List<CatalogArmament> ChildArmaments { get => _childArmaments; }
    public CatalogImage Icon { get => _icon; }
    public List<string> ChildCategoriesIds { get => _childCategoriesIds; }
    public List<string> ChildArmamentsIds { get => _childArmamentsIds; }



    private CatalogCategory _parent;
    private CatalogImage _icon;
    private List<CatalogCategory> _childCategories = new List<CatalogCategory>();
    private List<CatalogArmament> _childArmaments = new List<CatalogArmament>();
    private string _id = string.Empty;
    private string _name = string.Empty;
    private string _parentCategoryId  = string.Empty;
    private List<string> _childCategoriesIds = new List<string>();
    private List<string> _childArmamentsIds = new List<string>();

    /// <summary>
    /// Only the root gets this id. Both restore methods use it to skip parent linking.
    /// </summary>
    public CatalogCategory() { _id = RootCategoryTag; }
    public CatalogCategory(CloudEntity.Category categoryInfo, string parentCategoryId, List<string> childCategoriesIds, List<string> childArmamentsIds, CloudEntity.ContentData icon) {
        DBID = categoryInfo.id;
        _id = categoryInfo.tag;
        _name = categoryInfo.name;

        _parentCategoryId = parentCategoryId;

        if (icon != null)
            _icon = new CatalogImage(icon);
    }

    public async Task<bool> RestoreFromRemote(Dictionary<string, ICatalogPage> pages, IProgressView progressHandler) 
    {
        // The root has no parent, so it is left for its children to fill in.
        if (_id == RootCategoryTag) return true;

        // The parent id must be a key in pages, or this throws. The parent must also be a
        // CatalogCategory, or the next line meets a null.
        _parent = pages[_parentCategoryId] as CatalogCategory;
        _parent._childCategories.Add(this);

        // Ids that are not in pages are skipped without error. The lists are read from the
        // ChildArmamentsIds and ChildCategoriesIds properties.
        foreach (var armamentId in _childArmamentsIds)
        {
            if (pages.ContainsKey(armamentId))
                _childArmaments.Add(pages[armamentId] as CatalogArmament);
        }
        foreach (var categoryId in _childCategoriesIds)
        {
            if (pages.ContainsKey(categoryId))
                _childCategories.Add(pages[categoryId] as CatalogCategory);
        }

        return true;
    }
    public async Task<bool> RestoreFromCache(Dictionary<string, ICatalogPage> pages)
    {
        if (_id == RootCategoryTag) return true;

        _parent = pages[_parentCategoryId] as CatalogCategory;
        _parent._childCategories.Add(this);

        // Reads the icon from disk with no progress view. RestoreFromRemote leaves the icon to a
        // separate RestoreMedia call.
        await RestoreMedia(null, true);

        foreach (var armamentId in _childArmamentsIds)
        {
            if (pages.ContainsKey(armamentId))
                _childArmaments.Add(pages[armamentId] as CatalogArmament);
        }
        foreach (var categoryId in _childCategoriesIds)
        {
            if (pages.ContainsKey(categoryId))
                _childCategories.Add(pages[categoryId] as CatalogCategory);
        }

        return true;
    }
    public async Task RestoreMedia(IProgressView progressHandler, bool fromCache = false)
    {
        if (_icon == null) return;

        if (fromCache)
            await _icon.RestoreFromCache();
        else
            await _icon.RestoreFromRemote(progressHandler);
    }

    public void AddArmamentToChild(CatalogArmament catalogArmament) => _childArmaments.Add(catalogArmament);

    /// <summary>
    /// Counts only the icon, as the server reported it. Child pages are not included.
    /// </summary>
    public float GetMediaDataSize() => _icon == null ? 0 : _icon.Size;
}
