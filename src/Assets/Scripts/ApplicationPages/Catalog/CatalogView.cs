/*
 * Drives the catalog screen by switching between a list of rows and a single armament page. Most
 * navigation methods build (id, text, icon) tuples from the catalog and pass them to ShowRows.
 * ShowRows hides every subpage, rebuilds the rows and wires each row's click to the next step:
 * categories lead to subcategories or armaments, manufacturers lead to their armaments, and
 * armaments open the armament page. The _lastSelected fields remember where the user was, so the
 * ShowLast methods can return there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Здесь лежит низкоуровневая логика операций на окне каталога
/// Делает соотвествующие вызовы в application_pages, передает фильтры и тд
/// </summary>
public class CatalogView : UIPage
{
    [SerializeField] private ArmamentPage _armamentPage;
    /// <summary>
    /// Hide calls this page through a null-conditional, unlike the other three pages.
    /// </summary>
    [SerializeField] private UIPageCanvas _quamedorManufacturer;
    [SerializeField] private UIPageCanvas _rowsPage;
    [SerializeField] private CatalogRow _rowPrefab;

    /// <summary>
    /// Both ShowArmament overloads reset this to false before the armament page is initialized.
    /// </summary>
    public bool Quamedor { get; private set; } = false;

    /// <summary>
    /// These start empty. A ShowLast method called before its matching selection passes an empty ID
    /// on to the catalog.
    /// </summary>
    private string _lastSelectedCategoryId = "";
    private string _lastSelectedManufacturerId = "";
    private string _lastSelectedArmamentId = "";
    private string _lastSelectedExcursion = "";

    /// <summary>
    /// Hides the three subpages rather than this page itself. ShowRows relies on this so that only
    /// the freshly built subpage is left visible.
    /// </summary>
    public override void Hide()
    {
        _armamentPage.Hide();
        _quamedorManufacturer?.Hide();
        _rowsPage.Hide();
    } 
    /// <summary>
    /// The root categories have no icons. A click descends through ShowCategoryChildElements, which
    /// decides between subcategories and armaments.
    /// </summary>
    public override void Show() => ShowRows(ApplicationBehaviour.Instance.Catalog.GetCategoriesList().Select(c => (c.ID, c.Name, (Sprite)null)), row => ShowCategoryChildElements(row.ElementID));

    #region Common

    public void ShowMainPage()
    {
        Hide();
        Show();
    }

    public void Reload() => ShowMainPage();

    //Возвращает к вкладке на выборе на 1 уровень глубже - либо на выборе производителей либо на выборе категорий
    public void ShowLastCategoryOrMainPage()
    {
        //Определяем поднимаемся ли мы до категорий которые стоят на рут уровне - и если так возвращаем на главную вкладку каталога
        //Если не стоим на первости - то обратно будем возвращаться к предыдущей категории
        var parentCategoryIfExist = ApplicationBehaviour.Instance.Catalog.GetCategory(_lastSelectedCategoryId).Parent;

        if (parentCategoryIfExist.Parent == null)
            ShowMainPage();
        else
            ShowCategoryChildElements(parentCategoryIfExist.ID);
    }
    #endregion

    #region Categories

    /// <summary>
    /// Показывает на вкладке каталога дочерние элементы категории
    /// </summary>
    public bool ShowCategoryChildElements(string categoryId)
    {
        // A click handler ignores the false returned for UNKNOWN, so clicking such a row leaves
        // the current list as it is. Any other unexpected type throws.
        var existType = ApplicationBehaviour.Instance.Catalog.GetCatalogCategoriesChildElementsType(categoryId);

        if (existType == CatalogElementType.UNKNOWN)
            return false;

        if (existType == CatalogElementType.Category)
        {
            ShowSubcategories(categoryId);
            return true;
        }
        else if (existType == CatalogElementType.Armament)
        {
            ShowArmamentVariantsByCategory(categoryId);
            return true;
        }
        else
            throw new Exception("Incorrect elements type: " + existType);
    }

    public void ShowSubcategories(string parentCategoryID)
    {
        // The ID is recorded before the rows are rebuilt, so that ShowLastCategoryOrMainPage can
        // step back from this level.
        _lastSelectedCategoryId = parentCategoryID;
        var category = ApplicationBehaviour.Instance.Catalog.GetCategory(parentCategoryID);
        ShowRows(category.ChildCategories.Select(c => (c.ID, c.Name, (Sprite)null)), row => ShowCategoryChildElements(row.ElementID));
    }

    public void ShowLastSelectCategorySubcategories() => ShowSubcategories(_lastSelectedCategoryId);
    #endregion

    #region Armaments

    public void ShowArmamentVariantsByCategory(string categoryID)
    {
        // Armament lists also set the last category, so back navigation from an armament list
        // climbs from this category.
        _lastSelectedCategoryId = categoryID;
        var category = ApplicationBehaviour.Instance.Catalog.GetCategory(categoryID);
        ShowRows(category.ChildArmaments.Select(a => (a.ID, a.Header, (Sprite)null)), row => ShowArmament(row.ElementID, ArmamentSelectFilter.ByCategory));
    }

    /// <summary>
    /// Search results leave every _lastSelected field untouched, and their rows open armaments with
    /// the Finder filter.
    /// </summary>
    public void ShowArmamentVariantsBySearchRequest(string request) 
    {
        var armaments = ApplicationBehaviour.Instance.Catalog.FindArmaments(request);
        ShowRows(armaments.Select(a => (a.ID, a.Header, (Sprite)null)), row => ShowArmament(row.ElementID, ArmamentSelectFilter.Finder));
    }

    public void ShowArmamentVariantsByLastSelectedArmamentTypeSubcategory() => ShowArmamentVariantsByCategory(_lastSelectedCategoryId);
    #endregion

    #region Manufacturers
    public void ShowManufacturers()
    {
        Hide();
        var manufacturers = ApplicationBehaviour.Instance.Catalog.GetManufacturers();
        // A manufacturer with no logo, or a logo with no binary data, gets a null icon.
        ShowRows(manufacturers.Select(m => (m.ID, m.Name, m.Logo?.Binary?.DeserializeToSprite())), row => ShowManufacturer(row.ElementID));
    }

    public void ShowManufacturer(string manufacturerID, UnityAction lectoriyCallback = null)
    {
        ShowArmamentVariantsByManufacturer(manufacturerID);
    }

    public void ShowLastSelectedManufacturer() => ShowManufacturer(_lastSelectedManufacturerId);

    public void ShowArmamentVariantsByManufacturer(string manufacturerID, bool fromExcursion = false)
    {
        _lastSelectedManufacturerId = manufacturerID;
        var manufacturer = ApplicationBehaviour.Instance.Catalog.GetManufacturer(manufacturerID);
        // The filter is chosen once and captured by every row's click handler.
        var filter = fromExcursion ? ArmamentSelectFilter.ByExcursionManufacturer : ArmamentSelectFilter.ByManufacturer;
        ShowRows(manufacturer.ChildArmaments.Select(a => (a.ID, a.Header, (Sprite)null)), row => ShowArmament(row.ElementID, filter));
    }

    public void ShowArmamentVariantsByLastSelectedManufacturer(bool fromExcursion = false) => ShowArmamentVariantsByManufacturer(_lastSelectedManufacturerId, fromExcursion);

    /// <summary>
    /// The method is async void, so callers cannot await it. The list stays on screen until
    /// Initialize finishes, and only then is it hidden and the armament ID recorded.
    /// </summary>
    public async void ShowArmament(string armamentID, ArmamentSelectFilter filter, UnityAction lectoriyCallback = null)
    {
        Quamedor = false;

        await _armamentPage.Initialize(this, armamentID, filter, lectoriyCallback, null);
        Hide();
        _armamentPage.Show();

        _lastSelectedArmamentId = armamentID;
    }

    public async void ShowArmament(CatalogArmament catalogArmament, ArmamentSelectFilter filter, UnityAction lectoriyCallback = null)
    {
        Quamedor = false;

        await _armamentPage.Initialize(this, null, filter, lectoriyCallback, catalogArmament);
        Hide();
        _armamentPage.Show();

        // The armament came as an object with no ID. ShowLastSelectedArmament would then pass
        // null.
        _lastSelectedArmamentId = null;
    }

    /// <summary>
    /// The armament is always reopened with the ByManufacturer filter, whatever filter first opened
    /// it.
    /// </summary>
    public void ShowLastSelectedArmament() => ShowArmament(_lastSelectedArmamentId, ArmamentSelectFilter.ByManufacturer);
    #endregion

    #region Excursions

    public void ShowExcursionsList()
    {
    }

    public void ShowExcursion(string excursionName) {  }

    public void ShowLastSelectedExcursion() => ShowExcursion(_lastSelectedExcursion);
    #endregion

    #region Lectoriy

    public void ShowManyText(string headerText, string mainText)
    {
        Hide();
    }

    #endregion

    /// <summary>Fills the rows page with a row per element; a row's click goes where the caller's flow goes next.</summary>
    private void ShowRows(IEnumerable<(string id, string text, Sprite icon)> elements, Action<CatalogRow> onRowClick)
    {
        Hide();
        // Destroy only takes effect at the end of the frame. DetachChildren therefore removes the
        // old rows from the transform at once, so they don't mix with the new ones.
        foreach (Transform row in _rowsPage.transform)
        {
            Destroy(row.gameObject);
        }
        _rowsPage.transform.DetachChildren();

        foreach (var element in elements)
        {
            // Each row is created under the rows page and subscribed to the caller's handler. A
            // click passes the row itself, whose ElementID drives the next step.
            CatalogRow row = Instantiate(_rowPrefab, _rowsPage.transform);
            row.Initialize(element.id, element.text, element.icon);
            row.RowClickEvent += onRowClick;
        }
        _rowsPage.Show();
    }

    /// <summary>
    /// The armament page is shown again without being re-initialized, so it still holds whatever
    /// the last Initialize loaded.
    /// </summary>
    public void ForceBackToLastArmament()
    {
        Hide();
        _armamentPage.Show();
    }
}
