/*
 * Builds the product catalog as a tree of pages: categories, manufacturers and armaments. It can
 * build the tree from the server API or from JSON files cached on disk. GetRemote downloads raw
 * categories, holdings, products and content records for each language, turns them into pages and
 * writes the raw records under the cache folder for GetCached to rebuild later. Both paths first
 * register every page in one map keyed by page ID, then give each page that full map. The instance
 * methods search or look up items in the finished tree and its flat lists.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using static CloudEntity;
using System.Runtime.CompilerServices;

using Debug = UnityEngine.Debug;

/// <summary>
/// Holds one built catalog: a root category tree, a flat armament list and a manufacturer list.
/// Instances are filled only by the static Get methods; the public constructor leaves the tree
/// null.
/// </summary>
public class Catalog
{

    /// <summary>
    /// Cache folders live under Application.persistentDataPath. The static constructor sets them
    /// and creates them on disk before any member of Catalog is used.
    /// </summary>
    public static readonly string Cache_RootDirectoryPath;
    public static readonly string Cache_EntitysInfoDirectoryPath;
    public static readonly string Cache_ImagesDirectoryPath;
    public static readonly string Cache_VideosDirectoryPath;
    public static readonly string Cache_ModelsDirectoryPath;

    private int _version = 0;

    public int Version => _version;

    private string _creationDate = string.Empty;

    /// <summary>
    /// Languages the server reported, or those read back from languages.json; keyed by server
    /// language id.
    /// </summary>
    private List<CatalogLanguage> _supportedLanguages = new();

    public List<CatalogLanguage> SupportedLanguages => _supportedLanguages;

    public string CreationDate => _creationDate;

    private List<string> _categoriesIds;
    private List<string> _manufacturersIds;
    private List<string> _armamentsIds;

    /// <summary>
    /// Flat list of every armament page built for the catalog, used by FindArmaments and both
    /// GetArmament overloads instead of walking the tree.
    /// </summary>
    private List<CatalogArmament> _armaments = new();
    public List<CatalogManufacturer> Manufacturers { get; private set; } = new();

    /// <summary>
    /// Root of the category tree; GetCategory and GetCatalogCategoriesChildElementsType search from
    /// here, so they need a catalog built by one of the Get methods.
    /// </summary>
    private CatalogCategory _root;

    public CatalogCategory RootCategory => _root;
    
    public Catalog() { }

    /// <summary>
    /// Runs once, before the first use of Catalog, so every cache path is non-null and its folder
    /// exists before any read or write.
    /// </summary>
    static Catalog()
    {
        Cache_RootDirectoryPath = Path.Combine(Application.persistentDataPath, "catalog");
        if (!Directory.Exists(Cache_RootDirectoryPath))
        {
            Directory.CreateDirectory(Cache_RootDirectoryPath);
        }

        // Entity JSON goes in entity_info, with one subfolder per language id plus a shared
        // languages.json. Images, videos and models each get their own sibling folder.
        Cache_EntitysInfoDirectoryPath = Path.Combine(Cache_RootDirectoryPath, "entity_info");
        Cache_ImagesDirectoryPath = Path.Combine(Cache_RootDirectoryPath, "images");
        Cache_VideosDirectoryPath = Path.Combine(Cache_RootDirectoryPath, "videos");
        Cache_ModelsDirectoryPath = Path.Combine(Cache_RootDirectoryPath, "models");

        if (!Directory.Exists(Cache_EntitysInfoDirectoryPath))
        {
            Directory.CreateDirectory(Cache_EntitysInfoDirectoryPath);
        }

        if (!Directory.Exists(Cache_ImagesDirectoryPath))
        {
            Directory.CreateDirectory(Cache_ImagesDirectoryPath);
        }

        if (!Directory.Exists(Cache_VideosDirectoryPath))
        {
            Directory.CreateDirectory(Cache_VideosDirectoryPath);
        }
        if (!Directory.Exists(Cache_ModelsDirectoryPath))
        {
            Directory.CreateDirectory(Cache_ModelsDirectoryPath);
        }
    }

    /// <summary>
    /// Downloads the languages, then rebuilds the catalog once per language and writes the raw
    /// records for each language to the cache. Each pass replaces _root and clears the armament and
    /// manufacturer lists, so the returned object holds the pages of the last language in the list.
    /// Earlier languages only leave their cache files behind.
    /// </summary>
    public static async Task<Catalog> GetRemote(IProgressView progressHandler)
    {
        Catalog result = new Catalog();

        var languages = await RequestExecuter.RunApiRequest<LanguagesResponse>(RequestFabric.GetAvaliableLanguagesRequest(), progressHandler);

        foreach (var language in languages.data)
        {
            result._supportedLanguages.Add(new CatalogLanguage(language.id, language.label));
        }

        // Ids are copied out first so IndexOf below gives the 1-based part number shown in
        // progress.
        List<int> langIds = result._supportedLanguages.Select(l => l.Key).ToList();

        foreach (int languageId in langIds)
        {
            // The request factory is bound to one language id, so every request in this pass asks
            // for text in that language.
            RequestFabric requestFabric = new RequestFabric(languageId);

            // Raw server records keyed by server id. Dictionary.Add throws on a repeated id, so an
            // id seen twice in one pass, such as a product listed under two categories, stops the
            // download.
            var categories = new Dictionary<int, Category>();           
            var holdings = new Dictionary<int, Holding>();
            var products = new Dictionary<int, Product>();
            var contents = new Dictionary<int, ContentData>();

            // With three languages, the second pass shows "Part 2/3".
            progressHandler?.SetProgressObjectName($"Download catalog. Part {langIds.IndexOf(languageId) + 1}/{langIds.Count}");

            // Get collection of categories with IDs
            var catalogResp = await RequestExecuter.RunApiRequest<RootCatalogResponse>(requestFabric.GetCatalogRequest(), progressHandler);
            foreach (Category v in catalogResp.data.catalog)
            {
                // Walks each top-level branch depth first, filling categories and products with a
                // detail request per node.
                await RecursiveFillCategoriesAndProductsListsFromCloud(requestFabric, v, progressHandler, categories, products);
            }

            var holdingsResp = await RequestExecuter.RunApiRequest<HoldingsResponse>(requestFabric.GetHoldingsRequest(), progressHandler);
            foreach (var v in holdingsResp.data)
            {
                // The detail response is kept, but its content and products are taken from the
                // list entry, so both sources are merged into one record.
                var holding = (await RequestExecuter.RunApiRequest<HoldingResponse>(requestFabric.GetHoldingRequest(v.id), progressHandler)).data;
                holding.content = v.content;
                holding.products = v.products;

                holdings.Add(holding.id, holding);
            }


            // Every page is registered here under its string ID before any page is restored. Add
            // throws if two pages share an ID.
            Dictionary<string, ICatalogPage> catalogPages = new Dictionary<string, ICatalogPage>();


            // The root is a parameterless category that all top-level categories point to through
            // RootCategoryTag.
            CatalogCategory root = new CatalogCategory();
            result._root = root;
            result._armaments.Clear();
            result.Manufacturers.Clear();
            catalogPages.Add(root.ID, root);

            foreach (var catKVP in categories)
            {
                // Only the first icon entry is used; a null or empty list leaves the category
                // without an icon.
                ContentData iconData = null;
                if (catKVP.Value.icon_content != null && catKVP.Value.icon_content.Count > 0)
                {
                    iconData = catKVP.Value.icon_content[0];
                }

                // A parent id of 0 marks a top-level category. Any other parent must be in the
                // downloaded set, or the indexer throws KeyNotFoundException.
                string parentTag = (catKVP.Value.parent_category_id == 0) ? CatalogCategory.RootCategoryTag : categories[catKVP.Value.parent_category_id].tag;

                CatalogCategory category = new CatalogCategory(catKVP.Value, parentTag, 
                    catKVP.Value.categories.Select(cat => cat.tag).ToList(),
                    catKVP.Value.products.Select(prod => prod.tag).ToList(),
                    iconData);

                catalogPages.Add(category.ID, category);
            }

            foreach (var holdingKVP in holdings)
            {
                ContentData logoData = null;
                if (holdingKVP.Value.logo_content != null && holdingKVP.Value.logo_content.Count > 0)
                {
                    logoData = holdingKVP.Value.logo_content[0];
                }

                // Each holding's product ids are turned into product tags. A product not reached
                // through the category tree is missing from products, so the lookup throws.
                var armamentsIds = holdingKVP.Value.products.Select(prod => prod.id).ToList();
                var tags = new List<string>(armamentsIds.Count);
                foreach (int armamentId in armamentsIds)
                {
                    tags.Add(products[armamentId].tag);
                }

                var manufacturer = new CatalogManufacturer(holdingKVP.Value, tags, logoData);
                catalogPages.Add(manufacturer.ID, manufacturer);

                result.Manufacturers.Add(manufacturer);
            }

            foreach (var productKVP in products)
            {
                // Media are sorted by type into three lists that the armament page takes in its
                // constructor.
                var images = new List<CatalogImage>();
                var videos = new List<CatalogVideo>();
                var models = new List<CatalogModel>();
                foreach (var contentId in productKVP.Value.content)
                {
                    // One request per content id. The record is also stored in contents so
                    // GetCached can rebuild the media without the network.
                    ContentData content = (await RequestExecuter.RunApiRequest<ContentResponse>(requestFabric.GetContentInfoRequest(contentId), progressHandler)).data;
                    contents.Add(contentId, content);

                    if (content.MediaType == ContentType.Image)
                    {
                        var image = new CatalogImage(content);
                        images.Add(image);
                    }
                    else if (content.MediaType == ContentType.Video)
                    {
                        var video = new CatalogVideo(content);
                        videos.Add(video);
                    }
                    else if (content.MediaType == ContentType.Model)
                    {
                        CatalogModel model = new CatalogModel(content);
                        models.Add(model);
                    }
                    else
                    {
                        // Content of any other media type is logged and left out of all three
                        // lists.
                        Debug.LogError("Uncnown content " + content.format);
                    }
                }

                // A product whose holding was not downloaded still becomes an armament, with a
                // null holding tag and a logged error.
                string holdingTag = null;
                if (holdings.ContainsKey(productKVP.Value.holding_id))
                {
                    holdingTag = holdings[productKVP.Value.holding_id].tag;
                }
                else
                {
                    Debug.LogError($"Can not find holding with id: {productKVP.Value.holding_id} for armament {productKVP.Value.name}");
                }

                // Unlike the holding, the parent category must exist, or the lookup throws
                // KeyNotFoundException.
                CatalogArmament armament = new CatalogArmament(productKVP.Value, holdingTag,
                                categories[productKVP.Value.parent_category_id].tag,
                                images, videos, models);
                catalogPages.Add(armament.ID, armament);
                result._armaments.Add(armament);
            }

            // Restoring runs only after all pages are in the map, so each page can reach every
            // other page whatever order they were created in. Pages are restored one at a time,
            // awaited in turn.
            foreach (var pageKVP in catalogPages)
            {
                await pageKVP.Value.RestoreFromRemote(catalogPages, progressHandler);
            }

            // The raw server dictionaries are saved, not the pages, and GetCached later runs the
            // same page building over them.
            string categoriesJson = JsonConvert.SerializeObject(categories);
            string holdingsJson = JsonConvert.SerializeObject(holdings);
            string productsJson = JsonConvert.SerializeObject(products);
            string contentsJson = JsonConvert.SerializeObject(contents);

            {
                // One folder per language id holds that language's four JSON files; a later
                // download overwrites them.
                var catalogForLanguageDirectoryPath = Path.Combine(Cache_EntitysInfoDirectoryPath, $"{languageId}");
                if (!Directory.Exists(catalogForLanguageDirectoryPath))
                {
                    Directory.CreateDirectory(catalogForLanguageDirectoryPath);
                }

                var catalogFilePath = Path.Combine(catalogForLanguageDirectoryPath, "catalog.json");
                var holdingsFilePath = Path.Combine(catalogForLanguageDirectoryPath, "holdings.json");
                var productsFilePath = Path.Combine(catalogForLanguageDirectoryPath, "products.json");
                var contentsFilePath = Path.Combine(catalogForLanguageDirectoryPath, "contents.json");

                File.WriteAllText(catalogFilePath, categoriesJson);
                File.WriteAllText(holdingsFilePath, holdingsJson);
                File.WriteAllText(productsFilePath, productsJson);
                File.WriteAllText(contentsFilePath, contentsJson);
            }
        }

        // languages.json is written only after every language pass finished, and HasCached checks
        // for this file alone.
        string languagesJson = JsonConvert.SerializeObject(languages.data);
        File.WriteAllText(Path.Combine(Cache_EntitysInfoDirectoryPath, "languages.json"), languagesJson);
        
        return result;
    }

    /// <summary>
    /// Builds the catalog for language id 1 only, with per-stage timings logged. Content requests
    /// are skipped, so each armament gets empty image, video and model lists. Nothing is written to
    /// the cache.
    /// </summary>
    public static async Task<Catalog> GetRemoteForLanrolin(IProgressView progressHandler)
    {
        Catalog result = new Catalog();

        // Only language 1 is loaded; no language list is requested and SupportedLanguages stays
        // empty.
        List<int> langIds = new List<int>{ 1 };

        Dictionary<int, Category> categories = new();
        Dictionary<int, Holding> holdings = new();
        Dictionary<int, Product> products = new();
        Dictionary<int, ContentData> contents = new();
        // The dictionaries are created once and cleared at the start of each pass instead of being
        // made per language.
        Dictionary<string, ICatalogPage> catalogPages = new();
        
        RequestFabric requestFactory = null;
        
        foreach (int languageId in langIds)
        {
            requestFactory = new RequestFabric(languageId);

            categories.Clear();
            holdings.Clear();
            products.Clear();
            contents.Clear();
            catalogPages.Clear();

            // The label uses the language id itself, so with the single id 1 it reads "Part 1/1".
            progressHandler?.SetProgressObjectName($"Download catalog. Part {languageId}/{langIds.Count}");

            // The stopwatch is restarted after each stage, so each "N_" log line gives that
            // stage's milliseconds alone.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Get collection of categories with IDs
            var catalogResp = await RequestExecuter.RunApiRequest<RootCatalogResponse>(requestFactory.GetCatalogRequest(), progressHandler);
            Debug.Log("0_" + sw.ElapsedMilliseconds.ToString());
            sw.Restart();
            foreach (Category v in catalogResp.data.catalog)
            {
                await RecursiveFillCategoriesAndProductsListsFromCloud(requestFactory, v, progressHandler, categories, products);
            }
            
            Debug.Log("1_" + sw.ElapsedMilliseconds.ToString());
            sw.Restart();

            var holdingsResp = await RequestExecuter.RunApiRequest<HoldingsResponse>(requestFactory.GetHoldingsRequest(), progressHandler);
            foreach (var v in holdingsResp.data)
            {
                var holding = (await RequestExecuter.RunApiRequest<HoldingResponse>(requestFactory.GetHoldingRequest(v.id), progressHandler)).data;
                holding.content = v.content;
                holding.products = v.products;

                holdings.Add(holding.id, holding);
            }
            
            Debug.Log("2_" + sw.ElapsedMilliseconds.ToString());
            sw.Restart();

            CatalogCategory root = new CatalogCategory();
            result._root = root;
            catalogPages.Add(root.ID, root);

            foreach (var catKVP in categories)
            {
                ContentData iconData = null;
                if (catKVP.Value.icon_content != null && catKVP.Value.icon_content.Count > 0)
                {
                    iconData = catKVP.Value.icon_content[0];
                }

                string parentTag = (catKVP.Value.parent_category_id == 0) ? CatalogCategory.RootCategoryTag : categories[catKVP.Value.parent_category_id].tag;

                CatalogCategory category = new CatalogCategory(catKVP.Value, parentTag, 
                    catKVP.Value.categories.Select(cat => cat.tag).ToList(),
                    catKVP.Value.products.Select(prod => prod.tag).ToList(),
                    iconData);

                catalogPages.Add(category.ID, category);
            }

            Debug.Log("3_" + sw.ElapsedMilliseconds.ToString());
            sw.Restart();

            foreach (var holdingKVP in holdings)
            {
                ContentData logoData = null;
                if (holdingKVP.Value.logo_content != null && holdingKVP.Value.logo_content.Count > 0)
                {
                    logoData = holdingKVP.Value.logo_content[0];
                }

                var armamentsIds = holdingKVP.Value.products.Select(prod => prod.id).ToList();
                var tags = new List<string>(armamentsIds.Count);
                foreach (int armamentId in armamentsIds)
                {
                    tags.Add(products[armamentId].tag);
                }

                var manufacturer = new CatalogManufacturer(holdingKVP.Value, tags, logoData);
                catalogPages.Add(manufacturer.ID, manufacturer);

                result.Manufacturers.Add(manufacturer);
            }
            
            Debug.Log("4_" + sw.ElapsedMilliseconds.ToString());
            sw.Restart();

            foreach (var productKVP in products)
            {
                // These lists stay empty because no content is fetched here.
                var images = new List<CatalogImage>();
                var videos = new List<CatalogVideo>();
                var models = new List<CatalogModel>();

                string holdingTag = null;
                if (holdings.ContainsKey(productKVP.Value.holding_id))
                {
                    holdingTag = holdings[productKVP.Value.holding_id].tag;
                }
                else
                {
                    Debug.LogError($"Can not find holding with id: {productKVP.Value.holding_id} for armament {productKVP.Value.name}");
                }

                CatalogArmament armament = new CatalogArmament(productKVP.Value, holdingTag,
                    categories[productKVP.Value.parent_category_id].tag,
                    images, videos, models);
                catalogPages.Add(armament.ID, armament);
                result._armaments.Add(armament);
            }

            Debug.Log("5_" + sw.ElapsedMilliseconds.ToString());
            sw.Restart();

            // The same two-phase restore as GetRemote: pages are restored only once the map is
            // complete.
            foreach (var pageKVP in catalogPages)
            {
                await pageKVP.Value.RestoreFromRemote(catalogPages, progressHandler);
            }
            
            Debug.Log("6_" + sw.ElapsedMilliseconds.ToString());
            sw.Stop();
        }

        return result;
    }

    /// <summary>
    /// Depth-first, pre-order walk. Each category is fetched and stored, then its products, then
    /// its child categories in turn. All requests run one after another.
    /// </summary>
    private static async Task RecursiveFillCategoriesAndProductsListsFromCloud(
        RequestFabric requestFabric, Category targetCategory,
        IProgressView progressHandler,
        Dictionary<int, Category> categories, Dictionary<int, Product> products)
    {
        var categoryResp =
            await RequestExecuter.RunApiRequest<CategoryResponse>(
                requestFabric.GetCategoryRequest(targetCategory.id), progressHandler);
        // The detail response is kept, but its child categories and products are taken from the
        // tree node, so the recursion follows the catalog tree.
        Category categoryInfo = categoryResp.data;
        categoryInfo.categories = targetCategory.categories;
        categoryInfo.products = targetCategory.products;

        // Add throws on a repeated category id, so a category must appear once in the tree.
        categories.Add(categoryInfo.id, categoryInfo);

        foreach (var product in categoryInfo.products)
        {
            ProductResponse prodResp = 
                await RequestExecuter.RunApiRequest<ProductResponse>(requestFabric.GetProductRequest(product.id),
                    progressHandler);
                
            // The product is keyed by the id in its own response, not by the id in the list entry.
            products.Add(prodResp.data.id, prodResp.data);
        }

        foreach (var categoryApi in categoryInfo.categories)
        {
            await RecursiveFillCategoriesAndProductsListsFromCloud(requestFabric, categoryApi, progressHandler,
                categories, products);
        }
    }

    /// <summary>
    /// True once languages.json exists. It does not check that any language folder or other file is
    /// present.
    /// </summary>
    public static bool HasCached()
    {
        return File.Exists(Path.Combine(Cache_EntitysInfoDirectoryPath, "languages.json"));
    }

    /// <summary>
    /// Rebuilds the catalog for one language from files written by GetRemote, using the same
    /// page-building steps but no network requests. The language folder must hold all four files,
    /// or File.ReadAllText throws. Every content id a product lists must be in contents.json, or
    /// the lookup throws.
    /// </summary>
    public static async Task<Catalog> GetCached(int activeLanguageId)
    {
        Catalog result = new Catalog();

        var catalogForLanguageDirectoryPath = Path.Combine(Cache_EntitysInfoDirectoryPath, $"{activeLanguageId}");
        var languagesFilePath = Path.Combine(Cache_EntitysInfoDirectoryPath,"languages.json");
        var catalogFilePath = Path.Combine(catalogForLanguageDirectoryPath,"catalog.json");
        var holdingsFilePath = Path.Combine(catalogForLanguageDirectoryPath,"holdings.json");
        var productsFilePath = Path.Combine(catalogForLanguageDirectoryPath,"products.json");
        var contentsFilePath = Path.Combine(catalogForLanguageDirectoryPath, "contents.json");

        // Languages are shared by all languages, so they come from the root folder, not from the
        // language folder.
        string languagesJson = File.ReadAllText(languagesFilePath);
        string catalogJson = File.ReadAllText(catalogFilePath);
        string holdingsJson = File.ReadAllText(holdingsFilePath);
        string productsJson = File.ReadAllText(productsFilePath);
        string contentsJson = File.ReadAllText(contentsFilePath);

        var languagesResp = JsonConvert.DeserializeObject<List<CloudEntity.Language>>(languagesJson);
        foreach (var language in languagesResp)
        {
            result._supportedLanguages.Add(new CatalogLanguage(language.id, language.label));
        }

        // Newtonsoft.Json writes the int keys as strings and parses them back into ints here.
        var categories = JsonConvert.DeserializeObject<Dictionary<int, Category>>(catalogJson);
        var holdings = JsonConvert.DeserializeObject<Dictionary<int, Holding>>(holdingsJson);
        var products = JsonConvert.DeserializeObject<Dictionary<int, Product>>(productsJson);
        var contents = JsonConvert.DeserializeObject<Dictionary<int, ContentData>>(contentsJson);


        Dictionary<string, ICatalogPage> catalogPages = new Dictionary<string, ICatalogPage>();


        CatalogCategory root = new CatalogCategory();
        result._root = root;
        catalogPages.Add(root.ID, root);

        foreach (var catKVP in categories)
        {
            ContentData iconData = null;
            if (catKVP.Value.icon_content != null && catKVP.Value.icon_content.Count > 0)
            {
                iconData = catKVP.Value.icon_content[0];
            }

            string parentTag = (catKVP.Value.parent_category_id == 0) ? CatalogCategory.RootCategoryTag : categories[catKVP.Value.parent_category_id].tag;

            CatalogCategory category = new CatalogCategory(catKVP.Value, parentTag, 
                catKVP.Value.categories.Select(cat => cat.tag).ToList(),
                catKVP.Value.products.Select(prod => prod.tag).ToList(),
                iconData);

            catalogPages.Add(category.ID, category);
        }

        foreach (var holdingKVP in holdings)
        {
            ContentData logoData = null;
            if (holdingKVP.Value.logo_content != null && holdingKVP.Value.logo_content.Count > 0)
            {
                logoData = holdingKVP.Value.logo_content[0];
            }

            var armamentsIds = holdingKVP.Value.products.Select(prod => prod.id).ToList();
            var tags = new List<string>(armamentsIds.Count);
            foreach (int armamentId in armamentsIds)
            {
                tags.Add(products[armamentId].tag);
            }

            var manufacturer = new CatalogManufacturer(holdingKVP.Value, tags, logoData);
            catalogPages.Add(manufacturer.ID, manufacturer);

            result.Manufacturers.Add(manufacturer);
        }

        foreach (var productKVP in products)
        {
            var images = new List<CatalogImage>();
            var videos = new List<CatalogVideo>();
            var models = new List<CatalogModel>();
            foreach (var contentId in productKVP.Value.content)
            {
                // Media come from the saved content records instead of a request per id.
                ContentData content = contents[contentId];

                if (content.MediaType == ContentType.Image)
                {
                    var image = new CatalogImage(content);
                    images.Add(image);
                }
                else if (content.MediaType == ContentType.Video)
                {
                    var video = new CatalogVideo(content);
                    videos.Add(video);
                }
                else if (content.MediaType == ContentType.Model)
                {
                    CatalogModel model = new CatalogModel(content);
                    models.Add(model);
                }
                else
                {
                    Debug.LogError("Uncnown content " + content.format);
                }
            }

            string holdingTag = null;
            if (holdings.ContainsKey(productKVP.Value.holding_id))
            {
                holdingTag = holdings[productKVP.Value.holding_id].tag;
            }
            else
            {
                Debug.LogError($"Can not find holding with id: {productKVP.Value.holding_id} for armament {productKVP.Value.name}");
            }

            CatalogArmament armament = new CatalogArmament(productKVP.Value, holdingTag,
                categories[productKVP.Value.parent_category_id].tag,
                images, videos, models);
            catalogPages.Add(armament.ID, armament);
            result._armaments.Add(armament);
        }

        // RestoreFromCache is used here instead of RestoreFromRemote, again only after every page
        // is in the map.
        foreach (var pageKVP in catalogPages)
        {
            await pageKVP.Value.RestoreFromCache(catalogPages);
        }

        return result;
    }

    /// <summary>
    /// Deletes the entity_info folder recursively, with all language folders and languages.json,
    /// then recreates it empty, so HasCached returns false afterwards. The image, video and model
    /// folders are left alone.
    /// </summary>
    public static void ClearCache()
    {
        Directory.Delete(Cache_EntitysInfoDirectoryPath, true);
        if (!Directory.Exists(Cache_EntitysInfoDirectoryPath))
        {
            Directory.CreateDirectory(Cache_EntitysInfoDirectoryPath);
        }        
    }

    /// <summary>
    /// Case-insensitive substring match on the header, done by lower-casing both sides. An empty
    /// request matches every armament. The result is a new list.
    /// </summary>
    public List<CatalogArmament> FindArmaments(string request)
    {
        request = request.ToLower();
        return _armaments.FindAll(armament => armament.Header.ToLower().Contains(request));
    }

    /// <summary>
    /// Same matching as FindArmaments, applied to manufacturer names.
    /// </summary>
    public List<CatalogManufacturer> FindManufacturers(string request)
    {
        request = request.ToLower();
        return Manufacturers.FindAll(manufacturer => manufacturer.Name.ToLower().Contains(request));
    }

    /// <summary>
    /// Searches the whole tree, the root included, and returns null when no category has that ID.
    /// </summary>
    public CatalogCategory GetCategory(string categoryID)
    {
        return FindCategoryByID(categoryID, RootCategory);
    }

    public CatalogManufacturer GetManufacturer(string manufacturerID)
    {
        return Manufacturers.Find(m => m.ID == manufacturerID);
    }

    /// <summary>
    /// Only the root's direct children: the top-level categories, not their descendants.
    /// </summary>
    public IEnumerable<CatalogCategory> GetCategoriesList()
    {
        return RootCategory.ChildCategories;
    }

    public List<CatalogManufacturer> GetManufacturers()
    {
        return Manufacturers;
    }

    /// <summary>
    /// Child categories take precedence: a category with both child categories and armaments
    /// reports Category. An unknown ID or an empty category reports NONE.
    /// </summary>
    public CatalogElementType GetCatalogCategoriesChildElementsType(string parentId)
    {
        CatalogCategory parentCategory = FindCategoryByID(parentId, RootCategory);
        if (parentCategory == null)
        {
            return CatalogElementType.NONE;
        }

        if (parentCategory.ChildCategoriesCount > 0)
        {
            return CatalogElementType.Category;
        }

        if (parentCategory.ChildArmamentsCount > 0)
        {
            return CatalogElementType.Armament;
        }

        return CatalogElementType.NONE;
    }

    /// <summary>
    /// Lookup by string page ID; List.Find returns null when nothing matches.
    /// </summary>
    public CatalogArmament GetArmament(string armamentID)
    {
        return _armaments.Find(a => a.ID == armamentID);
    }

    /// <summary>
    /// Lookup by the numeric DBID instead of the page ID, also null when nothing matches.
    /// </summary>
    public CatalogArmament GetArmament(int armamentDBID)
    {
        return _armaments.Find(a => a.DBID == armamentDBID);
    }

    /// <summary>
    /// Depth-first, pre-order search that returns the first match and stops. It returns null if no
    /// category in the subtree has that ID.
    /// </summary>
    private CatalogCategory FindCategoryByID(string categoryID, CatalogCategory categoryForCheck)
    {
        if (categoryForCheck.ID == categoryID)
        {
            return categoryForCheck;
        }

        CatalogCategory result = null;

        foreach (CatalogCategory category in categoryForCheck.ChildCategories)
        {
            var foundedCategory = FindCategoryByID(categoryID, category);
            if (foundedCategory != null)
            {
                result = foundedCategory;
                break;
            }
        }

        return result;
    }
}
