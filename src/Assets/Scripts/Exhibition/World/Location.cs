using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanrolinSDK;
using UnityEngine;

/// <summary>A location scene: its stands restored from the cloud data, respawn and interest points, global screens.</summary>
public class Location : MonoBehaviour
{
    private List<GlobalScreensHolder> _globalScreens = new List<GlobalScreensHolder>();
    private List<GameObject> _standPoints = new List<GameObject>();
    private List<Transform> _respawnPoints = new List<Transform>();

    public string ID { get; private set; }
    public string BlimpText { get; private set; }
    public List<StandView> Stands { get; private set; } = new List<StandView>();
    public List<VSDK_InterestPoint> InterstPoints { get; private set; } = new List<VSDK_InterestPoint>();

    public void SetFromSDK(List<GlobalScreensHolder> globalScreens, List<VSDK_ZoneBase> standPoints, List<Transform> respawnPoints, List<VSDK_InterestPoint> interestPoints)
    {
        _globalScreens = globalScreens;
        // Null points are removed, which shifts later indices. With three points and the second
        // one null, stand number 2 maps to the third point.
        _standPoints = standPoints.Where(point => point != null).Select(point => point.gameObject).ToList();
        _respawnPoints = respawnPoints.Where(point => point != null).ToList();
        InterstPoints = interestPoints;
    }

    public Transform GetSpawnPoint()
    {
        // With no respawn points, visitors spawn at the location's own transform.
        if (_respawnPoints.Count == 0)
        {
            return transform;
        }

        // The integer max is exclusive, so any index from 0 to Count - 1 can be picked.
        return _respawnPoints[Random.Range(0, _respawnPoints.Count)];
    }

    /// <summary>Each stand of the data takes the stand point of its place number; the theme's global screens show the global media.</summary>
    public async Task Restore(LocationData locationData, string themeName, List<MediaObject2D> globalMedia, string blimpText)
    {
        ID = locationData.AssetID;
        BlimpText = blimpText;
        Stands = new List<StandView>();

        foreach (var spot in locationData.Spots)
        {
            foreach (var standData in spot.Stands)
            {
                // Stand numbers start at 1: number 1 uses index 0. A number outside the points is
                // logged and skipped.
                int pointIndex = standData.Number - 1;
                if (pointIndex < 0 || pointIndex >= _standPoints.Count)
                {
                    Debug.LogError($"No stand point {standData.Number} for the stand {standData.Id} in the location {ID}");
                    continue;
                }

                var view = _standPoints[pointIndex].GetComponent<StandView>();
                var zone = _standPoints[pointIndex].GetComponent<Zone>();
                zone.Initialize(this, standData.Id, standData.Name, view, false);
                zone.OnLocalVisitorColliderEvent.AddListener(view.OnLocalVisitorChangeEnterState);
                // Stands are awaited one by one, so Stands keeps the data order.
                await view.Initialize(standData, zone);
                Stands.Add(view);
            }
        }

        // Prefers the holder named after the theme, otherwise the first holder. With no holders it
        // is null and no screen is shown.
        var themeScreens = _globalScreens.FirstOrDefault(holder => holder.PositionTypeName == themeName) ?? _globalScreens.FirstOrDefault();
        foreach (var holder in _globalScreens)
        {
            for (int slot = 0; slot < holder.Slots.Count; slot++)
            {
                foreach (var screen in holder.Slots[slot].Screens)
                {
                    // Every screen of slot i shows globalMedia[i]. Slots beyond the media count,
                    // and all screens of other holders, are hidden.
                    bool shown = holder == themeScreens && globalMedia != null && slot < globalMedia.Count;
                    screen.gameObject.SetActive(shown);
                    if (shown)
                    {
                        await screen.Show(globalMedia[slot]);
                    }
                }
            }
        }
    }
}

/// <summary>The global screens of one layout (position type) of a location.</summary>
public class GlobalScreensHolder
{
    public string PositionTypeName;
    public List<GlobalScreensSlot> Slots = new List<GlobalScreensSlot>();
}

/// <summary>The screens that show one global media item.</summary>
public class GlobalScreensSlot
{
    public List<GlobalScreenView> Screens = new List<GlobalScreenView>();
}
