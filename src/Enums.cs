/// <summary>
/// Shared enumerations for the client: zone sound mode, voice provider, exhibition type, the local
/// user's access role, camera view type, input actions, animation and video states, gallery and
/// catalog resource types, armament selection source, model display mode, QR scan mode and the
/// app's UI state. Some names are aliases: DefaultCenterZoom equals None, UNKNOWN equals NONE and
/// Photo equals Image, so each pair compares equal. VideoState is backed by a byte, and
/// ExhibitionAccessRole fixes its values 0 to 4 to match the ints the cloud sends.
/// </summary>
public enum ZoneSoundType
{
    Default,
    Force_3D,
    Force_2D
}

public enum CommunicationProviderType
{
    SIP,
    Vivox
}

public enum ExhibitionType
{
    NONE,
    Public,
    Private,
    Demo
}

/// <summary>The local user's role in an exhibition, as the cloud sends it (an int).</summary>
public enum ExhibitionAccessRole
{
    Visitor = 0,
    Speaker = 1,
    Admin = 2,
    GrandMaster = 3,
    Operator = 4
}

public enum EWorldviewType
{
    None,
    FirstPerson,
    ThirdPerson,
    FreeLookAutorotate,
    FreeLookManualRotate,
    Operator,
    PhotoMode,
    DefaultCenterZoom = None
}

public enum EInputActionType
{
    HorizontalDirection,
    VerticalDirection,
    LookDelta,
    Boost,
    Zoom,
    Jump
}

public enum LanrolinAnimationState
{
    Playing,
    Finished,
    Stopped
}

public enum VideoState : byte
{
    VideoReady,
    VideoPlaying,
    VideoPaused,
    VideoStopped,
    FinishedPlaying
}

public enum EScreenGaleryResourceType
{
    Uncknown,
    Image,
    Video,
    PDF
}

public enum CatalogElementType
{
    NONE,
    UNKNOWN = NONE,
    Category,
    Armament
}

/// <summary>Where an armament card was opened from: it decides where its back button leads.</summary>
public enum ArmamentSelectFilter
{
    NONE,
    ByManufacturer,
    ByCategory,
    ByExcursionManufacturer,
    Finder,
    Lectoriy,
    LectoriyManufacturer
}

public enum ShowingModelMode
{
    Simple,
    AR
}

public enum QRScanningMode
{
    Armament,
    NavigationAR
}

public enum ApplicationUIState
{
    MainMenu,
    Catalog,
    AboutApplication,
    Navigation,
    Lectoriy,
    Excursions
}

public enum GaleryResourceType
{
    Image,
    Photo = Image,
    Video
}
