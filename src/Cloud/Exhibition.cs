/*
 * Loads an exhibition's start location tree from the cloud in Initialize: the location, then each
 * spot in turn with its stands and each stand's media. A missing location throws, and missing
 * spots are skipped. GetStartLocation returns the loaded location.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>The exhibition a visitor enters: its data and its start location with the location's spots and stands.</summary>
public class Exhibition
{
    private LocationData _startLocation;

    public ExhibitionData Data { get; private set; }

    public async Task Initialize(ExhibitionData data)
    {
        Data = data;
        var cloud = LanrolinApplication.Instance.CloudProvider;

        _startLocation = await cloud.TryGetLocationInfo(data.LocationId);
        if (_startLocation == null)
        {
            throw new ApplicationException($"No location {data.LocationId} for the exhibition {data.Id}");
        }

        var spotIds = new List<int>();
        await cloud.TryGetSpotsList(_startLocation.Id, spotIds);
        foreach (var spotId in spotIds)
        {
            var spot = await cloud.TryGetSpotData(spotId);
            if (spot == null)
            {
                continue;
            }

            await cloud.TryGetStandsList(spotId, spot.Stands);
            foreach (var stand in spot.Stands)
            {
                await stand.RestoreFromLanrolinCloud();
            }

            // A spot is added only after its stands are restored, so every listed spot has its
            // media loaded.
            _startLocation.Spots.Add(spot);
        }
    }

    public LocationData GetStartLocation()
    {
        return _startLocation;
    }
}
