/*
 * Rebuilds the exhibitions list on each Initialize: old cards are removed, then one card per
 * exhibition is made from the prefab and given the select callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;

/// <summary>The exhibitions list: one card each.</summary>
public class MainWindow : SimpleMenu<MainWindow>
{
    [SerializeField]
    private ExhibitionView _exhibitionViewPrefab;
    [SerializeField]
    private Transform _exhibitionsContainer;

    public void Initialize(List<ExhibitionData> exhibitions, Action<ExhibitionData> onExhibitionSelect)
    {
        foreach (Transform card in _exhibitionsContainer)
        {
            Destroy(card.gameObject);
        }
        // Destroy takes effect at the end of the frame, so detaching empties the container at once
        // and new cards are not mixed with dying ones.
        _exhibitionsContainer.DetachChildren();

        foreach (var exhibition in exhibitions)
        {
            Instantiate(_exhibitionViewPrefab, _exhibitionsContainer).Initialize(exhibition, onExhibitionSelect);
        }
    }
}
