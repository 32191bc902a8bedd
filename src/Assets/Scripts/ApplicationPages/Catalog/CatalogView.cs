using System;

using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Здесь лежит низкоуровневая логика операций на окне каталога
/// Делает соотвествующие вызовы в application_pages, передает фильтры и тд
/// </summary>
public class CatalogView : UIPage
{
    [SerializeField] private ArmamentPage _armamentPage;
    [SerializeField] private UIPageCanvas _quamedorManufacturer;

    public bool Quamedor { get; private set; } = false;

    private string _lastSelectedCategoryId = "";
    private string _lastSelectedManufacturerId = "";
    private string _lastSelectedArmamentId = "";
    private string _lastSelectedExcursion = "";

    public override void Hide()
    {
        _armamentPage.Hide();
        _quamedorManufacturer?.Hide();
    } 
    public override void Show() { }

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
    }

    public void ShowLastSelectCategorySubcategories() => ShowSubcategories(_lastSelectedCategoryId);
    #endregion

    #region Armaments

    public void ShowArmamentVariantsByCategory(string categoryID)
    {
    }

    public void ShowArmamentVariantsBySearchRequest(string request) 
    {
    }

    public void ShowArmamentVariantsByLastSelectedArmamentTypeSubcategory() => ShowArmamentVariantsByCategory(_lastSelectedCategoryId);
    #endregion

    #region Manufacturers
    public void ShowManufacturers()
    {
        Hide();
    }

    public void ShowManufacturer(string manufacturerID, UnityAction lectoriyCallback = null)
    {
    }

    public void ShowLastSelectedManufacturer() => ShowManufacturer(_lastSelectedManufacturerId);

    public void ShowArmamentVariantsByManufacturer(string manufacturerID, bool fromExcursion = false)
    {
    }

    public void ShowArmamentVariantsByLastSelectedManufacturer(bool fromExcursion = false) => ShowArmamentVariantsByManufacturer(_lastSelectedManufacturerId, fromExcursion);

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

        _lastSelectedArmamentId = null;
    }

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

    public void ForceBackToLastArmament()
    {
        Hide();
        _armamentPage.Show();
    }
}
