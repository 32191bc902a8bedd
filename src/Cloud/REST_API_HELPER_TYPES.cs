/*
 * Data classes that Newtonsoft.Json fills from API replies, matching JSON keys by their public
 * field names, plus a generic status/data/message reply envelope. UserProfile also holds local
 * state: role checks derived from the numeric access role, a communication id and bunny flag set
 * after loading, a binding to a remote visitor, and a compressed form shared with other visitors.
 */
using System;
using Newtonsoft.Json;

public class FavoriteUser
{
    public string user_id;
    public string label;
    public string comment;
        
    public FavoriteUser()
    {
            
    }
}

public class UserProfile
{
    public string user_id;
    public string first_name;
    public string surname;
    public string last_name;
    public string phone;
    public string organization;
    public string job_post;
    public string country;
    public string city;
    public string photo_url;
    public string about;
    public string avatar_data;
    public string email;
    public string web;
    public string discord;
    public string twitter;
    public string facebook;
    public string instagram;
    public string youtube;
    public string linkedin;
    public string telegram;
    public string vkontakte;

    /// <summary>
    /// The server's numeric role. AccessRole casts it directly, so a number with no matching
    /// ExhibitionAccessRole name matches none of the role checks.
    /// </summary>
    public int currentExhibitionAccessRole;

    public ExhibitionAccessRole AccessRole => (ExhibitionAccessRole)currentExhibitionAccessRole;

    // is this account has active bunny
    public bool HasBunny { get; set; }

    public bool isVR;

    public string CommunicationId;

    public string sip_username;
    public string sip_password;
    public string sip_account_id;
    
    /// <summary>
    /// Admin or GrandMaster. IsExhibitionAdmin tests the same pair.
    /// </summary>
    public bool HasAdminRole =>
        AccessRole == ExhibitionAccessRole.Admin ||
        AccessRole == ExhibitionAccessRole.GrandMaster;

    /// <summary>
    /// Speaker plus both admin roles.
    /// </summary>
    public bool HasSpeakerRole => AccessRole == ExhibitionAccessRole.Admin ||
                                  AccessRole == ExhibitionAccessRole.Speaker ||
                                  AccessRole == ExhibitionAccessRole.GrandMaster;

    public bool IsExhibitionAdmin => AccessRole ==  ExhibitionAccessRole.Admin ||
                                     AccessRole == ExhibitionAccessRole.GrandMaster;
    
    /// <summary>
    /// Leaves out surname. A null part becomes empty, e.g. first_name "Ann" with a null last_name
    /// gives "Ann ".
    /// </summary>
    public string DisplayName => first_name + " " + last_name;

    public Visitor Visitor
    {
        get;
        private set;
    }

    public int RemoteId
    {
        get;
        private set;
    }

    /// <summary>
    /// TryGetProfile calls this with the access token as the key. CommunicationId is set before the
    /// first await, while HasBunny stays false until the inventory reply arrives.
    /// </summary>
    public async void Initialize(string localUserUniqKey)
    {
        CommunicationId = StringCompressor.CompressMD5(localUserUniqKey);
        
        HasBunny = await LanrolinApplication.Instance.CloudProvider.HasBunny();
    }

    /// <summary>
    /// Binds a profile received from another visitor. Local profiles keep a null Visitor and
    /// RemoteId 0.
    /// </summary>
    public void InitializeRemote(Visitor visitor, int remoteID)
    {
        Visitor = visitor;
        RemoteId = remoteID;
    }

    /// <summary>
    /// Builds a JSON copy of the profile, removes the three sip_ entries and compresses the result.
    /// Removing keys from the copy leaves this object's fields unchanged.
    /// </summary>
    public string SerializeForOtherVisitors()
    {
        var shared = Newtonsoft.Json.Linq.JObject.FromObject(this);
        foreach (string secret in new[] { nameof(sip_username), nameof(sip_password), nameof(sip_account_id) })
            shared.Remove(secret);
        return StringCompressor.CompressString(shared.ToString(Formatting.None)); 
    }
}

public class SpotId
{
    public int id;

    public SpotId()
    {
            
    }
}

public class InventoryItem
{
    public string uid;
    public int count;
    public string name;
    public int id;

    public InventoryItem()
    {
        
    }
}

/// <summary>
/// Reply envelope: status marks success, data carries the payload, and message carries the server's
/// text, which the provider stores on failure.
/// </summary>
public abstract class LanrolinCloudApiResponse<T>
{
    public bool status;
    public T data;
    public string message;
}
