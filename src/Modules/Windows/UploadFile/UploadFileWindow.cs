/*
 * Window for attaching content to one slot of a stand. The caller sets the content kind with
 * Initialize, then the user picks a local file, enters a link, or browses the catalog for a
 * product, and OnUploadFileClick hands that choice to the cloud provider. The kind, "present" or
 * "3d", decides which picker buttons show, which extensions the file dialog offers and which size
 * limits apply. A path or link lands in _filePathForUploading and a catalog product in
 * _selectedArmament; picking a file or link clears the product, and a non-null product takes
 * priority at upload. Progress and result return through callbacks that update the view and
 * release the _processing lock.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UploadFileWindow : UICanvasResizableWindow
{
    [SerializeField] private TMP_Text _extensionsField;
    [SerializeField] private TMP_InputField _fileNameInput;
    [SerializeField] private TMP_InputField _fileDescriptionInput;
    [SerializeField] private GameObject _selectFilePanel;
    [SerializeField] private GameObject _uploadFileButton;
    [SerializeField] private GameObject _catalogButton;
    [SerializeField] private GameObject _selectURLButton;
    [SerializeField] private TMP_Text _progressText;
    [SerializeField] private Image _okImage;
    [SerializeField] private Image _errorImage;
    [SerializeField] private TMP_Text _logField;
    [SerializeField] private GameObject _enterUrlPanel;
    [SerializeField] private TMP_InputField _urlInputField;
    [SerializeField] private GameObject _selectCatalogItemsPanel;
    [SerializeField] private GameObject _selectCatalogItemsPanelWaitPanel;
    [SerializeField] private RectTransform _catalogItemsParent;
    [SerializeField] private CatalogRow _catalogRowPrefab;
    [SerializeField] private TMP_InputField _inputIdField;

    /// <summary>
    /// Content kind set in Initialize; the switches and size checks below throw or refuse for any
    /// value other than "present" or "3d".
    /// </summary>
    private string _type;
    private int _standId;
    private int _slot;
    private string _filePathForUploading = string.Empty;
    /// <summary>
    /// Set when an upload starts and cleared only in OnCompleted, so repeat clicks during a
    /// transfer are ignored.
    /// </summary>
    private bool _processing;
    private CloudEntity.Product _selectedArmament;
    /// <summary>
    /// Parent of the category currently listed, which the Back button reopens; -1 until the catalog
    /// is first opened.
    /// </summary>
    private int _backClickCategory = -1;

    /// <summary>
    /// Must run before any picker: it stores the target stand and slot, hides the catalog button
    /// for presentations or the link button for 3D, and throws on any other kind.
    /// </summary>
    public void Initialize(string type, int standId, int slot)
    {
        _type = type;
        _standId = standId;
        _slot = slot;

        switch (_type)
        {
            case "present":
                _extensionsField.text = "jpg / png / pdf / mp4";
                _catalogButton.SetActive(false);
                break;

            case "3d":
                _extensionsField.text = "fbx / obj / glb / gltf";
                _selectURLButton.SetActive(false);
                break;

            default:
                throw new Exception("Uncknown content viewing type: " + _type);
        }
    }
    public void OnCloseClick()
    {
        CloseWindow(0f);
        Destroy(gameObject);
    }
    public void OnSelectUrlClick()
    {
        RefreshUploadingViews();
        _enterUrlPanel.SetActive(true);
    }
    /// <summary>
    /// An empty field just closes the panel; otherwise the link text is written into a new
    /// temporary file with an .mp4 name, and that file is uploaded like a chosen video.
    /// </summary>
    public void OnSubmitUrlClick()
    {
        _enterUrlPanel.SetActive(false);

        if (string.IsNullOrEmpty(_urlInputField.text))
            return;

        // Random.Range with int bounds excludes the upper bound, so the suffix is 1 to 999998,
        // which makes two links from one session unlikely to share a cache file.
        var cachedUrlPath = Path.Combine(Application.temporaryCachePath, $"video_link#{UnityEngine.Random.Range(1, 999999)}.mp4");
        File.WriteAllText(cachedUrlPath, _urlInputField.text);

        _filePathForUploading = cachedUrlPath;
        _selectFilePanel.SetActive(false);
        _uploadFileButton.SetActive(true);
        _fileNameInput.text = Path.GetFileName(cachedUrlPath);
        // Clearing the product makes OnUploadFileClick send the path rather than a catalog id.
        _selectedArmament = null;
    }
    [ContextMenu("Upload")]
    public void OnSelectFileClick()
    {
        RefreshUploadingViews();

        var extensionFilter = default(SFB.ExtensionFilter);
        switch (_type)
        {
            case "present":
                extensionFilter = new("2D Files", new[] { "jpg", "png", "pdf", "mp4" });
                break;

            case "3d":
                extensionFilter = new("3D Files", new[] { "fbx", "obj", "glb", "gltf" });
                break;

            default:
                throw new Exception("Uncknown content viewing type: " + _type);
        }

        // Single-selection dialog; an empty result means nothing was chosen, and a file over its
        // size limit is refused by CanUploadFile, which writes the reason to the log field.
        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("", "", new[] { extensionFilter }, false);
        if (paths.Length == 0 || !CanUploadFile(paths[0]))
            return;

        _filePathForUploading = paths[0];
        _selectFilePanel.SetActive(false);
        _uploadFileButton.SetActive(true);
        _fileNameInput.text = Path.GetFileName(paths[0]);
        _selectedArmament = null;
    }
    public void OnUploadFileClick()
    {
        if (_processing) return;
        _processing = true;

        if (_selectedArmament == null)
        {
            // An empty name field falls back to the file's own name, e.g. "/docs/plan.pdf" uploads
            // as "plan.pdf".
            var fileName = string.IsNullOrEmpty(_fileNameInput.text) ? Path.GetFileName(_filePathForUploading) : _fileNameInput.text;
            LanrolinApplication.Instance.CloudProvider.TryUploadFile(_filePathForUploading, _type, _standId, _slot, fileName, _fileDescriptionInput.text, OnProgressChanged, OnCompleted);
        }
        else
        {
            // A catalog product is sent by id under its product name; the description still comes
            // from the field, which OnSelectCatalogElement prefilled and the user may have edited.
            LanrolinApplication.Instance.CloudProvider.TryUploadFile(_selectedArmament.id, _type, _standId, _slot, _selectedArmament.name, _fileDescriptionInput.text, OnProgressChanged, OnCompleted);
        }
    }
    public async void OnSelectCatalogItemClick()
    {
        _selectCatalogItemsPanel.SetActive(true);
        _selectCatalogItemsPanelWaitPanel.SetActive(true);

        // Expects at least one root category; listing the children of the first root's parent
        // shows the root level itself.
        var catalogCategory = await MirovikCatalogHolder.GetRootCategories();
        _backClickCategory = catalogCategory[0].parent_category_id;
        PrintChildElements(_backClickCategory);
    }
    /// <summary>
    /// Shows one catalog level: old rows are removed, the category is loaded, and rows are built
    /// either for subcategories, whose clicks call this method again one level deeper, or for
    /// products, whose clicks only copy the id into the id field.
    /// </summary>
    private async void PrintChildElements(int categoryId)
    {
        _selectCatalogItemsPanelWaitPanel.SetActive(true);

        // Destroy takes effect at the end of the frame, so childCount stays fixed during this
        // loop; DetachChildren then unparents the old rows at once so they are not mixed with the
        // new ones.
        for (var i = 0; i < _catalogItemsParent.childCount; i++)
            Destroy(_catalogItemsParent.GetChild(i).gameObject);

        _catalogItemsParent.DetachChildren();

        var category = await MirovikCatalogHolder.GetCategory(categoryId);
        var childElementsType = MirovikCatalogHolder.GetCatalogCategoriesChildElementsType(category);
        // Storing this category's parent lets Back climb exactly one level from what is shown.
        _backClickCategory = category.parent_category_id;

        switch (childElementsType)
        {
            case CatalogElementType.Category:
                foreach (var child in category.categories)
                {
                    var row = Instantiate(_catalogRowPrefab, _catalogItemsParent, false);
                    row.Initialize(child.id.ToString(), child.name, null);
                    row.RowClickEvent += (CatalogRow row) =>
                    {
                        PrintChildElements(int.Parse(row.ElementID));
                    };
                }
                break;

            case CatalogElementType.Armament:
                // category.products is read right after this, so the products must be loaded into
                // the category first.
                await MirovikCatalogHolder.LoadProductsFast(category);
                foreach (var armament in category.products)
                {
                    var row = Instantiate(_catalogRowPrefab, _catalogItemsParent, false);
                    row.Initialize(armament.id.ToString(), armament.name, null);
                    row.RowClickEvent += (CatalogRow row) =>
                    {
                        OnArmamentRowClick(row.ElementID);
                    };
                }
                break;

            default:
                break;
        }
        _selectCatalogItemsPanelWaitPanel.SetActive(false);
    }
    private void OnArmamentRowClick(string armamentId)
    {
        _inputIdField.text = armamentId;
    }
    public void OnCatalogSelectPanel_BackClick()
    {
        PrintChildElements(_backClickCategory);
    }
    /// <summary>
    /// Confirms the choice in the id field, filled by a product row click or by typing; non-numeric
    /// text or an id with no product leaves all state unchanged.
    /// </summary>
    public async void OnSelectCatalogElement()
    {
        if (!int.TryParse(_inputIdField.text, out int armamentId))
            return;
        var product = await MirovikCatalogHolder.GetProduct(armamentId);
        if (product == null)
            return;

        _fileNameInput.text = product.name;
        _fileDescriptionInput.text = product.short_description;
        _selectedArmament = product;

        _selectCatalogItemsPanel.SetActive(false);
        _selectFilePanel.SetActive(false);
        _uploadFileButton.SetActive(true);
    }
    private void OnProgressChanged(float progress)
    {
        if (_progressText == null)
            return;

        // N2 gives two decimals, e.g. 37.5 becomes "37.50 %".
        _progressText.text = $"{progress:N2} %";
    }
    private void OnCompleted(string error)
    {
        // A destroyed Unity object compares equal to null, so a callback arriving after the window
        // was closed touches no UI.
        if (_progressText == null)
            return;

        _progressText.text = string.Empty;

        if (string.IsNullOrEmpty(error))
        {
            _okImage.enabled = true;
            _logField.text = "File uploaded";
            // Only a successful upload tells the multiplayer session that this stand's content
            // list changed.
            Singleton<ExhibitionBehaviour>.Instance.Multiplayer.SendStandContentListUpdate(_standId);
        }
        else
        {
            _errorImage.enabled = true;
            _logField.text = error;
        }

        // Restoring the pickers and releasing the lock lets another upload start.
        _selectFilePanel.SetActive(true);
        _uploadFileButton.SetActive(false);
        _processing = false;
    }
    /// <summary>
    /// Runs before each new pick so the previous outcome, inputs and progress do not carry over to
    /// the next file.
    /// </summary>
    private void RefreshUploadingViews()
    {
        _fileNameInput.text = string.Empty;
        _fileDescriptionInput.text = string.Empty;
        _urlInputField.text = string.Empty;
        _progressText.text = string.Empty;
        _errorImage.enabled = false;
        _okImage.enabled = false;
        _logField.text = string.Empty;
    }
    /// <summary>
    /// Limits are inclusive: for presentations PDFs up to 50 MB, MP4 videos up to 200 MB, any other
    /// extension (jpg or png from the dialog) up to 10 MB; 3D files up to 50 MB. E.g. a 60 MB mp4
    /// passes while a 60 MB pdf is refused.
    /// </summary>
    private bool CanUploadFile(string path)
    {
        var fileInfo = new FileInfo(path);
        var size = fileInfo.Length;

        if (_type == "present")
        {
            // Upper-casing makes the match case-insensitive, so "Report.pdf" and "REPORT.PDF" both
            // count as PDF.
            var extension = Path.GetExtension(path).ToUpperInvariant();

            // documents
            if (extension == ".PDF")
            {
                if (size > 50L * 1024 * 1024)
                {
                    _logField.text = "Max size for PDF files is 50MB";
                    return false;
                }
                return true;
            }

            // videos
            if (extension == ".MP4")
            {
                if (size > 200L * 1024 * 1024)
                {
                    _logField.text = "Max size for video files is 200MB";
                    return false;
                }

                return true;
            }

            if (size > 10L * 1024 * 1024)
            {
                _logField.text = "Max size for image files is 10MB";
                return false;
            }

            return true;
        }
        else if (_type == "3d")
        {
            if (size > 50L * 1024 * 1024)
            {
                _logField.text = "Max size for 3D files is 50MB";
                return false;
            }

            return true;
        }

        _logField.text = "Uncknown content viewing type: " + _type;
        return false;
    }
}
