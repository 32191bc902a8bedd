/*
 * Test helper run from the component's context menu. It requests a product by id, then requests
 * each content entry in turn and sorts it into image, video or model lists by media type. The
 * built armament goes to the page with the Finder filter, so back leads to the catalog main page,
 * and the page is then shown.
 */
using static CloudEntity;
using System.Collections.Generic;

using UnityEngine;

public class LanrolinArmamentOpener : MonoBehaviour
{
    public int ArmamentID = -1;
    public ArmamentPage _armamentPage;
    public IProgressView progressHandler;

    [ContextMenu("Open")]
    async public void OpenArmament()
    {
        var requestFabric = new RequestFabric();
        // The id defaults to -1 and is sent as is.
        var actualArmamentResponse = await RequestExecuter.RunApiRequest<ProductResponse>(requestFabric.GetProductRequest(ArmamentID), progressHandler);
        Product productInfo = actualArmamentResponse.data;

        Dictionary<int, ContentData> contents = new Dictionary<int, ContentData>();
        List<CatalogImage> images = new List<CatalogImage>();
        List<CatalogVideo> videos = new List<CatalogVideo>();
        List<CatalogModel> models = new List<CatalogModel>();

        foreach (var contentId in productInfo.content)
        {
            var actualContentResponse = await RequestExecuter.RunApiRequest<ContentResponse>(requestFabric.GetContentInfoRequest(contentId), progressHandler);
            ContentData contentInfo = actualContentResponse.data;
            // A repeated content id makes Dictionary.Add throw and stops the method.
            contents.Add(contentId, contentInfo);
            if (contentInfo.MediaType == ContentType.Image)
            {
                CatalogImage catalogImage = new CatalogImage(contentInfo);
                images.Add(catalogImage);
            }
            else if (contentInfo.MediaType == ContentType.Video)
            {
                CatalogVideo catalogVideo = new CatalogVideo(contentInfo);
                videos.Add(catalogVideo);
            }
            else if (contentInfo.MediaType == ContentType.Model)
            {
                CatalogModel catalogModel = new CatalogModel(contentInfo);
                models.Add(catalogModel);
            }
            else
                Debug.LogError("Uncnown content " + contentInfo.format);
        }

        CatalogArmament armament = new CatalogArmament(productInfo, null, "null", images, videos, models);

        // armamentId is null because Initialize uses the passed armament directly.
        await _armamentPage.Initialize(ApplicationBehaviour.Instance.UI.CatalogView,null,ArmamentSelectFilter.Finder,null,armament);
        _armamentPage.Show();
    }



}
