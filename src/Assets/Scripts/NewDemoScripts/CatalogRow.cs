/*
 * A clickable list row that shows one or two text fields and an optional icon, and remembers the
 * id of the element it shows. Clicking it hands the row itself to whoever subscribed to
 * RowClickEvent. One of the Initialize variants fills the row, and DestroyImage frees the icon's
 * sprite and texture when the row is no longer needed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CatalogRow : MonoBehaviour
{
    public Action<CatalogRow> RowClickEvent;

    public string ElementID { get; private set; }

    [SerializeField] private TMP_Text _rowStringField;

    [SerializeField] private Text _secondRowStringField;
    [SerializeField] private Image _iconImage;

    public void Initialize(string elementID, string rowText, Sprite icon)
    {
        ElementID = elementID;
        _rowStringField.text = rowText;

        // A null icon hides the icon object instead of leaving an empty image; the null check on
        // _iconImage guards only this hiding branch.
        if (icon == null)
        {
            if (_iconImage != null)
                _iconImage.gameObject.SetActive(false);
        }
        else
        {
            _iconImage.sprite = icon;
        }
    }

    public void InitializeForSingleText(string elementID, string rowText)
    {
        ElementID = elementID;
        _rowStringField.text = rowText;
        
    }

    public void InitializeForDoubleText(string elementID, string rowText, string secondRowText)
    {
        ElementID = elementID;
        _rowStringField.text = rowText;
        _secondRowStringField.text = secondRowText;

    }


    /// <summary>
    /// Sets only the two text fields, so ElementID keeps any earlier value and a click reports that
    /// id.
    /// </summary>
    public void InitializeForTTH(string name, string value)
    {
        _rowStringField.text = name;
        _secondRowStringField.text = value;

    }

    public void InitializeForManufacturers(string elementID, Sprite icon)
    {
        ElementID = elementID;

        if (icon == null)
        {
            if (_iconImage != null)
                _iconImage.gameObject.SetActive(false);
        }
        else
        {
            _iconImage.sprite = icon;
        }
    }

    public void OnRowClick()
    {
        RowClickEvent?.Invoke(this);
    }

    public void DestroyImage()
    {
        if (_iconImage != null && _iconImage.sprite != null)
        {
            // The texture is reached through the sprite, so it is destroyed first; passing true
            // allows destroying asset objects too.
            DestroyImmediate(_iconImage.sprite.texture, true);
            DestroyImmediate(_iconImage.sprite, true);
        }
    }
}
