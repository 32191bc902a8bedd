using UnityEngine;

/// <summary>A voice room inside a zone: walking in switches the visitor to the room's own voice channel.</summary>
public class PublicMeetingRoom : MonoBehaviour, IVoiceSubzone
{
    private string _name;
    private string _description;

    public Zone ParentZone { get; private set; }
    public string Name => _name;
    public string Description => _description;
    /// <summary>
    /// The parent zone's voice name joined with the room name: "Hall" and "Room1" give
    /// "Hall.Room1". SetFromSDK must run first so ParentZone is set.
    /// </summary>
    public string VoiceName => $"{ParentZone.VoiceZoneName}.{_name}";

    public void SetFromSDK(string name, string description, Zone parentZone)
    {
        _name = name;
        _description = description;
        ParentZone = parentZone;
    }
}
