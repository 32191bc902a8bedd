using UnityEngine;
using UnityEngine.Networking;

using System.Threading.Tasks;
using System.IO;

using TriLibCore;
using TriLibCore.Interfaces;

/// <summary>
/// One downloadable 3D model. URL starts as the remote address and becomes the local cache path
/// once RestoreFromRemote has saved the file.
/// </summary>
public class CatalogModel
{
    public string URL { get; private set; }
    public int Size { get => _sizeBytes; }

    private int _sizeBytes = 0;

    private string _url = string.Empty;
    private string _idInCache = string.Empty;

    private bool _hasError;

    public CatalogModel(CloudEntity.ContentData contentData)
    {
        _url = contentData.url;
        URL = _url;
        _sizeBytes = contentData.size;
        // The cache key is the last segment of the URL, so two URLs ending in the same file name
        // share one cache file.
        _idInCache = Path.GetFileName(_url) ?? "";
    }
    public CatalogModel(string url)
    {
        _url = url;
        URL = _url;
        _idInCache = Path.GetFileName(_url) ?? "";
    }

    public async Task RestoreFromRemote(IProgressView progressHandler)
    {
        if (AlliveInCache())
        {
            await RestoreFromCache();
            return;
        }

        //Если файла нет в кеше - то скачает в него если надо
        UnityWebRequest modelWebRequest = RequestFabric.GetFileRequest(_url);
        progressHandler.SetProgressObjectName("Model:\n" + _idInCache);
        byte[] binary = await RequestExecuter.RunGetFile(modelWebRequest, progressHandler);
        if (binary != null)
        {
            var filepath = Path.Combine(Catalog.Cache_ModelsDirectoryPath, _idInCache);
            File.WriteAllBytes(filepath, binary);
            // From here on, loading reads the saved file rather than the network.
            URL = filepath;
        }
    }

    public async Task RestoreFromCache()
    {
    }

    /// <summary>
    /// True only if a file named after the URL's last segment exists in the models cache directory.
    /// </summary>
    public bool AlliveInCache() => File.Exists(Path.Combine(Catalog.Cache_ModelsDirectoryPath, _idInCache));
   
    /// <summary>
    /// Returns a wrapper at the parent's origin holding the pivot-corrected model and a light, or
    /// null if loading failed.
    /// </summary>
    public async Task<GameObject> InstantiateModel(Transform parent)
    {
        //Сохраняем оригинальный объект
        var rawGo = await LoadRawModel();
        if (rawGo == null)
            return null;

        //Возвращаем его пивот в логичную точку, чтобы нормально работать с его родительской оберткой
        var modelSnapHolder = CorrectPivotAndScale(rawGo, out var size);

        //Обертка
        var wrappedGo = new GameObject("WrappedModel");
        wrappedGo.transform.parent = parent;
        wrappedGo.transform.localPosition = Vector3.zero;
        wrappedGo.transform.localRotation = Quaternion.identity;
        
        //Родительский объект модели
        modelSnapHolder.name = _idInCache;
        modelSnapHolder.transform.parent = wrappedGo.transform;
        modelSnapHolder.transform.localPosition = Vector3.zero;
        modelSnapHolder.transform.localRotation = Quaternion.identity;

        //Добавленяем освещение, модель в любом случае будет стоять на полу, что бы услать любые трудности с освещением позиционируем ее перед источником света
        GameObject.Instantiate(Resources.Load("ModelLight"), wrappedGo.transform, false);
        
        return wrappedGo;
    }

    private async Task<GameObject> LoadRawModel()
    {
        GameObject rawGo = null;

        //Загружаем из кеша или грузим через URL
        if (AlliveInCache())
        {
            AssetLoader.CreateDefaultLoaderOptions(false);
            // rawGo is set only by the second callback, which fires after OnLoad has hidden the
            // root object.
            AssetLoader.LoadModelFromFile(URL, OnLoad, assetLoaderContext => { rawGo = assetLoaderContext.RootGameObject; }, OnProgress, OnError);
        }
        else
        {
            AssetLoader.CreateDefaultLoaderOptions(false);
            await AssetDownloader.LoadModelFromUri(AssetDownloader.CreateWebRequest(URL), OnLoad, assetLoaderContext => { rawGo = assetLoaderContext.RootGameObject; }, OnProgress, OnError);
        }

        //Жду прогрузки обьекта
        while (rawGo == null && !_hasError)
            await Task.Delay(100);

        //Отображаем
        if(rawGo != null)
            rawGo.SetActive(true);

        return rawGo;
    }

    /// <summary>
    /// Для того что бы компенсировать потенциально багнутые модели в 3д редакторах за счет смещения и скейла самой моделии
    /// мы должны определить ее границы и подогнать её пивот в логичное положение, 
    /// потом завернуть ее в обьект который так же смещен в некую нулевую точку, 
    /// что бы в дальнейшим работать с ней в удобном формате, как с целым обьектом
    /// </summary>
    private GameObject CorrectPivotAndScale(GameObject go, out Vector3 size)
    {
        // Target box of 20×10×20. The model's largest dimension is scaled to 80% of the box along
        // that axis. For example, a model 5 wide on X gets scale 20/5*0.8 = 3.2, making it 16
        // wide.
        var newPivotOfSnappedGO = new Vector3(20f, 10f, 20f);

        //Определяем bounds модели
        var boundsOfGo = go.GetComponentsInChildren<MeshRenderer>(true).EncapsulatedBounds();

        //Смещаем пивот обьекта в нужную точку
        var centreOfGoBottom = go.transform.InverseTransformPoint(boundsOfGo.center - new Vector3(0, boundsOfGo.extents.y, 0));

        //Вешаем нулевой обьект на модель в точке с новых пивотом
        var pivotHolder = new GameObject("Model");
        pivotHolder.transform.parent = go.transform;
        // As a child, the holder moves with the model when it is scaled below, so it stays at the
        // scaled bottom centre.
        pivotHolder.transform.localPosition = centreOfGoBottom;

        var rollX = boundsOfGo.extents.x * 2;
        var rollY = boundsOfGo.extents.y * 2;
        var rollZ = boundsOfGo.extents.z * 2;

        //Определяем самую массивную ось нашего обьекта
        var biggestExtentsAxis = SnapAxis.X;
        var biggestExtentsMagnitude = rollX;

        if (rollY > biggestExtentsMagnitude)
        {
            biggestExtentsMagnitude = rollY;
            biggestExtentsAxis = SnapAxis.Y;
        }
        if (rollZ > biggestExtentsMagnitude)
        {
            biggestExtentsMagnitude = rollZ;
            biggestExtentsAxis = SnapAxis.Z;
        }

        //Определяем коэфф. скейла по самой массивной оси
        float magnitudeScale = 1;
        switch (biggestExtentsAxis)
        {
            case SnapAxis.X: magnitudeScale = (newPivotOfSnappedGO.x / rollX) * 0.8f; break;
            case SnapAxis.Y: magnitudeScale = (newPivotOfSnappedGO.y / rollY) * 0.8f; break;
            case SnapAxis.Z: magnitudeScale = (newPivotOfSnappedGO.z / rollZ) * 0.8f; break;
        }

        go.transform.localScale = Vector3.one * magnitudeScale;

        // The holder is detached as a root with unit scale, then the model is placed under it.
        // World positions are kept, so the holder's origin sits at the model's bottom centre.
        pivotHolder.transform.parent = null;
        pivotHolder.transform.localScale = Vector3.one;

        go.transform.parent = pivotHolder.transform;

        // Size is in scaled units, matching what is seen in the scene.
        size = new Vector3(rollX, rollY, rollZ) * magnitudeScale;

        return pivotHolder;
    }

    /// <summary>
    /// Setting the flag ends the wait loop in LoadRawModel.
    /// </summary>
    private void OnError(IContextualizedError obj)
    {
        Debug.LogError($"An error occurred while loading your Model: " + obj.GetInnerException().Message);
        _hasError = true;
    }

    private void OnProgress(AssetLoaderContext assetLoaderContext, float progress) { }

    private void OnLoad(AssetLoaderContext assetLoaderContext)
    {
        // Stays hidden until LoadRawModel has the root and activates it.
        assetLoaderContext.RootGameObject.SetActive(false);
    }
}
