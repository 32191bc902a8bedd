/*
 * Drives the app's top-level screen flow by keeping at most one UIPage shown at a time through
 * SwitchPageTo, and fills a language dropdown from ApplicationBehaviour's catalog. Initialize must
 * run first: it wires the dropdown and then opens the catalog page. The public methods are the
 * navigation entry points that switch between the serialized pages.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ApplicationUI : MonoBehaviour
{
    public Action<ApplicationUIState> OnStateChanged;

    [SerializeField] private UIPage _languageMenu;
    [SerializeField] private UIPage _catalogView;
    [SerializeField] private UIPage _qrScanning;
    [SerializeField] private UIPage _navigation;
    [SerializeField] private UIPage _aboutApplication;
    [SerializeField] private UIPage _showModel;
    [SerializeField] private UIPage _lectoriy;

    /// <summary>
    /// Returns null when the assigned catalog page is not a CatalogView, because the as cast does
    /// not throw.
    /// </summary>
    public CatalogView CatalogView => _catalogView as CatalogView;
    [SerializeField] private Dropdown _languageDropdown;
    [SerializeField] private IProgressView _progressHolder;

    public IProgressView ProgressHolder => _progressHolder;
    private UIPage _activePage;

    public void Initialize()
    {
        _languageDropdown.ClearOptions();

        _languageDropdown.AddOptions(
            ApplicationBehaviour.Instance.Catalog.SupportedLanguages
                .Select(l => l.Name).ToList());

        // FindIndex gives -1 if the active language key is not in the list. Assigning value here,
        // before the listener below is added, keeps this first selection from calling
        // OnLanguageChanged.
        _languageDropdown.value =
            ApplicationBehaviour.Instance.Catalog.SupportedLanguages.FindIndex(l =>
                l.Key == ApplicationBehaviour.Instance.ActiveLanguage.Key);
        
        _languageDropdown.onValueChanged.AddListener(optionNumber =>
        {
            // Passes on the option's display text, which came from each language's Name, rather
            // than its Key.
            string languageName = _languageDropdown.options[optionNumber].text;
            ApplicationBehaviour.Instance.OnLanguageChanged(languageName);
        });

        ShowMainMenu();
    }

    public void ShowMainMenu()
    {
        OpenCatalog();
    }

    public void ShowAboutApplication()
    {
        SwitchPageTo(_aboutApplication);
    }

    public void OpenCatalog()
    {
        SwitchPageTo(_catalogView);
    }

    public void ScanQR(QRScanningMode mode)
    {
    }

    public void StartNavigation()
    {
        SwitchPageTo(_navigation);
    }

    public void StartLectoriy()
    {
        SwitchPageTo(_lectoriy);
    }
    public void ShowExcursions()
    {
        // The catalog page is made active before it is asked for the excursions list.
        SwitchPageTo(_catalogView);
        CatalogView.ShowExcursionsList();
    }

    public void ActivateShowModelPage(Transform compassTarget)
    {
    }

    /// <summary>
    /// Hides the current page, if any, before showing the new one. Asking for the page already
    /// shown hides it and then shows it again.
    /// </summary>
    private void SwitchPageTo(UIPage page)
    {
        if (_activePage != null)
        {
            _activePage.Hide();
            _activePage = null;
        }

        _activePage = page;
        _activePage.Show();
    }

    private void ReloadCurrentPage()
    {
        if (_activePage == _catalogView)
        {
            CatalogView.Reload();
        }
    }
}
