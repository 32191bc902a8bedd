/*
 * Holds the cloud's data classes for exhibitions and the location tree below them, filled through
 * Newtonsoft.Json. ExhibitionData gets a preview image object on deserialization. The JSON-ignored
 * Spots and Stands lists are filled afterwards by separate cloud calls, and
 * StandData.RestoreFromLanrolinCloud loads the media of its galleries and podiums.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json;

/// <summary>An exhibition as the cloud describes it (exhibitiondata).</summary>
public class ExhibitionData
{
    public int Id;
    public string Name;
    public string Description;
    public ExhibitionType ExhibitionType;
    public ExhibitionAccessRole LocalUserExhibitionAccessRole;
    public int LocationId;
    public string preview_url;
    public string Sip_number;
    public string ThemeName;
    public List<MediaObject2D> GlobalMedia = new List<MediaObject2D>();
    public string BlimpText;

    [JsonIgnore]
    public ImageResource ExhibitionImage { get; private set; }

    /// <summary>
    /// Runs after Json.NET fills the fields, so preview_url is known. An image object is made even
    /// with no URL, so ExhibitionImage is never null after deserialization, but only one with a URL
    /// is initialized.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        ExhibitionImage = new ImageResource();
        if (!string.IsNullOrEmpty(preview_url))
        {
            ExhibitionImage.Initialize(preview_url);
        }
    }

    public async Task LoadPreview()
    {
        // The image loads once; later calls on a loaded image return at once.
        if (!ExhibitionImage.IsLoaded)
        {
            await ExhibitionImage.Load();
        }
    }

    public async Task LoadMedia()
    {
        await LoadPreview();
    }
}

public class LocationData
{
    public int Id;
    public string Name;
    public string AssetID;
    /// <summary>
    /// Not read from the JSON: Exhibition.Initialize fills it with the spots it loads.
    /// </summary>
    [JsonIgnore]
    public List<SpotData> Spots = new List<SpotData>();
}

public class SpotData
{
    public int Id;
    public string Name;
    /// <summary>
    /// Not read from the JSON: filled by the cloud's stand list call during Exhibition.Initialize.
    /// </summary>
    [JsonIgnore]
    public List<StandData> Stands = new List<StandData>();
}

/// <summary>A stand or conference hall of a location, with the media of its galleries and podiums.</summary>
public class StandData
{
    public int Id;
    public string Name;
    public int Number;
    public string description;
    public bool IsConferenceHall;
    public bool current_user_stand_admin;
    public string color;
    public string second_color;
    public string third_color;
    public string logo_company;
    public string logo_mark;
    public string AssetId;
    public string Sip_number;
    public List<MediaGalery2D> Screens = new List<MediaGalery2D>();
    public List<MediaGalery3D> Podiums = new List<MediaGalery3D>();

    public async Task RestoreFromLanrolinCloud()
    {
        var cloud = LanrolinApplication.Instance.CloudProvider;

        // Each gallery's and each podium's media is fetched one after another. The new lists
        // replace Screens and Podiums only at the end, so a call that throws midway leaves the old
        // lists in place.
        var screens = await cloud.TryGetMediaGaleries(Id);
        foreach (var galery in screens)
        {
            galery.Media = await cloud.TryGetMediaObjects(galery.id);
        }

        var podiums = await cloud.TryGetPodiums(Id);
        foreach (var podium in podiums)
        {
            podium.Media = await cloud.TryGetPodiumObjects(podium.id);
        }

        Screens = screens;
        Podiums = podiums;
    }
}

public class MediaGalery2D
{
    public int id;
    public int slot;
    public List<MediaObject2D> Media = new List<MediaObject2D>();
}

public class MediaGalery3D
{
    public int id;
    public int slot;
    public bool auto_rotation;
    public List<MediaObject3D> Media = new List<MediaObject3D>();
}

public class MediaObject2D
{
    public string name;
    public string description;
    public string url;
}

public class MediaObject3D
{
    public string name;
    public string description;
    public string url;
    /// <summary>
    /// Stays -1 unless the JSON sets it.
    /// </summary>
    public int catalogId = -1;
}
