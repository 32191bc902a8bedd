/*
 * Fetches catalog categories and products through RequestExecuter, using requests built by one
 * shared RequestFabric with a fixed language id and reporting to one shared progress view.
 * GetCategory fetches a category and then each of its child categories, filling
 * category.categories. The two product loaders fill category.products with only those products
 * that have a header, a non-empty content list and at least one Model content item. LoadProducts
 * fetches everything in sequence, while LoadProductsFast starts all product fetches at once and
 * polls until they are done. GetCatalogCategoriesChildElementsType reports which kind of child a
 * category lists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

public static class MirovikCatalogHolder
{
    private static IProgressView _progressView = new SimpleProgressView();
    private const int LANGUAGE_ID = 1;
    /// <summary>
    /// Public and static, so replacing it changes the requests made by every later call.
    /// </summary>
    public static RequestFabric requestFabric = new RequestFabric(LANGUAGE_ID);
    public static async Task<List<CloudEntity.Category>> GetRootCategories()
    {
        RootCatalogResponse catalog = await RequestExecuter.RunApiRequest<RootCatalogResponse>(requestFabric.GetCatalogRequest(), _progressView);

        return catalog.data.catalog;
    }
    public static async Task<CloudEntity.Category> GetCategory(int categoryID)
    {
        CategoryResponse response = await RequestExecuter.RunApiRequest<CategoryResponse>(requestFabric.GetCategoryRequest(categoryID), _progressView);
        CloudEntity.Category category = response.data;
        // A fresh list on each call, so children added by earlier calls are dropped; the children
        // are awaited one at a time, so the list keeps child_categories order.
        category.categories = new List<CloudEntity.Category>();
        foreach (int childCategoryID in category.child_categories)
        {
            CategoryResponse childCategoryResponse = await RequestExecuter.RunApiRequest<CategoryResponse>(requestFabric.GetCategoryRequest(childCategoryID), _progressView);
            category.categories.Add(childCategoryResponse.data);
        }

        return category;
    }
    public static async Task LoadProducts(CloudEntity.Category category)
    {
        category.products = new List<CloudEntity.Product>();
        foreach (int productId in category.child_armaments)
        {
            ProductResponse prodInfo = await RequestExecuter.RunApiRequest<ProductResponse>(requestFabric.GetProductRequest(productId), _progressView);
            // Products without a header or content are skipped before any content request is made.
            if(prodInfo.data.content != null && prodInfo.data.content.Count > 0 && !string.IsNullOrEmpty(prodInfo.data.header))
            {
                bool hasModel = false;
                foreach (int contentId in prodInfo.data.content)
                {
                    ContentResponse contentInfo = await RequestExecuter.RunApiRequest<ContentResponse>(requestFabric.GetContentInfoRequest(contentId), _progressView);
                    // The loop stops at the first Model, so for content [a, b, c] where b is a
                    // Model, two content requests are made.
                    if(contentInfo.data.MediaType == CloudEntity.ContentType.Model)
                    {
                        hasModel = true;
                        break;
                    }
                }

                if (hasModel)
                {
                    category.products.Add(prodInfo.data);
                }
            }
        }
    }
    
    public static async Task LoadProductsFast(CloudEntity.Category category)
    {
        category.products = new List<CloudEntity.Product>();

        // LoadProductInfo fills this list in completion order, not in child_armaments order.
        List<ProductResponse> responses = new List<ProductResponse>();
        // This counts the fetches still outstanding; each LoadProductInfo lowers it once after its
        // response is added.
        int prodCount = category.child_armaments.Count;
        foreach (int productId in category.child_armaments)
        {
            // This call is not awaited: the async void method returns at its first await, so all
            // product requests run at the same time.
            LoadProductInfo(productId);
        }
     
        // Polls every 100 ms until the counter reaches zero; with no armaments the loop is
        // skipped.
        while (prodCount > 0)
        {
            await Task.Delay(100);
        }
        
        foreach (ProductResponse prodInfo in responses)
        {
            if(prodInfo.data.content != null && prodInfo.data.content.Count > 0 && !string.IsNullOrEmpty(prodInfo.data.header))
            {
                bool hasModel = false;
                foreach (int contentId in prodInfo.data.content)
                {
                    ContentResponse contentInfo = await RequestExecuter.RunApiRequest<ContentResponse>(requestFabric.GetContentInfoRequest(contentId), _progressView);
                    if(contentInfo.data.MediaType == CloudEntity.ContentType.Model)
                    {
                        hasModel = true;
                        break;
                    }
                }

                if (hasModel)
                {
                    category.products.Add(prodInfo.data);
                }
            }
        }
        
        // A local function that closes over responses and prodCount; because it is async void,
        // callers cannot await it.
        async void LoadProductInfo(int productId)
        {
            ProductResponse prodInfo = await RequestExecuter.RunApiRequest<ProductResponse>(requestFabric.GetProductRequest(productId), _progressView);
            responses.Add(prodInfo);
            prodCount -= 1;
        }
    }
    
    public static async Task<CloudEntity.Product> GetProduct(int productID)
    {
        ProductResponse response = await RequestExecuter.RunApiRequest<ProductResponse>(requestFabric.GetProductRequest(productID), _progressView);

        return response.data;
    }

    public static CatalogElementType GetCatalogCategoriesChildElementsType(CloudEntity.Category parentCategory)
    {
        if (parentCategory == null)
        {
            return CatalogElementType.NONE;
        }
        // Child categories take priority, so a category with both subcategories and armaments
        // reports Category.
        if(parentCategory.child_categories.Count > 0)
        {
            return CatalogElementType.Category;
        }else if (parentCategory.child_armaments.Count > 0)
        {
            return CatalogElementType.Armament;
        }
        else
        {
            return CatalogElementType.NONE;
        }
    }
}
