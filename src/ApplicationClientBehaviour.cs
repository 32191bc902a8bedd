/*
 * Keeps one TCP connection between the local visitor and the exhibition server. It turns local
 * actions into binary messages and routes incoming messages to the exhibition singleton. Awake
 * builds the client and wires its callbacks, and Update ticks both receive queues and sends
 * keep-alives on a fixed schedule. Connect must finish before JoinExhibition, because most
 * outgoing messages carry the network id, which is only set once a successful join reply arrives.
 * Each message starts with a 4-byte message type followed by fields written in order with
 * BitConverter. The request/reply calls (join, mute status) poll a field that OnDataReceived fills
 * and give up after the connection timeout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Telepathy;
using Tasks.Demo;
using Lanrolin.Network;

public class ApplicationClientBehaviour : MonoBehaviour
{
    /// <summary>
    /// Port used by Connect; set in the inspector.
    /// </summary>
    [SerializeField] private int _networkPortTCP;
    [SerializeField] private ushort _networkPortUDP;

    private string _applicationServerIp;
    /// <summary>
    /// Per-frame limit passed to both Tick calls in Update.
    /// </summary>
    private int _operationsPerUpdateCount = 1000;

    #region TCP

    private Client _clientTCP;
    /// <summary>
    /// Id the server assigns in a successful join reply. It stays -1 until OnJoinExhibitionResult
    /// sets it, so messages built before joining carry -1 as the sender id.
    /// </summary>
    private int _localRuntimeNetworkIdTCP = -1;
    /// <summary>
    /// Shared limit for the polling loops in Connect, JoinExhibition and GetVisitorMuteStatus. At a
    /// 100 ms step this allows about 100 waits.
    /// </summary>
    private int _connectionTimeOutMs = 10_000;
    /// <summary>
    /// Connect resets the next send time to Time.time, and each send moves it on by this many
    /// seconds.
    /// </summary>
    private float _tcpKeepAliveDelaySec = 30;
    private float _tcpKeepAliveNextTime;
    /// <summary>
    /// Cleared before each join request and filled by OnJoinExhibitionResult; JoinExhibition polls
    /// it until it is non-null.
    /// </summary>
    private JoinExhibitionResult _joinExhibitionResult;
    /// <summary>
    /// Remote visitor lookup handed in by the caller of Connect and read by the view-data and emoji
    /// handlers; it is null until Connect runs.
    /// </summary>
    private Dictionary<int, Visitor> _otherVisitorsByNetworkId;
    /// <summary>
    /// Pending mute-status queries keyed by remote id: -1 means waiting, 0 not muted, 1 muted. An
    /// existing key also blocks a second query for the same id.
    /// </summary>
    private Dictionary<int, int> _getVisitorMutedRequests = new Dictionary<int, int>();
    public int LocalMultiplayerID => _localRuntimeNetworkIdTCP;

    private void Awake()
    {
        // In debug mode the client connects to a server on the local machine.
        if (Singleton<LanrolinApplication>.Instance.EnableDebugMode)
        {
            _applicationServerIp = "127.0.0.1";
        }
        else
        {
            _applicationServerIp = LanrolinApplication.RUNTIME_MULTYPLAYER_SERVER_IP;
        }

        _clientTCP = new Client(1500);
        // Receive timeout in milliseconds: 60,000 is one minute.
        _clientTCP.ReceiveTimeout = 60000;

        _clientTCP.OnConnected = () => OnConnectedToServer();
        _clientTCP.OnData = (message) => OnDataReceived(message);
        _clientTCP.OnDataVisitorsView = (message) => OnViewDataReceived(message);
        _clientTCP.OnDisconnected = () => OnDisconnected();
    }

    /// <summary>
    /// Set by the pipe-cleared callback given to Connect. Update consumes it and does the teleport
    /// and alert there, not inside the callback.
    /// </summary>
    private bool _mainPipeWasCleared;

    private void Update()
    {
        if (_mainPipeWasCleared)
        {
            Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.TeleportTo(Singleton<ExhibitionBehaviour>.Instance.CurrentLocation.GetSpawnPoint());
            Singleton<ExhibitionBehaviour>.Instance.UI.ShowAllert(LocalizationManager.GetTranslation("AlertWindow/ReconnectToExhibition"), 5f);
            // Cleared after handling, so each pipe clear produces one teleport and one alert.
            _mainPipeWasCleared = false;
        }

        _clientTCP.Tick(_operationsPerUpdateCount);
        // The visitor-view queue is ticked separately, with the same limit as the main queue.
        _clientTCP.TickViewMessages(_operationsPerUpdateCount);
        if (_clientTCP.Connected)
        {
            // Connect sets the next send time to the connect time, so the first keep-alive goes
            // out on the next connected frame and later ones at +30 s, +60 s and so on. The step
            // is added to the scheduled time, not to the current time.
            if (Time.time > _tcpKeepAliveNextTime)
            {
                SendKeepAlive();
                _tcpKeepAliveNextTime += _tcpKeepAliveDelaySec;
            }
        }
    }

    private void OnApplicationQuit()
    {
        _clientTCP.Disconnect();
    }

    /// <summary>
    /// Stores the visitor lookup, then starts the connection. Any exception from Connect is only
    /// logged, and the method then waits for Connected. With 100 ms steps and a strict &gt; check,
    /// a connection that never comes up returns false after about 10,100 ms.
    /// </summary>
    public async Task<bool> Connect(Dictionary<int, Visitor> otherVisitorsByNetworkId)
    {
        _otherVisitorsByNetworkId = otherVisitorsByNetworkId;

        try
        {
            _clientTCP.Connect(_applicationServerIp, _networkPortTCP, OnMainReceivePipeCleared);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        int timer = 0;
        while (_clientTCP.Connected == false)
        {
            await Task.Delay(100);
            timer+=100;
            if (timer > _connectionTimeOutMs)
            {
                return false;
            }
        }

        // Starts the keep-alive schedule from the moment the connection is confirmed.
        _tcpKeepAliveNextTime = Time.time;
        return true;
    }

    private void OnMainReceivePipeCleared()
    {
        _mainPipeWasCleared = true;
    }

    public void SendKeepAlive()
    {
        SendNetworkMessage(BitConverter.GetBytes((int)MessageType.KEEP_ALIVE));
    }
    /// <summary>
    /// Sends the type followed by the exhibition name as raw UTF-8 with no length prefix, so the
    /// name runs to the end of the message. Clearing the result first keeps an earlier reply from
    /// ending this wait. The loop polls every 10 ms and returns false after about 10,010 ms;
    /// otherwise it returns the reply's success flag.
    /// </summary>
    public async Task<bool> JoinExhibition(string exhibitionName)
    {
        _joinExhibitionResult = null;
        List<byte> tcpData = new List<byte>();
        tcpData.AddRange(BitConverter.GetBytes((int)MessageType.EnterExhibition));
        tcpData.AddRange(Encoding.UTF8.GetBytes(exhibitionName));
        SendNetworkMessage(tcpData.ToArray());

        int timer = 0;
        while (_joinExhibitionResult == null)
        {
            await Task.Delay(10);
            timer += 10;
            if (timer > _connectionTimeOutMs)
            {
                return false;
            }
        }

        return _joinExhibitionResult.IsSuccess;
    }

    /// <summary>
    /// While disconnected, data is dropped without any error. When connected, a refused send logs
    /// the size against the client's maximum and throws, so callers of every Send method can see
    /// that exception.
    /// </summary>
    public void SendNetworkMessage(byte[] data)
    {
        if (_clientTCP.Connected == false)
        {
            return;
        }

        if (_clientTCP.Send(new ArraySegment<byte>(data)) == false)
        {
            Debug.LogError($"Sending TCP error. data size: {data.Length}/{_clientTCP.MaxMessageSize}");
            throw new Exception();
        }
    }

    public void SendNetworkMessageUDP(byte[] data)
    {
    }

    /// <summary>
    /// Layout: type, own network id, then the profile string as UTF-8 to the end.
    /// OnInstantiateRemoteVisitor reads the same layout on receipt and decompresses the text before
    /// JSON parsing.
    /// </summary>
    public void SendLocalVisitorInstance()
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.InstancePlayer)));
        data.AddRange(BitConverter.GetBytes(_localRuntimeNetworkIdTCP));
        data.AddRange(Encoding.UTF8.GetBytes(Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.SerializeForOtherVisitors()));
        SendNetworkMessage(data.ToArray());
    }

    /// <summary>
    /// Layout: type, a 1-byte bool, then the zone id as UTF-8 to the end. Unlike most messages
    /// here, it carries no sender id.
    /// </summary>
    public void SendLocalZoneSwitch(string zoneId, bool enterCollision)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.SwitchArea)));
        data.AddRange(BitConverter.GetBytes(enterCollision));
        data.AddRange(Encoding.UTF8.GetBytes(zoneId));
        SendNetworkMessage(data.ToArray());
    }

    public void SendExpressEmoji(int emojiId)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.ExpressEmoji)));
        data.AddRange(BitConverter.GetBytes(_localRuntimeNetworkIdTCP));
        data.AddRange(BitConverter.GetBytes(emojiId));
        SendNetworkMessage(data.ToArray());
    }

    /// <summary>
    /// The receive path drops BunnyActive messages whose sender id equals the local id, so the
    /// sender's own echo is ignored.
    /// </summary>
    public void SendBunnyActive(bool value)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.BunnyActive)));
        data.AddRange(BitConverter.GetBytes(_localRuntimeNetworkIdTCP));
        data.AddRange(BitConverter.GetBytes(value));
        SendNetworkMessage(data.ToArray());
    }

    public void SendSeatStatus(int seatId, bool notFree)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.SeatStatus)));
        data.AddRange(BitConverter.GetBytes(_localRuntimeNetworkIdTCP));
        data.AddRange(BitConverter.GetBytes(seatId));
        data.AddRange(BitConverter.GetBytes(notFree));
        SendNetworkMessage(data.ToArray());
    }

    /// <summary>
    /// Carries only the stand id. Every receiver, the sender included, calls
    /// OnStandContentListChanged with it.
    /// </summary>
    public void SendStandContentListUpdate(int standId)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.StandContentListUpdate)));
        data.AddRange(BitConverter.GetBytes(standId));
        SendNetworkMessage(data.ToArray());
    }

    /// <summary>
    /// eventData is appended only when active is true. A call with active true and null eventData
    /// throws from List.AddRange.
    /// </summary>
    public void SendEventTeleportChange(bool active, List<byte> eventData = null)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int) MessageType.EventTeleportChanges)));
        data.AddRange(BitConverter.GetBytes(_localRuntimeNetworkIdTCP));
        data.AddRange(BitConverter.GetBytes(active));
        if (active)
        {
            data.AddRange(eventData);
        }
        SendNetworkMessage(data.ToArray());
    }
    #region Сообщения для персонального управления пользователем

    /// <summary>
    /// Personal messages share a header: the PersonalMessage type, the target's remote id, then a
    /// PersonalMessageType int. The target checks the id against its own in OnDataReceived. This
    /// one appends the local id as the place to teleport to.
    /// </summary>
    public void SendTeleportToAdmin(int remoteId)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int) MessageType.PersonalMessage)));
        data.AddRange(BitConverter.GetBytes(remoteId));
        data.AddRange(BitConverter.GetBytes(((int) PersonalMessageType.Teleport)));
        data.AddRange(BitConverter.GetBytes(_localRuntimeNetworkIdTCP));
        SendNetworkMessage(data.ToArray());
    }

    /// <summary>
    /// Carries the point id and index after the header, with no sender id.
    /// </summary>
    public void SendTeleportToInterestPoint(int remoteId, int pointId, int pointIndex)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int) MessageType.PersonalMessage)));
        data.AddRange(BitConverter.GetBytes(remoteId));
        data.AddRange(BitConverter.GetBytes(((int) PersonalMessageType.TeleportToInterestPoint)));
        data.AddRange(BitConverter.GetBytes(pointId));
        data.AddRange(BitConverter.GetBytes(pointIndex));
        SendNetworkMessage(data.ToArray());
    }

    /// <summary>
    /// Kick, mute and unmute carry only the header; the sub-type alone tells the target what to do.
    /// </summary>
    public void SendKickVisitor(int remoteId)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.PersonalMessage)));
        data.AddRange(BitConverter.GetBytes(remoteId));
        data.AddRange(BitConverter.GetBytes(((int)PersonalMessageType.KickVisitor)));
        SendNetworkMessage(data.ToArray());
    }

    public void SendMuteVisitorForAll(int remoteId)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.PersonalMessage)));
        data.AddRange(BitConverter.GetBytes(remoteId));
        data.AddRange(BitConverter.GetBytes(((int)PersonalMessageType.Mute)));
        SendNetworkMessage(data.ToArray());
    }
    public void SendUnMuteVisitorForAll(int remoteId)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.PersonalMessage)));
        data.AddRange(BitConverter.GetBytes(remoteId));
        data.AddRange(BitConverter.GetBytes(((int)PersonalMessageType.UnMute)));
        SendNetworkMessage(data.ToArray());
    }


    /// <summary>
    /// The enter flag comes before groupData, which runs to the end of the message.
    /// </summary>
    public void SendGroupStatus(byte[] groupData, int remoteId, bool enter)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int) MessageType.PersonalMessage)));
        data.AddRange(BitConverter.GetBytes(remoteId));
        data.AddRange(BitConverter.GetBytes(((int) PersonalMessageType.GroupControl)));
        data.AddRange(BitConverter.GetBytes(enter));
        data.AddRange(groupData);
        SendNetworkMessage(data.ToArray());
    }

    public void SendChangeLocationForGroup(int remoteId, int locationId)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.PersonalMessage)));
        data.AddRange(BitConverter.GetBytes(remoteId));
        data.AddRange(BitConverter.GetBytes(((int) PersonalMessageType.ChangeLocationForGroup)));
        data.AddRange(BitConverter.GetBytes(locationId));
        SendNetworkMessage(data.ToArray());
    }

    public void SendGaleryFullscreenStateForGroup(int remoteId, int standId, int slotId, bool isFullscreen)
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.PersonalMessage)));
        data.AddRange(BitConverter.GetBytes(remoteId));
        data.AddRange(BitConverter.GetBytes(((int) PersonalMessageType.GaleryFullscreenStateForGroup)));
        data.AddRange(BitConverter.GetBytes(standId));
        data.AddRange(BitConverter.GetBytes(slotId));
        data.AddRange(BitConverter.GetBytes(isFullscreen));
        SendNetworkMessage(data.ToArray());
    }

    /// <summary>
    /// This is async void, so callers cannot await it; the result arrives only through onCompleted.
    /// A call for an id whose query is still pending returns at once and never calls back. The loop
    /// polls in 100 ms steps until the reply sets 0 or 1, or the timer reaches 10,000 ms. On
    /// timeout onCompleted is not called, and the entry is removed either way so a later query can
    /// start.
    /// </summary>
    public async void GetVisitorMuteStatus(int remoteId, Action<bool> onCompleted)
    {
        if (_getVisitorMutedRequests.ContainsKey(remoteId))
        {
            return;
        }

        _getVisitorMutedRequests.Add(remoteId, -1);

        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.GetVisitorMuteStatus)));
        data.AddRange(BitConverter.GetBytes(remoteId));
        SendNetworkMessage(data.ToArray());

        int timer = 0;
        while (_getVisitorMutedRequests[remoteId] == -1 && timer < _connectionTimeOutMs)
        {
            await Task.Delay(100);
            timer += 100;
        }

        if (_getVisitorMutedRequests[remoteId] != -1)
            onCompleted?.Invoke(_getVisitorMutedRequests[remoteId] > 0);
        _getVisitorMutedRequests.Remove(remoteId);
    }

    #endregion

    /// <summary>
    /// Does nothing when not connected.
    /// </summary>
    public void Disconnect()
    {
        if (_clientTCP.Connected)
        {
            _clientTCP.Disconnect();
        }
    }

    public void LeaveExhibition()
    {
        List<byte> data = new List<byte>();
        data.AddRange(BitConverter.GetBytes(((int)MessageType.LeaveExhibition)));
        SendNetworkMessage(data.ToArray());
    }

    private void OnConnectedToServer()
    {
    }

    /// <summary>
    /// Shows a 3 s alert and waits 4 s, past the alert's lifetime, before leaving the exhibition
    /// and quitting.
    /// </summary>
    private async void OnDisconnected()
    {
        Debug.LogError("TCP disconnected");
        Singleton<ExhibitionBehaviour>.Instance.UI.ShowAllert(LocalizationManager.GetTranslation("AlertWindow/Disconnect"), 3f);
        await Task.Delay(4000);
        Singleton<ExhibitionBehaviour>.Instance.LeaveExhibitionAndQuit();
    }

    /// <summary>
    /// Reads the 4-byte type from the start of the segment's backing array and hands each handler
    /// the offset just after it. Any type not listed throws.
    /// </summary>
    private void OnDataReceived(ArraySegment<byte> bufferSegment)
    {
        int offset = 0;
        MessageType messageType = (MessageType)BitConverter.ToInt32(bufferSegment.Array, offset);
        offset += 4;

        switch (messageType)
        {
            case MessageType.JoinExhibitionResult:
                OnJoinExhibitionResult(bufferSegment.Array, offset);
                break;
            case MessageType.InstancePlayer:
                OnInstantiateRemoteVisitor(bufferSegment, offset);
                break;
            case MessageType.RemoteVisitorLeave:
                OnRemoteVisitorLeave(bufferSegment.Array, offset);
                break;
            case MessageType.SwitchArea:
                Singleton<ExhibitionBehaviour>.Instance.OnLocalVisitorChangeZone(bufferSegment, offset);
                break;
            case MessageType.KEEP_ALIVE:
                break;
            case MessageType.ZoneContentStateSynchronization:
                OnZoneContentSynchronization(bufferSegment, offset);
                break;
            case MessageType.VisitorViewSynchronization:
                break;
            case MessageType.ExpressEmoji:
                OnExpressEmoji(bufferSegment, offset);
                break;
            case MessageType.BunnyActive:
                // Echoes of the local visitor's own message are dropped by comparing the sender id
                // with the local id.
                int remoteId = BitConverter.ToInt32(bufferSegment.Array, offset);
                if (remoteId == _localRuntimeNetworkIdTCP)
                {
                    return;
                }
                Singleton<ExhibitionBehaviour>.Instance.OnBunnyActive(bufferSegment, offset);
                break;
            case MessageType.StandContentListUpdate:
                int standId = BitConverter.ToInt32(bufferSegment.Array, offset);
                Singleton<ExhibitionBehaviour>.Instance.OnStandContentListChanged(standId);
                break;
            case MessageType.EventTeleportChanges:
                remoteId = BitConverter.ToInt32(bufferSegment.Array, offset);
                if (remoteId == _localRuntimeNetworkIdTCP)
                {
                    return;
                }
                Singleton<ExhibitionBehaviour>.Instance.OnTeleportEventChanged(bufferSegment, offset);
                break;
            case MessageType.SeatStatus:
                Singleton<ExhibitionBehaviour>.Instance.OnSeatStatusChanged(bufferSegment, offset);
                break;
            // Reply layout: remote id, then a 1-byte bool. Replies with no pending query are
            // ignored; otherwise storing 0 or 1 ends the waiting GetVisitorMuteStatus loop.
            case MessageType.GetVisitorMuteStatus:
                remoteId = BitConverter.ToInt32(bufferSegment.Array, offset);
                offset += 4;

                bool isMuted = BitConverter.ToBoolean(bufferSegment.Array, offset);

                if (!_getVisitorMutedRequests.ContainsKey(remoteId))
                {
                    break;
                }

                _getVisitorMutedRequests[remoteId] = isMuted ? 1 : 0;
                break;
            case MessageType.PersonalMessage:
                // A personal message addressed to another id is logged and dropped.
                int localVisitorNetworkId = BitConverter.ToInt32(bufferSegment.Array, offset);
                offset += 4;
                if (localVisitorNetworkId != _localRuntimeNetworkIdTCP)
                {
                    Debug.LogError("Incorrect personal message target");
                    break;
                }

                Singleton<ExhibitionBehaviour>.Instance.OnPersonalMessageReceived(bufferSegment, offset);
                break;
            default:
                throw new Exception(String.Format("Unhandled message type: {0}", messageType));
        }
    }

    /// <summary>
    /// Skips the 4-byte type without reading it, then reads the sender id. Data from a visitor not
    /// in the lookup is dropped, and the synchronizer reads from just past both ints.
    /// </summary>
    private void OnViewDataReceived(ArraySegment<byte> bufferSegment)
    {
        int offset = 0;
        offset += 4;
        int remoteVisitorId = BitConverter.ToInt32(bufferSegment.Array, offset);
        offset += 4;

        if (_otherVisitorsByNetworkId.TryGetValue(remoteVisitorId, out var visitor))
        {
            visitor.ViewSynchronizer.OnRemoteDataIncoming(bufferSegment.Array, offset);
        }
    }

    /// <summary>
    /// Reply layout: a 1-byte success flag, then the 4-byte assigned id only on success. The id is
    /// stored before the result field is set, so JoinExhibition never returns true with the id
    /// still at -1.
    /// </summary>
    private void OnJoinExhibitionResult(byte[] data, int offset)
    {
        bool isSuccess = BitConverter.ToBoolean(data, offset);
        offset += 1;
        if (isSuccess)
        {
            _localRuntimeNetworkIdTCP = BitConverter.ToInt32(data, offset);
            _joinExhibitionResult = new JoinExhibitionResult(true);
            return;
        }

        _joinExhibitionResult = new JoinExhibitionResult(false);
        Debug.LogError("Error during join to exhibition.");
    }

    private void OnInstantiateRemoteVisitor(ArraySegment<byte> data, int offset)
    {
        int networkId = BitConverter.ToInt32(data.Array, offset);
        offset += 4;

        // The profile text runs from offset to the segment's Count. It is decompressed, then
        // parsed as JSON.
        UserProfile profile = JsonConvert.DeserializeObject<UserProfile>(StringCompressor.DecompressString(Encoding.UTF8.GetString(data.Array, offset, data.Count - offset)));

        Singleton<ExhibitionBehaviour>.Instance.OnRemoteVisitorInstance(networkId, profile);
    }

    private void OnRemoteVisitorLeave(byte[] data, int offset)
    {
        int networkId = BitConverter.ToInt32(data, offset);

        Singleton<ExhibitionBehaviour>.Instance.OnRemoteVisitorLeave(networkId);
    }

    private void OnZoneContentSynchronization(ArraySegment<byte> data, int offset)
    {
        // Mirrors the layout Zone.SynchronizeContentState writes, where the first int is the zone
        // id. Layer and content id follow, and the content's serialized state is passed on with
        // its offset.
        int visitorId = BitConverter.ToInt32(data.Array, offset);
        offset += 4;

        int layerIndex = BitConverter.ToInt32(data.Array, offset);
        offset += 4;

        int contentIndex = BitConverter.ToInt32(data.Array, offset);
        offset += 4;

        Singleton<ExhibitionBehaviour>.Instance.SetZoneContentStateFromRemote(visitorId, layerIndex, contentIndex, data, offset);
    }

    private void OnExpressEmoji(ArraySegment<byte> bufferSegment, int offset)
    {
        int remoteId = BitConverter.ToInt32(bufferSegment.Array, offset);
        offset += 4;
        int emojiId = BitConverter.ToInt32(bufferSegment.Array, offset);

        // The sender's own emoji comes back and is shown on the local visitor. Emojis from ids not
        // in the lookup are ignored.
        if (remoteId == _localRuntimeNetworkIdTCP)
        {
            Singleton<ExhibitionBehaviour>.Instance.ExpressEmojiVisual(emojiId);
        }
        else
        {
            if (_otherVisitorsByNetworkId.TryGetValue(remoteId, out var visitor))
            {
                Singleton<ExhibitionBehaviour>.Instance.ExpressEmojiVisual(emojiId, visitor);
            }
        }
    }

    #endregion
}

/// <summary>
/// Reply holder for the join request. In _joinExhibitionResult, null means still waiting and any
/// instance means answered.
/// </summary>
public class JoinExhibitionResult
{
    public bool IsSuccess { get; }

    public JoinExhibitionResult(bool success)
    {
        IsSuccess = success;
    }
}
