namespace Tasks.Demo
{
    /// <summary>The runtime server's message types: an int32 at the head of every message.</summary>
    public enum MessageType
    {
        KEEP_ALIVE = 0,
        EnterExhibition = 1,
        JoinExhibitionResult = 2,
        InstancePlayer = 3,
        RemoteVisitorLeave = 4,
        LeaveExhibition = 5,
        SwitchArea = 6,
        ZoneContentStateSynchronization = 7,
        VisitorViewSynchronization = 8,
        ExpressEmoji = 9,
        BunnyActive = 10,
        StandContentListUpdate = 11,
        EventTeleportChanges = 12,
        SeatStatus = 13,
        GetVisitorMuteStatus = 14,
        PersonalMessage = 15
    }
}

/// <summary>The kinds of a PersonalMessage; the sender's and the receiver's names of one message share its value.</summary>
public enum PersonalMessageType
{
    Teleport = 0,
    TeleportToAdmin = Teleport,
    TeleportToInterestPoint = 1,
    KickVisitor = 2,
    KickFromExhibition = KickVisitor,
    Mute = 3,
    MuteForAll = Mute,
    UnMute = 4,
    UnmuteForAll = UnMute,
    GroupControl = 5,
    GroupStatus = GroupControl,
    ChangeLocationForGroup = 6,
    ChangeLocationWithGroup = ChangeLocationForGroup,
    GaleryFullscreenStateForGroup = 7,
    ChangeGaleryFullscreenMode = GaleryFullscreenStateForGroup
}
