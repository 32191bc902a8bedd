/*
 * Downloads and caches the scene object for one 3D model resource, using TriLib. GetPlayable
 * starts the download from the resource URI, or from the first catalog model URL when catalog
 * information exists. It then polls until the materials callback marks the model loaded or an
 * error is flagged. The callbacks keep the imported root inactive until its materials are in. The
 * podium can later replace the cached object with its own wrapper through UpdateCached, and
 * Dispose destroys whatever is cached.
 */
using System.Threading.Tasks;
using UnityEngine;
using TriLibCore;
using TriLibCore.Interfaces;
using Numba.Awaiting;
using UnityEngine.Networking;
 
using LanrolinSDK;
using System;
using System.Security.AccessControl;

public class ModelResource : MediaResource
{
    public event System.Action<float> ProgressProcessEvent;
    public event System.Action<string> ErrorEvent;
    public event System.Action LoadedEvent;

    public bool IsLoaded { get; private set; }

    bool _hasError;



    public override async Task<object> GetPlayable()
    {
        if (CachedPlayable != null)
        {
            return CachedPlayable;
        }

        if (!IsLoaded)
        {
            _hasError = false;
            string uri = URI;

            // Waits for catalog information that is still loading, because it decides which URL is
            // downloaded.
            if (CatalogArmamentInfo == null && IsLoadingArmamentInfo)
            {
                while (IsLoadingArmamentInfo)
                {
                    await Task.Delay(100);
                }
            }

            if (CatalogArmamentInfo != null)
            {
                uri = CatalogArmamentInfo.Models[0].URL;
            }

            var assetLoaderOptions = AssetLoader.CreateDefaultLoaderOptions(false);
            var unityWebRequest = Singleton<LanrolinApplication>.Instance.CloudProvider.ConfigureGetRequestHTTPS(uri);
            try
            {
                await AssetDownloader.LoadModelFromUri(unityWebRequest, OnLoad, OnMaterialsLoad, OnProgress, OnError, null, assetLoaderOptions, null, null);
            }
            catch (Exception ex)
            {
                Debug.LogError("Inner TriLib xception");
                Debug.LogException(ex);
                _hasError = true;
            }
        }

        // The download reports through callbacks, so completion is detected by polling every 30
        // ms. After a failure the result is null, unless an object was cached earlier.
        while (!IsLoaded && !_hasError)
        {
            await Task.Delay(30);
        }

        return CachedPlayable;
    }

    public override void SetSelectStatus(bool value)
    {
        base.SetSelectStatus(value);
        (CachedPlayable as GameObject)?.SetActive(value);
    }

    public void SetProgressForce(float progress)
    {
        ProgressProcessEvent?.Invoke(progress);
    }

    void OnError(IContextualizedError obj)
    {
        Debug.LogError($"An error occurred while loading your Model: {obj.GetInnerException()}");
        _hasError = true;
        ErrorEvent?.Invoke(obj.GetInnerException().Message);
    }

    private void OnProgress(AssetLoaderContext assetLoaderContext, float progress)
    {
        ProgressProcessEvent?.Invoke(progress);
    }

    private void OnLoad(AssetLoaderContext assetLoaderContext)
    {
        // The imported root stays hidden until OnMaterialsLoad, so the model is never shown
        // without its materials.
        assetLoaderContext.RootGameObject.SetActive(false);
    }

    private void OnMaterialsLoad(AssetLoaderContext assetLoaderContext)
    {
        assetLoaderContext.RootGameObject.SetActive(true);
        CachedPlayable = assetLoaderContext.RootGameObject;
        IsLoaded = true;
        LoadedEvent?.Invoke();
    }

    /// <summary>
    /// Stores the podium's wrapper root, which contains the imported model, so that selection and
    /// disposal act on the whole hierarchy.
    /// </summary>
    public void UpdateCached(GameObject updatedGO)
    {
        CachedPlayable = updatedGO;
    }

    /// <summary>
    /// Does nothing when nothing is cached. Otherwise it destroys the cached object and clears
    /// IsLoaded, so the next GetPlayable downloads the model again.
    /// </summary>
    public override void Dispose()
    {
        if (CachedPlayable != null)
        {
            UnityEngine.Object.Destroy((GameObject)CachedPlayable);
            IsLoaded = false;
            base.Dispose();
        }
    }
}
