/*
 * Wraps the cloud REST API for an exhibition client: it signs in, loads the user profile,
 * exhibitions, locations, spots, stands, galleries and contacts, and posts metrics, avatar changes
 * and uploads. Each API URL is LanrolinApplication.CLOUD_API_LINK plus an endpoint and the token
 * held in _cloudApiAccesToken, so a TryInitialize overload has to run before the other queries.
 * GETs go through GetApiRequest, which turns the JSON body into a response object with status,
 * data and message. POSTs go through PostApiRequest, which counts an empty error as success. Query
 * failures leave a server message or fallback text in _errorMessage, and TryInitialize returns it.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class LanrolinCloudProvider : MonoBehaviour
{
	/// <summary>
	/// Filled by TryAuthorization or by the token overload of TryInitialize, then appended to every
	/// API URL. It stays empty until one of those runs.
	/// </summary>
	private string _cloudApiAccesToken = string.Empty;
	/// <summary>
	/// Each failing query overwrites this, so after several failures only the latest text is kept.
	/// </summary>
	private string _errorMessage = string.Empty;
	
    /// <summary>
    /// Null until TryGetProfile succeeds. TryInitialize resets it to null before loading.
    /// </summary>
    private UserProfile _userProfile;
    // exhibitions
    private List<ExhibitionData> _avaliableExhibitions = new List<ExhibitionData>();

    public UserProfile LocalUserProfile
    {
        get
        {
            return _userProfile;
        }
    }

    #region BASE_QUERIES

    /// <summary>
    /// Signs in, then loads profile, exhibitions and contacts in that order. A failed profile or
    /// exhibition load makes the result false but does not skip the later steps. The contacts call
    /// never changes the result. Example: if the profile fails and exhibitions succeed, the result
    /// is (false, profile error), because a success does not clear _errorMessage.
    /// </summary>
    public async Task<(bool result, string message)> TryInitialize(string login, string password)
    {
        _errorMessage = string.Empty;
        _userProfile = null;

        var hasAccess = await TryAuthorization(login, password);
        if (hasAccess)
        {
            if (!await TryGetProfile())
                hasAccess = false;

            if (!await TryGetExhibitions())
                hasAccess = false;

            await UpdateFavoriteUsersList();
        }

        return (hasAccess, _errorMessage);
    }

    /// <summary>
    /// Reuses an existing token instead of signing in, and loads only the profile and contacts.
    /// AvaliableExhibitions keeps whatever it held until TryGetExhibitions is called.
    /// </summary>
    public async Task<(bool result, string message)> TryInitialize(string cloudToken)
    {
        _errorMessage = string.Empty;
        _userProfile = null;
        _cloudApiAccesToken = cloudToken;

        var hasAccess = await TryGetProfile();

        await UpdateFavoriteUsersList();

        return (hasAccess, _errorMessage);
    }
	
    /// <summary>
    /// The cached profile changes before the POST is sent, so the local copy is updated even if the
    /// server rejects it. The POST result is discarded.
    /// </summary>
    public async void UpdateAvatar(string recipeString)
    {
        _userProfile.avatar_data = recipeString;

        var update_form = new WWWForm();
        update_form.AddField("data", recipeString);
        string uri = LanrolinApplication.CLOUD_API_LINK + $"updateavatar/?access-token={_cloudApiAccesToken}";
        await PostApiRequest(uri, update_form);
    }

    /// <summary>
    /// Fire-and-forget: the caller gets no outcome, and failures are only logged by PostApiRequest.
    /// </summary>
    public async void Metric_ExhibitionEnter(int exhibitionID)
    {
        var uri_form = new WWWForm();
        uri_form.AddField("id", exhibitionID);
        string uri = LanrolinApplication.CLOUD_API_LINK + $"visit/?access-token={_cloudApiAccesToken}";
        await PostApiRequest(uri, uri_form);
    }
    
    /// <summary>
    /// Counterpart of Metric_ExhibitionEnter: posts the same id field to the leave endpoint.
    /// </summary>
    public async void Metric_ExhibitionExit(int exhibitionID)
    {
        var uri_form = new WWWForm();
        uri_form.AddField("id", exhibitionID);
        string uri = LanrolinApplication.CLOUD_API_LINK + $"leave/?access-token={_cloudApiAccesToken}";
        await PostApiRequest(uri, uri_form);
    }

    /// <summary>
    /// Login and password are URL-escaped, and null is sent as an empty value. On success the token
    /// is taken from data["token"] and kept for all later queries.
    /// </summary>
    private async Task<bool> TryAuthorization(string login, string password)
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"token/?username={System.Uri.EscapeDataString(login ?? string.Empty)}&password={System.Uri.EscapeDataString(password ?? string.Empty)}";
        var responceData = await GetApiRequest<AuthorizationResponce>(uri);
        if (responceData != null)
        {
            if (responceData.status)
            {
                _cloudApiAccesToken = responceData.data["token"];
                return true;
            }
            else
            {
                // The server's own rejection text, e.g. for wrong credentials, becomes the message
                // TryInitialize returns.
                _errorMessage = responceData.message;
                return false;
            }
        }
        else
        {
            // Reached when GetApiRequest yields null, meaning no response object could be built
            // from the body.
            _errorMessage = "No responce from the server";
            return false;
        }
    }

    /// <summary>
    /// On success the profile is stored and its Initialize is started but not awaited.
    /// CommunicationId is therefore set at once, while HasBunny may still be loading when this
    /// returns true.
    /// </summary>
    private async Task<bool> TryGetProfile()
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"profile/?access-token={_cloudApiAccesToken}";
        var responceData = await GetApiRequest<ProfileResponce>(uri);
        if (responceData != null && responceData.status)
        {
            _userProfile = responceData.data;
            _userProfile.Initialize(_cloudApiAccesToken);
            return true;
        }
        // Uses the server message, or the fallback text when the response or its message is null.
        _errorMessage = responceData?.message ?? "No responce from the server";
        return false;
    }

    /// <summary>
    /// Clears the list first, then fetches each exhibition's details one at a time. The first
    /// failed detail request returns false at once, which leaves the list partly filled and
    /// unsorted.
    /// </summary>
    public async Task<bool> TryGetExhibitions()
    {
        _avaliableExhibitions.Clear();

        string uri = LanrolinApplication.CLOUD_API_LINK + $"exhibitions/?access-token={_cloudApiAccesToken}";
        var responceData = await GetApiRequest<DemoUserExhibitionsResponce>(uri);
        if (responceData != null && responceData.status)
        {
            foreach (var exID in responceData.data)
            {
                var info = await TryGetExhibitionInfo(exID.Id);
                if (info == null)
                    return false;

                _avaliableExhibitions.Add(info);
            }

            // Sorts by ExhibitionType ascending. List.Sort is not stable, so exhibitions of equal
            // type can come out in any order.
            _avaliableExhibitions.Sort((ex1, ex2) =>
            {
                if (ex1.ExhibitionType == ex2.ExhibitionType)
                    return 0;

                else return (ex1.ExhibitionType < ex2.ExhibitionType) ? -1 : 1;
            });

            return true;
        }
        _errorMessage = responceData?.message ?? "No responce from the server";
        return false;
    }

    /// <summary>
    /// Returns the live list, so callers also see later clears and refills made by
    /// TryGetExhibitions.
    /// </summary>
    public List<ExhibitionData> AvaliableExhibitions
    {
        get
        {
            return _avaliableExhibitions;
        }
    }

    /// <summary>
    /// Returns either the exhibition with a null message, or null with a reason. A status-false
    /// reply also sets _errorMessage. A missing reply and a successful reply without data both
    /// report "not found".
    /// </summary>
    public async Task<(ExhibitionData exhibition, string message)> TryInviteToExhibitionByCode(string code)
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"exhibitiondatabycode/?access-token={_cloudApiAccesToken}&code={code}";
        var responceData = await GetApiRequest<ExhibitionInfoResponce>(uri);
        if (responceData != null)
        {
            if (responceData.status)
            {
                if(responceData.data == null)
                    return (null, "Exhibition was not found");

                return (responceData.data, null);
            }
            else
            {
                _errorMessage = responceData.message;
                return (null, _errorMessage);
            }
        }
        return (null, "Exhibition was not found");
    }

    /// <summary>
    /// Returns the exhibition, or null with _errorMessage set. TryGetExhibitions relies on that
    /// null to abort its loop.
    /// </summary>
    public async Task<ExhibitionData> TryGetExhibitionInfo(int id)
    {
        string uri = string.Format("{0}exhibitiondata/?access-token={1}&id={2}", LanrolinApplication.CLOUD_API_LINK,
                                                                                 _cloudApiAccesToken,
                                                                                 id);
        var responceData = await GetApiRequest<ExhibitionInfoResponce>(uri);
        if (responceData != null && responceData.status)
        {
            return responceData.data;
        }
        else
        {
            _errorMessage = responceData?.message ?? "No responce from the server";
            return null;
        }
    }

    /// <summary>
    /// Same pattern as TryGetExhibitionInfo: the data on success, otherwise null plus
    /// _errorMessage.
    /// </summary>
    public async Task<LocationData> TryGetLocationInfo(int locId)
    {
        string uri = string.Format("{0}locationdata/?access-token={1}&id={2}", LanrolinApplication.CLOUD_API_LINK,
                                                                                 _cloudApiAccesToken,
                                                                                 locId);
        var responceData = await GetApiRequest<LocationInfoResponce>(uri);
        if (responceData != null && responceData.status)
        {
            return responceData.data;
        }
        else
        {
            _errorMessage = responceData?.message ?? "No responce from the server";
            return null;
        }
    }

    /// <summary>
    /// Appends spot ids to the caller's list without clearing it. On failure the list is left
    /// unchanged and false is returned.
    /// </summary>
    public async Task<bool> TryGetSpotsList(int locId, List<int> foundedSpots)
    {
        string uri = string.Format("{0}locationspots/?access-token={1}&id={2}", LanrolinApplication.CLOUD_API_LINK,
                                                                                 _cloudApiAccesToken,
                                                                                 locId);
        var responceData = await GetApiRequest<LocationSpotsResponce>(uri);
        if (responceData != null && responceData.status)
        {
            foreach (var spotID in responceData.data)
            {
                foundedSpots.Add(spotID.id);
            }
            return true;
        }
        else
        {
            _errorMessage = responceData?.message ?? "No responce from the server";
            return false;
        }
    }

    /// <summary>
    /// Returns the spot data, or null with _errorMessage set.
    /// </summary>
    public async Task<SpotData> TryGetSpotData(int spotId)
    {
        string uri = string.Format("{0}spotdata/?access-token={1}&id={2}", LanrolinApplication.CLOUD_API_LINK,
                                                                                 _cloudApiAccesToken,
                                                                                 spotId);
        var responceData = await GetApiRequest<SpotDataResponce>(uri);
        if (responceData != null && responceData.status)
        {
            return responceData.data;
        }
        else
        {
            _errorMessage = responceData?.message ?? "No responce from the server";
            return null;
        }
    }

    /// <summary>
    /// Appends to the caller's list like TryGetSpotsList, so calling it twice for the same spot
    /// duplicates entries.
    /// </summary>
    public async Task<bool> TryGetStandsList(int spot, List<StandData> foundedStands)
    {
        string uri = string.Format("{0}spotstands/?access-token={1}&id={2}", LanrolinApplication.CLOUD_API_LINK,
                                                                                 _cloudApiAccesToken,
                                                                                 spot);
        var responceData = await GetApiRequest<SpotStandsResponce>(uri);
        if (responceData != null && responceData.status)
        {
            foundedStands.AddRange(responceData.data);
            return true;
        }
        else
        {
            _errorMessage = responceData?.message ?? "No responce from the server";
            return false;
        }
    }

    /// <summary>
    /// Returns the stand data, or null with _errorMessage set.
    /// </summary>
    public async Task<StandData> TryGetStandData(int standId)
    {
        string uri = string.Format("{0}standdata/?access-token={1}&id={2}", LanrolinApplication.CLOUD_API_LINK,
                                                                                 _cloudApiAccesToken,
                                                                                 standId);
        var responceData = await GetApiRequest<StandDataResponce>(uri);
        if (responceData != null && responceData.status)
        {
            return responceData.data;
        }
        else
        {
            _errorMessage = responceData?.message ?? "No responce from the server";
            return null;
        }
    }

    /// <summary>
    /// On failure this returns an empty list and leaves _errorMessage untouched, so an empty result
    /// cannot be told apart from a failed request. TryGetMediaObjects, TryGetPodiums and
    /// TryGetPodiumObjects follow the same rule.
    /// </summary>
    public async Task<List<MediaGalery2D>> TryGetMediaGaleries(int standId)
    {
         string uri = string.Format("{0}standgallerylist/?access-token={1}&id={2}", LanrolinApplication.CLOUD_API_LINK,
                                                                                 _cloudApiAccesToken,
                                                                                 standId);
        var responceData = await GetApiRequest<MediaGaleryListResponce>(uri);
        if (responceData != null && responceData.status)
        {
            return responceData.data;
        }
        else
        {
            return new List<MediaGalery2D>();
        }
    }

    public async Task<List<MediaObject2D>> TryGetMediaObjects(int galeryId)
    {
        string uri = string.Format("{0}standgallery/?access-token={1}&id={2}", LanrolinApplication.CLOUD_API_LINK,
                                                                                 _cloudApiAccesToken,
                                                                                 galeryId);
        var responceData = await GetApiRequest<MediaGaleryDataResponce>(uri);
        if (responceData != null && responceData.status)
        {
            return responceData.data;
        }
        else
        {
            return new List<MediaObject2D>();
        }
    }

    public async Task<List<MediaGalery3D>> TryGetPodiums(int standId)
    {
        string uri = string.Format("{0}standpodiumlist/?access-token={1}&id={2}", LanrolinApplication.CLOUD_API_LINK,
                                                                                 _cloudApiAccesToken,
                                                                                 standId);
        var responceData = await GetApiRequest<PodiumsListResponce>(uri);
        if (responceData != null && responceData.status)
        {
            return responceData.data;
        }
        else
        {
            return new List<MediaGalery3D>();
        }
    }

    public async Task<List<MediaObject3D>> TryGetPodiumObjects(int podiumId)
    {
        string uri = string.Format("{0}standpodium/?access-token={1}&id={2}", LanrolinApplication.CLOUD_API_LINK,
                                                                                 _cloudApiAccesToken,
                                                                                 podiumId);
        var responceData = await GetApiRequest<PodiumDataResponce>(uri);
        if (responceData != null && responceData.status)
        {
            return responceData.data;
        }
        else
        {
            return new List<MediaObject3D>();
        }
    }
    #endregion

    /// <summary>
    /// UpdateFavoriteUsersList replaces the whole list on success. The field is public and
    /// writable, so other code can swap it as well.
    /// </summary>
    public List<FavoriteUser> FavoriteUsers = new List<FavoriteUser>();

    /// <summary>
    /// Returns the refreshed list, or the previous list when the request fails or reports status
    /// false.
    /// </summary>
    public async Task<List<FavoriteUser>> UpdateFavoriteUsersList()
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"usercontacts/?access-token={_cloudApiAccesToken}";
        var responceData = await GetApiRequest<FavoriteUsersResponce>(uri);
        if (responceData != null && responceData.status)
        {
            FavoriteUsers = responceData.data;
        }
        return FavoriteUsers;
    }

    /// <summary>
    /// The POST result is discarded and FavoriteUsers is not refreshed, so the new contact appears
    /// only after UpdateFavoriteUsersList runs.
    /// </summary>
    public async Task AddUserToFavorite(string id, string label, string comment = "")
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"addusercontact/?access-token={_cloudApiAccesToken}";

        var requestData = new WWWForm();
        requestData.AddField("user_id", id);
        requestData.AddField("label", label);
        requestData.AddField("comment", comment);

        await PostApiRequest(uri, requestData);
    }

    /// <summary>
    /// Reads the whole file into memory and sends it as multipart form data. Only the extension is
    /// given as the upload's file name, e.g. "C:/a/b.png" sends ".png". progress receives values
    /// from 0 to 100, and onCompleted receives the request error, which is null or empty on
    /// success.
    /// </summary>
    public async Task TryUploadFile(string fileLocalPath, string type, int standId, int slot, string resourceName = "", string resourceDescription = "", System.Action<float> progress = null, System.Action<string> onCompleted = null)
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"pushcontent/?access-token={_cloudApiAccesToken}";

        byte[] fileData = File.ReadAllBytes(fileLocalPath);

        WWWForm updatePackageForm = new WWWForm();

        var ext = Path.GetExtension(fileLocalPath);
        updatePackageForm.AddBinaryData("file", fileData, ext);
        updatePackageForm.AddField("type", type);
        updatePackageForm.AddField("stand_id", standId);
        updatePackageForm.AddField("slot", slot);
        updatePackageForm.AddField("name", resourceName);
        updatePackageForm.AddField("description", resourceDescription);

        await PostApiRequest(uri, updatePackageForm, progress, onCompleted);
    }

    /// <summary>
    /// Sends no bytes and instead links the slot to an existing entry through catalog_id. The other
    /// fields are the same as in the file overload.
    /// </summary>
    public async Task TryUploadFile(int dBID, string type, int standId, int slot,string header, string resourceDescription, System.Action<float> progress, System.Action<string> onCompleted)
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"pushcontent/?access-token={_cloudApiAccesToken}";
        WWWForm updatePackageForm = new WWWForm();
        updatePackageForm.AddField("type", type);
        updatePackageForm.AddField("stand_id", standId);
        updatePackageForm.AddField("slot", slot);
        updatePackageForm.AddField("name", header);
        updatePackageForm.AddField("description", resourceDescription);
        updatePackageForm.AddField("catalog_id", dBID);

        await PostApiRequest(uri, updatePackageForm, progress, onCompleted);
    }

    /// <summary>
    /// Adds the item with uid "rabbit". HasBunny searches for the same uid, so the two strings must
    /// stay equal.
    /// </summary>
    public async void PickUpBunny()
    {
        var requestData = new WWWForm();
        requestData.AddField("uid", "rabbit");
        string uri = LanrolinApplication.CLOUD_API_LINK + $"pickitem/?access-token={_cloudApiAccesToken}";
        await PostApiRequest(uri, requestData);
    }

    /// <summary>
    /// True only when the inventory request succeeds and contains an item with uid "rabbit". Any
    /// failure reads as false.
    /// </summary>
    public async Task<bool> HasBunny()
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"inventory/?access-token={_cloudApiAccesToken}";
        var responceData = await GetApiRequest<InventoryResponce>(uri);
        if (responceData != null && responceData.status)
        {
            if (responceData.data.Count > 0)
            {
                var bunny = responceData.data.Find(item => item.uid == "rabbit");
                if (bunny != null)
                {
                    return true;
                }
                return false;
            }
           return false;
        }
        return false;
    }

    /// <summary>
    /// Returns an unsent request with the public-key certificate check attached. The caller must
    /// send it and dispose of it.
    /// </summary>
    public UnityWebRequest ConfigureGetRequestHTTPS(string uri)
    {
        var webRequest = UnityWebRequest.Get(uri);
        webRequest.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
        return webRequest;
    }

    /// <summary>
    /// Same as ConfigureGetRequestHTTPS but without a certificate handler, so the platform's
    /// default validation applies.
    /// </summary>
    public UnityWebRequest GetRequestHTTP(string uri)
    {
        return UnityWebRequest.Get(uri);
    }


    /// <summary>
    /// Sends a GET with the certificate check and logs the URL part before '?' together with the
    /// body. It then deserializes the body into T. A deserialization exception is logged and gives
    /// null, and every caller treats null as no response.
    /// </summary>
    async Task<T> GetApiRequest<T>(string uri) where T : class
    {
        using (var webRequest = UnityWebRequest.Get(uri))
        {
            webRequest.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
            await webRequest.SendWebRequest();
            Debug.Log(uri.Split('?')[0] + " \n" + webRequest.downloadHandler.text);
            T result = default(T);
            try
            {
                result = JsonConvert.DeserializeObject<T>(webRequest.downloadHandler.text);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
            
            webRequest.Dispose();
            return result;
        }
    }

    /// <summary>
    /// Without a progress handler the request is simply awaited. With one, the request is started
    /// without awaiting and polled every 15 ms, and upload progress is passed as a percentage, e.g.
    /// 0.42 becomes 42. Success means an empty error string, and onCompleted receives that error
    /// before the result is returned.
    /// </summary>
    async Task<bool> PostApiRequest(string uri, WWWForm form, System.Action<float> progressHandler = null, System.Action<string> onCompleted = null)
    {
        using (var webRequest = UnityWebRequest.Post(uri, form))
        {
            webRequest.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
            if (progressHandler != null)
            {
                webRequest.SendWebRequest();

                while (!webRequest.isDone)
                {
                    progressHandler(webRequest.uploadProgress * 100);
                    await Task.Delay(15);
                }
            }
            else
            {
                await webRequest.SendWebRequest();
            }
            
            Debug.Log("VCP_PostApiRequest: "+webRequest.downloadHandler.text);
            
            bool result = false;
            if (string.IsNullOrEmpty(webRequest.error))
                result = true;

            onCompleted?.Invoke(webRequest.error);
            webRequest.Dispose();
            return result;
        }
    }
    
    /// <summary>
    /// Calls a fixed host instead of CLOUD_API_LINK, sends no access token, and only logs the
    /// response code.
    /// </summary>
    public async Task ReloadSIP()
    {
        string uri = "https://develop.expo-host.example/admin/site/testreloadsip";
            
        using (var webRequest = UnityWebRequest.Get(uri))
        {
            webRequest.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
            await webRequest.SendWebRequest();
            Debug.Log("SIP BASE RELOAD: "+webRequest.responseCode +"\n" + uri);
        }
    }
    
    public async Task AddUserToConferenceRoom(string accountId, string roomId, bool isModerator)
    {
        // isModerator is sent as lowercase "true" or "false". Like ReloadSIP, this goes to a fixed
        // host without the access token.
        string uri = $"https://develop.expo-host.example/admin/site/testaddaccounttogroup/?account_id={accountId}&group_id={roomId}&is_moder={isModerator.ToString().ToLower()}";
            
        using (var webRequest = UnityWebRequest.Get(uri))
        {
            webRequest.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
            await webRequest.SendWebRequest();
            Debug.Log("ADD USER "+accountId + " TO CONFERENCE " + roomId + ": "+webRequest.responseCode +"\n" + uri);
        }
    }
}

/// <summary>
/// Accepts a server certificate only when its public key, read as the hex string from
/// GetPublicKeyString, equals PUB_KEY, ignoring case.
/// </summary>
class AcceptAllCertificatesSignedWithASpecificPublicKey : CertificateHandler
{
    private static string PUB_KEY = "3082010a0282010100c09b71104640326d9e88d31a7bbb977006e2da22966adce5f96d97011415c9e349a238b4634c88cd1c0b3385df8a9e1d019c06d9de6f52480a80aae15553b6008e4d5d33c084b0f2c0ebc8d18a54a3c143c93b5754a27822a90c9d6212b0bce6a27ebd567ea2f98195b9856f81bfb53e1f274818e4ca011d8b3cf2e72e958c3faab73682f724272a451c8df5d977d92cadca6f3ddc20b1b605e987bd1997da51ac8dbc59945f1f67aae98e0cce013b4bbd6db38c62dd75171f197f0b57929f678cb47e2f734700b766b75e44f3ac186ab8583d39a7019bb8aba4aab8a6bd84d7fdc08d2a1dc987e198a8932972297a98984950d0235cabcffbf00264ad1bea890203010001";

    protected override bool ValidateCertificate(byte[] certificateData)
    {
        try
        {
            var cert = new X509Certificate2(certificateData);
            string pk = cert.GetPublicKeyString();

            return string.Equals(pk, PUB_KEY, System.StringComparison.OrdinalIgnoreCase);
        }
        catch (System.Exception)
        {
            // Unparsable certificate data rejects the connection instead of letting the exception
            // escape the handler.
            return false;
        }
    }
}
