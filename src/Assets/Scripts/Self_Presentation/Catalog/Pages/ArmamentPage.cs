/*
 * Fills a catalog page for one armament item. Initialize resolves the item, downloads missing
 * photos, writes its texts and builds characteristic rows. It then hands media to the gallery and
 * wires the back button according to the filter that led to the page. Two tab buttons switch
 * between the left and right panels. The rows container stays transparent while it is rebuilt.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ArmamentPage : UICanvasResizableWindow
{
    [SerializeField] IProgressView _progressHolder;
    [SerializeField] RectTransform _pageScrollContent;

    [Header("Header")]
    [SerializeField] private Button _backButton;
    [SerializeField] private Button _navigateButton;
    
    [SerializeField] private Text _nameTextField;
    [SerializeField] private Text _fullNameField;
    [SerializeField] private Text _manufacturerNameField;
    
    [Header("Galery")]
    [SerializeField] Galery _galery;

    [SerializeField] GameObject _showModelContainer;
    [SerializeField] private Button _showModelButton;
    [SerializeField] private Button _fullScreenButton;

    [Header("Twix")]
    [SerializeField] Image _twixLeftButtonImage;
    [SerializeField] Image _twixRightButtonImage;
    [SerializeField] GameObject _twixLeftContent;
    [SerializeField] GameObject _twixRightContent;
    [SerializeField] Text _twixfullNamenField;
    [SerializeField] Text _twixshortDescriptionField;
    [SerializeField] Text _twixfullDescriptionField;
    [SerializeField] RectTransform _twixTthRowsContainer;
    [SerializeField] CatalogRow _twixTthRowPrefab;

    public async Task Initialize(CatalogView catalogUI, string armamentId, ArmamentSelectFilter filter, UnityAction lectoriyCallback = null, CatalogArmament catalogArmament = null)
    {
        // Any progress view set in the inspector is replaced here, so download progress only
        // reaches the log-based view.
        _progressHolder = new SimpleProgressView();
        await new WaitForEndOfFrame();

        SetActiveExtensionsButtons(true);


        CanvasGroup twixRowsContainerGroup = _twixTthRowsContainer.GetComponent<CanvasGroup>();
        twixRowsContainerGroup.alpha = 0f;

        // A passed-in armament wins. The id is looked up only when none is given, so armamentId
        // may then be null.
        var armament = catalogArmament;

        if (armament == null)
        {
            armament = ApplicationBehaviour.Instance.Catalog.GetArmament(armamentId);
        }


        // Only photos without loaded binary data count. Two such photos of sizes 100 and 0 sum to
        // 100 and trigger the download, while a total of 0 skips it.
        var photosForDownload = armament.Photos.Where(photo => photo.Binary == null).ToList();
        float downloadSize = 0;
        photosForDownload.ForEach(photo => downloadSize += photo.Size);
        if (downloadSize > 0)
            await armament.RestoreMedia(_progressHolder);

        _nameTextField.text = armament.Header;

        // Clearing first keeps listeners from earlier Initialize calls on the same page from
        // stacking up.
        _backButton.onClick.RemoveAllListeners(); // очистка поведения кнопки 
        _backButton.onClick.AddListener(_galery.StopPlayingVideo); // остановить проигрыш видео
        _backButton.onClick.AddListener(_galery.UnloadResources); // очистить ресурсы из памяти

        _navigateButton.onClick.RemoveAllListeners();
        _navigateButton.onClick.AddListener(_galery.StopPlayingVideo);
        _navigateButton.onClick.AddListener(_galery.UnloadResources);
        _navigateButton.onClick.AddListener(() => { ApplicationBehaviour.Instance.UI.StartNavigation(); });

        _showModelButton.onClick.RemoveAllListeners();
        // The lambda captures this armament and opens its first model, so it needs at least one
        // model when clicked.
        _showModelButton.onClick.AddListener(() => { ApplicationBehaviour.Instance.ShowModel(armament.Models[0], armament.Header); });

        _fullNameField.text = armament.Name;
        _manufacturerNameField.text = "";

        _twixfullNamenField.text = armament.Name; 
        _twixshortDescriptionField.text = armament.ShortDescription;
        _twixfullDescriptionField.text = armament.FullDescription;

        ClearTthContainer();
        // Each line becomes one row split at colons. "Caliber:7.62" gives a name and a value, a
        // line without a colon gets an empty value, and with more colons only the first two parts
        // show.
        foreach (var tth in armament.TTH.Split(new string[] { Environment.NewLine }, StringSplitOptions.None))
        {
            var columns = tth.Split(':');
            var tthRow =  Instantiate(_twixTthRowPrefab, _twixTthRowsContainer);
            if (columns.Length == 1)
                tthRow.InitializeForTTH(columns[0], "");
            else
                tthRow.InitializeForTTH(columns[0], columns[1]);
        }


        _galery.Initialize(armament.Photos, armament.Videos);


        //Switch for back button
        if (filter == ArmamentSelectFilter.ByManufacturer)
        {
            // These are added after the gallery cleanup listeners, so video stops and resources
            // unload before the previous view opens.
            _backButton.onClick.AddListener(() => { catalogUI.ShowLastSelectedManufacturer(); }); // открыть последний выбранный производитель
        }
        else if (filter == ArmamentSelectFilter.ByCategory)
        {
            _backButton.onClick.AddListener(catalogUI.ShowArmamentVariantsByLastSelectedArmamentTypeSubcategory); // отобразить подкатегорию последней подкатегории оружия
        }
        else if (filter == ArmamentSelectFilter.NONE)
        {
            _backButton.onClick.AddListener(ApplicationBehaviour.Instance.UI.OpenCatalog);
        }
        else if (filter == ArmamentSelectFilter.ByExcursionManufacturer)
        {
            _backButton.onClick.AddListener(() => { catalogUI.ShowArmamentVariantsByLastSelectedManufacturer(true); });
        }
        else if (filter == ArmamentSelectFilter.Finder)
        {
            _backButton.onClick.AddListener(() => { catalogUI.ShowMainPage(); });
        }
        else if (filter == ArmamentSelectFilter.Lectoriy)
        {
            _backButton.onClick.AddListener(lectoriyCallback);
            _backButton.onClick.AddListener(Hide);
            // For lectoriy the back button runs the caller's callback and then hides this page,
            // instead of opening another catalog view.
            SetActiveExtensionsButtons(false);
        }
        else if (filter == ArmamentSelectFilter.LectoriyManufacturer)
        {
            _backButton.onClick.AddListener(Hide);
            _backButton.onClick.AddListener(() => { ApplicationBehaviour.Instance.UI.CatalogView.ShowManufacturer(armament.Manufacturer.ID, lectoriyCallback); });
            SetActiveExtensionsButtons(false);
        }
        else
        {
            // An unlisted filter throws after the buttons and rows are already set, and the rows
            // stay transparent.
            throw new Exception("Uncknowt ArmamentSelectFilter: " + filter.ToString());
        }

        // Each row gets 100 units: five rows make the container 500 tall and place it at -250,
        // half its height.
        _twixTthRowsContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _twixTthRowsContainer.childCount * 100);
        _twixTthRowsContainer.anchoredPosition = new Vector2(_twixTthRowsContainer.anchoredPosition.x, -(_twixTthRowsContainer.childCount * 100) / 2);

        ArmamentPage_OnLeftTwixClick();
        await new WaitForSeconds(0.5f);
        twixRowsContainerGroup.alpha = 1f;
        await new WaitForEndOfFrame();

    }


    void SetActiveExtensionsButtons(bool value)
    {
    }

    /// <summary>
    /// Pauses rather than stops the video, so Show can reveal the same content again.
    /// </summary>
    public void Hide()
    {
        CloseWindow(0);
        _twixTthRowsContainer.GetComponent<CanvasGroup>().alpha = 0;
        _galery.PauseVideo();
    }

    public void Show()
    {
        OpenWindow(0);
        _pageScrollContent.anchoredPosition = Vector2.zero;
        _twixTthRowsContainer.GetComponent<CanvasGroup>().alpha = 1;
    }

    /// <summary>
    /// The two tab handlers mirror each other. Each enables its own highlight and panel and
    /// disables the other's, so only one tab is visible.
    /// </summary>
    public void ArmamentPage_OnLeftTwixClick()
    {
        _twixLeftButtonImage.enabled = true;
        _twixLeftContent.SetActive(true);
        _twixRightButtonImage.enabled = false;
        _twixRightContent.SetActive(false);
    }

    public void ArmamentPage_OnRightTwixClick()
    {
        _twixLeftButtonImage.enabled = false;
        _twixLeftContent.SetActive(false);
        _twixRightButtonImage.enabled = true;
        _twixRightContent.SetActive(true);
    }

    private void Footer_FooterButtonClickEvent()
    {
        _galery.StopPlayingVideo();
        _galery.UnloadResources();
    }
    #region ClearPageMethods

    void ClearTthContainer()
    {
        for(int i =0; i< _twixTthRowsContainer.childCount; i++) {
            Destroy(_twixTthRowsContainer.GetChild(i).gameObject);
        }
        // Destroy takes effect only at the end of the frame, so detaching is needed for childCount
        // to count just the new rows when the container is sized.
        _twixTthRowsContainer.DetachChildren();
    }
    #endregion
}
