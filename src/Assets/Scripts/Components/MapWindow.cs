/*
 * Shows the map that matches the current location and lists teleport rows: a start row, then one
 * row per stand, with conference halls moved up to follow the start row.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapWindow : UICanvasResizableWindow
{
    [SerializeField] private RectTransform _rowContainer;
    [SerializeField] private MapStandRow _rowPrefab;

    [SerializeField] private RectTransform _locationMapsContainer;


    private ExhibitionUI _parentUI;

    /// <summary>
    /// Only the map child whose GameObject name equals location.ID stays active. Rows are appended
    /// on each call.
    /// </summary>
    public void Initialize(ExhibitionUI parent, Location location)
    {
        _parentUI = parent;

        for (int i = 0; i < _locationMapsContainer.childCount; i++)
        {
            Transform map = _locationMapsContainer.GetChild(i);
            if (map.name == location.ID)
            {
                map.gameObject.SetActive(true);
            }
            else
            {
                map.gameObject.SetActive(false);
            }
        }

        MapStandRow start = Instantiate(_rowPrefab, _rowContainer);
        start.Initialize("START POINT", location.GetSpawnPoint());

        List<Transform> conferenceHallMaps = new();

        foreach (StandView stand in location.Stands)
        {
            MapStandRow row = Instantiate(_rowPrefab, _rowContainer);
            row.Initialize(stand);
            if (stand.IsConferenceHall)
            {
                conferenceHallMaps.Add(row.transform);
            }
        }

        // Conference hall rows move to indices 1, 2 and so on in their original order. Example:
        // Start, A, Hall1, B, Hall2 becomes Start, Hall1, Hall2, A, B.
        if (conferenceHallMaps.Count > 0)
        {
            for (int i = 0; i < conferenceHallMaps.Count; i++)
            {
                conferenceHallMaps[i].SetSiblingIndex(i + 1);
            }
        }
    }

    public void OnCloseCLick()
    {
        _parentUI.SetMapWindowOpened(false);
    }
}
