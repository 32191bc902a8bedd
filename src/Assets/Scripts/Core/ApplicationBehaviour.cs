/*
 * Runs one scene's application flow as a single instance reached through the static Instance. On
 * start it waits for network access, then either loads the cached catalog or downloads it and
 * reloads the scene. It also keeps the chosen catalog language in PlayerPrefs, routes QR scans to
 * the UI and shows one catalog model at a time. Model display switches between a plain 3D scene
 * and AR mode. ShowModel must run before SwitchShowingModelModeTo, because the mode switch uses
 * the model that ShowModel creates.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ApplicationBehaviour : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other objects can use it only once this object has woken.
    /// </summary>
    public static ApplicationBehaviour Instance;
    [SerializeField] private GameObject _arSessionOrigin;
    [SerializeField] private ApplicationUI _ui;
    [SerializeField] private GameObject _model3DScene;
    [SerializeField] private Material _arBackgroundMaterial;

    /// <summary>
    /// Holds the one model being shown, which ShowModel sets and StopShowModel destroys and clears.
    /// </summary>
    private GameObject _curentModel;
    private string _curentModelArmamentName;

    private Catalog _catalog;

    public ApplicationUI UI => _ui;
    public string CurentModelArmamentName => _curentModelArmamentName;
    public ShowingModelMode CurrentShowingModelMode { get; private set; }
    public Catalog Catalog => _catalog;
    public CatalogLanguage ActiveLanguage { get; private set; }
    public GameObject ArSessionOriginObject => _arSessionOrigin;
    
    /// <summary>
    /// Handle to the running AR placement coroutine; it is null when no placement is in progress.
    /// </summary>
    private Coroutine _findPlaceRoutine = null;
    private GameObject _placer = null;
    private void Awake()
    {
        Instance = this;
    }

    private async void Start()
    {
        // Waits for network access before doing anything else, checking every 0.1 seconds of real
        // time so that a changed time scale has no effect.
        if (Application.internetReachability == NetworkReachability.NotReachable || Application.internetReachability == NetworkReachability.Unknown)
        {
            while (true)
            {
                await new WaitForSecondsRealtime(0.1f);
                if (Application.internetReachability != NetworkReachability.NotReachable && Application.internetReachability != NetworkReachability.Unknown)
                {
                    break;
                }
            }
        }
        UI.ProgressHolder.Show();
        
        if (Catalog.HasCached())
        {
            // A language id is needed before the catalog exists, so the stored id is used here, or
            // 1 if none is stored.
            _catalog = await Catalog.GetCached(GetLastSelectedLanguageId());
            LoadLastSelectedLanguage();
        }
        else
        {
            // After the download the scene is reloaded and this method returns, so UI setup
            // happens only when Start runs again in the new scene.
            await Catalog.GetRemote(UI.ProgressHolder);
            ReloadApplication();
            return;
        }
        
        UI.Initialize();
        UI.ProgressHolder.Hide();
    }

    public void OnLanguageChanged(string langName)
    {
        SetLanguageByName(langName);
        ReloadApplication();
    }

    public void UpdateCatalog()
    {
        Catalog.ClearCache();
        ReloadApplication();
    }

    public async Task ReloadApplication()
    {
        // Reloading scene 0 runs Awake and Start again on the new scene objects.
        await SceneManager.LoadSceneAsync(0);
    }

    private int GetLastSelectedLanguageId()
    {
        if (PlayerPrefs.HasKey("CatalogLanguage"))
        {
            return PlayerPrefs.GetInt("CatalogLanguage");
        }
        else
        {
            return 1;
        }
    }
    private void LoadLastSelectedLanguage()
    {
        if (PlayerPrefs.HasKey("CatalogLanguage"))
        {
            int languageKey = PlayerPrefs.GetInt("CatalogLanguage");
            // If the stored key is missing from the catalog, for example stored 3 while the
            // catalog has keys 1 and 2, the first supported language is used instead.
            // SetLanguageByName then overwrites the stored key with that language's key.
            CatalogLanguage lang = _catalog.SupportedLanguages.Find(l => l.Key == languageKey);
            if(lang == null)
            {
                SetLanguageByName(_catalog.SupportedLanguages[0].Name);
            }
            else
            {
                SetLanguageByName(lang.Name);
            }
        }
        else
        {
            SetLanguageByName(_catalog.SupportedLanguages[0].Name);
        }
    }
    public void SetLanguageByName(string langName)
    {
        // langName must match a supported language, otherwise ActiveLanguage is null and reading
        // its Key throws.
        ActiveLanguage = _catalog.SupportedLanguages.Find(cl => cl.Name == langName);
        PlayerPrefs.SetInt("CatalogLanguage", ActiveLanguage.Key);
        PlayerPrefs.Save();
    }

    public void OnQRScanned(QRScanningMode scanMode, string text)
    {
        if(scanMode == QRScanningMode.Armament)
        {
            UI.OpenCatalog();
        }
        else if(scanMode == QRScanningMode.NavigationAR)
        {
            UI.StartNavigation();
        }
    }

    public async void ShowModelFromResources(string modelName, string armamentName, bool fromLectoriy = false)
    {
    }

    public async void ShowModel(CatalogModel model, string armamentName, bool fromLectoriy = false)
    {
        _curentModelArmamentName = armamentName;
        UI.CatalogView.Hide();
        _model3DScene.SetActive(true);
        _curentModel = await model.InstantiateModel(_model3DScene.transform);
    }

    public void SwitchShowingModelModeTo(ShowingModelMode mode)
    {
        // Asking for the mode already active does nothing, so the model is not reset twice.
        if (CurrentShowingModelMode == mode)
        {
            return;
        }
        
        if (mode == ShowingModelMode.Simple)
        {
            if (_findPlaceRoutine != null)
            {
                StopCoroutine(_findPlaceRoutine);
                _findPlaceRoutine = null;
            }
             
            _model3DScene.SetActive(true);
            _curentModel.SetActive(true);
            _curentModel.transform.localScale = Vector3.one;
            _curentModel.transform.SetParent(_model3DScene.transform);
            _curentModel.transform.localPosition = Vector3.zero;
            CurrentShowingModelMode = ShowingModelMode.Simple;
            SetActiveAR(value: false);
        }
        else if (mode == ShowingModelMode.AR)
        {
            // In AR mode the camera is reset to its local origin. The model is hidden, detached
            // from the scene, moved to 9999 on each axis and scaled to 0.1 until the placement
            // coroutine runs.
            Camera.main.transform.localPosition = Vector3.zero;
            Camera.main.transform.localRotation = Quaternion.identity;
            _model3DScene.SetActive(false);
            _curentModel.SetActive(false);
            _curentModel.transform.SetParent(null);
            _curentModel.transform.position = Vector3.one * 9999;
            _curentModel.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            CurrentShowingModelMode = ShowingModelMode.AR;
            
            SetActiveAR(value: true);
            _findPlaceRoutine = StartCoroutine(WaitSurfaceAndPlaceModel());
        }
    }

    [ContextMenu("CloseModel")]
    public void StopShowModel(bool fromLectoriy = false)
    {
        if (_findPlaceRoutine != null)
        {
            StopCoroutine(_findPlaceRoutine);
            _findPlaceRoutine = null;
            // The placer is destroyed only when a placement coroutine was still running.
            if (_placer != null)
            {
                Destroy(_placer);
                _placer = null;
            }
        }
        Camera.main.transform.localPosition = Vector3.zero;
        Camera.main.transform.localRotation = Quaternion.identity;
        _model3DScene.SetActive(false);
        if (_curentModel != null)
        {
            _curentModel.SetActive(false);
            Destroy(_curentModel);
            _curentModel = null;
        }

        SetActiveAR(false);
        CurrentShowingModelMode = ShowingModelMode.Simple;
        // fromLectoriy set to true skips the return to the catalog and the portrait request.
        if (fromLectoriy == false)
        {
            UI.OpenCatalog();
            if (UI.CatalogView.Quamedor)
            {
                UI.CatalogView.ShowManufacturer("Manufacturer_39465fce61a7592b9e22c06307843e95");
            }
            else
            {
                UI.CatalogView.ForceBackToLastArmament();
            }
            SetScreenOrientation(ScreenOrientation.Portrait);
        }
    }
    public void FindArmaments(string request)
    {
        _ui.CatalogView.ShowArmamentVariantsBySearchRequest(request);
    }
    public void SetActiveAR(bool value, bool fromLectoriy = false)
    {
    }
    public void SetScreenOrientation(ScreenOrientation orientation)
    {
        Screen.orientation = ScreenOrientation.AutoRotation;
    }
    
    private IEnumerator WaitSurfaceAndPlaceModel()
    {
        yield return new WaitForSeconds(0.1f);
        // Clears the handle when the routine ends, so later calls do not try to stop a coroutine
        // that has already finished.
        _findPlaceRoutine = null;
    }
}
