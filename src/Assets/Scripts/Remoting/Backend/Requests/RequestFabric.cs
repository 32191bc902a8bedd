/*
 * Builds UnityWebRequest GET requests for the catalog API, adding the access token as the secret
 * query parameter. The static methods need no language. An instance carries one language id, which
 * the catalog, holdings, category, holding and product requests send as lang. Requests are only
 * created here, not sent.
 */
using UnityEngine.Networking;

public class RequestFabric
{
    public static UnityWebRequest GetAvaliableLanguagesRequest()
    {
        return UnityWebRequest.Get(_apiMainURL + "languages/?secret=" + _cloudApiAccesToken);
    }

    public static UnityWebRequest GetFileRequest(string remoteFilePath)
    {
        return UnityWebRequest.Get(remoteFilePath);
    }

    private static string _apiMainURL               = LanrolinApplication.CATALOG_API_LINK;
    private static string _cloudApiAccesToken       = "YOUR_CLOUD_API_TOKEN";
    private string _errorMessage                    = string.Empty;

    private int _languageId                         = -1;

    public RequestFabric()
    {
        // Without an argument the language id is 1, replacing the -1 field initialiser.
        _languageId = 1;
    }

    public RequestFabric(int languageCloudId)
    {
        _languageId = languageCloudId;
    }

    public UnityWebRequest GetCatalogRequest()
    {
        return UnityWebRequest.Get($"{_apiMainURL}getcatalog/?secret={_cloudApiAccesToken}&lang={_languageId}");
    }

    public UnityWebRequest GetHoldingsRequest()
    {
        return UnityWebRequest.Get($"{_apiMainURL}getholdings/?secret={_cloudApiAccesToken}&lang={_languageId}");
    }

    public UnityWebRequest GetCategoryRequest(int categoryId)
    {
        // For example, category 5 with language 2 gives getcategory/?secret=…&id=5&lang=2 appended
        // to the base link.
        return UnityWebRequest.Get($"{_apiMainURL}getcategory/?secret={_cloudApiAccesToken}&id={categoryId}&lang={_languageId}");
    }

    public UnityWebRequest GetHoldingRequest(int holdingId)
    {
        return UnityWebRequest.Get($"{_apiMainURL}getholding/?secret={_cloudApiAccesToken}&id={holdingId}&lang={_languageId}");
    }

    public UnityWebRequest GetProductRequest(int armamentId)
    {
        return UnityWebRequest.Get($"{_apiMainURL}getarmament/?secret={_cloudApiAccesToken}&id={armamentId}&lang={_languageId}");
    }

    public UnityWebRequest GetContentInfoRequest(int contentId)
    {
        // Content info is requested by id only, with no lang parameter.
        return UnityWebRequest.Get($"{_apiMainURL}getcontent/?secret={_cloudApiAccesToken}&id={contentId}");
    }

    public UnityWebRequest GetContentDataRequest(string contentURL)
    {
        // The given URL is used as is, with neither token nor language added.
        return UnityWebRequest.Get(contentURL);
    }
}
