/*
 * Declares the contracts between the program's parts: a voice and text chat provider, catalog
 * pages, progress views, objects the local user clicks, looks at or navigates, seats, a camera
 * target owner and camera move behaviours, movable players, voice subzones and network media
 * files. The interfaces hold no state or logic; each fixes the members an implementation must
 * supply. The chat provider also raises events that carry channel sessions, account ids and mute
 * flags to whoever subscribes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using VivoxUnity;

/// <summary>The voice and text chat of an exhibition (implemented by VivoxManager).</summary>
public interface ICommunicationProvider
{
    event System.Action<IChannelSession> ConnectedToWorldEvent;
    event System.Action<IChannelSession> ConnectedToConcreteZoneEvent;
    event System.Action<IChannelSession, bool> ConnectionToTextOnlyChannelStateChangedEvent;
    event System.Action<IChannelSession> LeaveConcreteZoneEvent;
    event System.Action<IChannelSession> AudioChannelChangedEvent;
    event System.Action<AccountId, string> DirrectMessageReceiveEvent;
    event System.Action<DirrectMessageChannel> DirrectChannelActivated;
    event System.Action<bool> LocalMicrophoneMuteStatusChanged;
    event System.Action<bool> LocalMicrophoneMuteChangesBlocked;
    event System.Action<bool> OtherSpeakerMuteStatusChanged;

    /// <summary>
    /// Direct message channels are keyed by the remote account's id, the same AccountId type that
    /// ActivateDirrectChannel takes and that DirrectMessageReceiveEvent carries.
    /// </summary>
    Dictionary<AccountId, DirrectMessageChannel> DirrectChanels { get; }
    CommunicationProviderType ProviderType { get; }
    AccountId LocalId { get; }
    ConnectionState CurrentState { get; }
    ChannelConfig CurrentProcessedChannelConfig { get; }
    IAudioDevices AvaliableInputAudioDevices { get; }
    IAudioDevices AvaliableOutputAudioDevices { get; }
    IChannelSession WorldExhibitionChannel { get; }
    IChannelSession CurrentConcreteZoneChannel { get; }

    void OnApplicationQuit();
    void Process(float deltaTime);
    /// <summary>
    /// Initialize and EnterExhibition return a success flag, while Uninitialize and LeaveExhibition
    /// return plain tasks with no result.
    /// </summary>
    Task<bool> Initialize(string userId, string displayName);
    Task Uninitialize();
    Task<bool> EnterExhibition(Exhibition exhibition);
    Task LeaveExhibition();
    /// <summary>
    /// Callers that pass only the channel id get an unmuted channel, no paired text-only channels
    /// (null, not an empty array) and the default zone sound type.
    /// </summary>
    Task JoinToChannel(string potencialChannelID, bool isChannelMutedByDefault = false, string[] pairedTextOnlyChannels = null, ZoneSoundType soundType = ZoneSoundType.Default);
    void LeaveConcreteZoneChannel();
    void JoinToTextOnlyChannel(string potencialChannelID);
    /// <summary>
    /// Two overloads let a text-only channel be left either by its ChannelId or by its id string.
    /// </summary>
    void LeaveTextOnlyChannel(ChannelId channelIdToLeave);
    void LeaveTextOnlyChannel(string channelIdToLeave);
    DirrectMessageChannel ActivateDirrectChannel(AccountId remote);
    /// <summary>
    /// setBlock defaults to false, so a plain SetLocalMute call sets only the mute value.
    /// </summary>
    void SetLocalMute(bool value, bool setBlock = false);
    void SetOtherMute(bool value);
    void SetAudioInputDevice(int deviceId);
    void SetAudioOutputDevice(int deviceId);
    void SendMessageToWorldChannel(string message);
}

public interface IPointerHoverUiHandler
{
    void SetPointerOnUIStatus(bool isPointerOnUI);
}

public interface IProgressView
{
    void Show();
    void Hide();
    void SetError(string error);
    void SetProcessType(string value);
    void SetProgressObjectName(string name);
    void SetProgressValue(float progress);
}

/// <summary>A node of the catalog graph (category, armament, manufacturer), linked to the others by tag.</summary>
public interface ICatalogPage
{
    string ID { get; }
    /// <summary>
    /// Both restore methods take the same string-to-page dictionary type, so one page map can be
    /// handed through every page's restore; only the remote path also gets a progress view to
    /// report to.
    /// </summary>
    Task<bool> RestoreFromRemote(Dictionary<string, ICatalogPage> pages, IProgressView progressHandler);
    Task<bool> RestoreFromCache(Dictionary<string, ICatalogPage> pages);
    float GetMediaDataSize();
}

public interface IClickableObject
{
    void OnLocalUserClick();
}

public interface ILookObject
{
    void OnLocalUserStartLook();
    void OnLocalUserLook();
    void OnLocalUserEndLook();
}

public interface INavigatableObject
{
    void OnNavigationStart();
    void OnNavigationProcess(Vector2 delta);
    void OnNavigationEnd();
}

public interface ISitable
{
    bool IsSitting { get; }
    void StandUp();
}

/// <summary>The body that owns the camera target and moves by the current worldview.</summary>
public interface ICameraTargetOwner
{
    Transform CameraTarget { get; }
    Transform Owner { get; }
    CameraTargetOwnerMoveBehaviour OwnerMoveBehaviour { get; }
    void ResetCameraTarget();
    void OnWorldviewChanged(EWorldviewType worldviewType);
    void ApplyZoom(float value);
}

public interface ICameraMoveBehaviour
{
    void UpdateCameraTransform();
    void SetActive(bool isActive);
    void ResetCameraToHead();
}

public interface IMovablePlayer
{
    void OnBodyRotation(float angle, float sensitivity);
    void OnBodyMove(Vector2 direction, float accelerationPercent, bool jump);
    /// <summary>
    /// Flying takes a rotation delta as a Quaternion and a Vector2 mouse sensitivity, unlike
    /// OnBodyRotation, which takes one angle and one float sensitivity.
    /// </summary>
    void OnBodyFly(Vector2 direction, Quaternion deltaRotation, float accelerationPercent, float strongVerticalAcceleration, Vector2 mouseSensivity);
}

/// <summary>A voice room inside a zone: it has its own voice channel.</summary>
public interface IVoiceSubzone
{
    Zone ParentZone { get; }
    string VoiceName { get; }
}

/// <summary>A media file of the cloud that the network content shows.</summary>
public interface INetworkFile
{
    string URI { get; }
    bool IsLoaded { get; }
    Task Load();
    /// <summary>
    /// The playable comes back as object, so callers must cast it to the type they expect.
    /// </summary>
    Task<object> GetPlayable();
}
