/*
 * Wraps a Vivox client for an exhibition. It logs one user in, joins a per-exhibition world text
 * channel, keeps one zone or group channel with audio and text at a time plus a queue of text-only
 * channels, and routes direct and admin messages. Initialize starts the login and polls until the
 * login-state handler sets _isInitialized; EnterExhibition then joins the world channel the same
 * way. Join requests are stored as pending configs, and the property-changed handlers call
 * JoinToChannel and JoinToTextOnlyChannel again until the connected channel matches the pending
 * one. Because of this, only one connect runs at a time, gated by the volatile flags behind
 * CurrentState. Process is meant to be called every frame to push the local visitor's position
 * into a positional channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using VivoxUnity;

using System.ComponentModel;

public class VivoxManager : ICommunicationProvider
{
    private string _tokenIssuer = "YOUR_VIVOX_ISSUER";
    private string _tokenDomain = "mtu1xp.vivox.com";
    private string _tokenKey = "YOUR_VIVOX_TOKEN_KEY";
    private Uri _serverUri = new Uri("https://unity.vivox.com/appconfig/YOUR_VIVOX_ISSUER");
    /// <summary>
    /// Shared by Initialize and EnterExhibition. With 100 ms polls, timer first exceeds 10000 at
    /// 10100, so they give up after the 101st wait.
    /// </summary>
    private int _connectionTimeOutMs = 10000;
    /// <summary>
    /// Lifetime of every login and connect token generated here, ten minutes.
    /// </summary>
    private TimeSpan _tokenExpiration = new TimeSpan (0, 10, 0);
    private bool _isInitialized;
    private Client _vivoxClient;
    private AccountId _vivoxAccount;
    private ILoginSession _vivoxLoginSession;
    /// <summary>
    /// Set only when the world channel's text state reaches Connected and cleared when it reaches
    /// Disconnected; LeaveExhibition polls it until it becomes null.
    /// </summary>
    private IChannelSession _worldExhibitionChannel;
    /// <summary>
    /// The single zone or group channel whose audio and text are both connected. JoinToChannel
    /// disconnects it and waits for ChannelSessionStatePropertyChanged to null it before connecting
    /// another.
    /// </summary>
    private IChannelSession _concreteZoneChannel;
    /// <summary>
    /// Text-only channels whose text state reached Connected. Names still waiting are in
    /// _onlyTextChannelsForConnect, and its first entry is always the next one connected.
    /// </summary>
    private List<IChannelSession> _onlyTextChannels = new List<IChannelSession>();
    /// <summary>
    /// Set through AudioChannelChangedEvent only when the connected zone channel is positional, and
    /// cleared otherwise; Process sends positions only to this channel.
    /// </summary>
    private IChannelSession _currentActivePositionalSoundChannel;
    
    //Volatile - because of before connecting to channel we do delay for give a time to vivox service to initiate
    private volatile bool _waitBeforeConnecting;
    /// <summary>
    /// Each flag is true from the start of a connect until its state handler sees Connected or the
    /// connect callback throws. While any of them is true, CurrentState reports Connecting and new
    /// join calls only update the pending configs.
    /// </summary>
    private volatile bool _isConnectingToWorld;
    private volatile bool _isConnectingToConcrete;
    private volatile bool _isConnectingToTextOnly;

    /// <summary>
    /// Zone requested last, kept even while a group is active so the handlers can rejoin it later.
    /// When _groupChannelConfig is not empty, that config takes priority over this one.
    /// </summary>
    private ChannelConfig _channelForJoin = ChannelConfig.Empty;
    private ChannelConfig _groupChannelConfig = ChannelConfig.Empty;

    /// <summary>
    /// Time.time threshold for the next Process run, moved forward in fixed steps.
    /// </summary>
    private float _nextPosUpdate;
    private readonly float _3dPositionChannelsUpdateDelay = 0.4f;

    private List<string> _onlyTextChannelsForConnect = new List<string>();
    /// <summary>
    /// Direct message channels keyed by remote account. Entries are added by ActivateDirrectChannel
    /// and not removed by this class.
    /// </summary>
    public Dictionary<AccountId, DirrectMessageChannel> DirrectChanels { get; } = new Dictionary<AccountId, DirrectMessageChannel>();
    
    public CommunicationProviderType ProviderType { get { return CommunicationProviderType.Vivox; } }
    
    public event Action<IChannelSession> ConnectedToWorldEvent;
    public event Action<IChannelSession> ConnectedToConcreteZoneEvent;
    public event Action<IChannelSession, bool> ConnectionToTextOnlyChannelStateChangedEvent;
    public event Action<IChannelSession> LeaveConcreteZoneEvent;
    
    public event Action<IChannelSession> AudioChannelChangedEvent;
    public event Action<AccountId, string> DirrectMessageReceiveEvent;
    public event Action<DirrectMessageChannel> DirrectChannelActivated;
    
    public event Action<bool> LocalMicrophoneMuteStatusChanged;
    public event Action<bool> LocalMicrophoneMuteChangesBlocked;
    public event Action<bool> OtherSpeakerMuteStatusChanged;

    public AccountId LocalId { get { return _vivoxAccount; } }
    public ConnectionState CurrentState
    {
        get
        {
            // Reflects only this class's own flags, not the Vivox session, so before login it
            // already reports Connected.
            if (_isConnectingToConcrete || _isConnectingToWorld || _isConnectingToTextOnly || _waitBeforeConnecting)
                return ConnectionState.Connecting;

            return ConnectionState.Connected;
        }
    }

    public ChannelConfig CurrentProcessedChannelConfig => _channelForJoin;
    
    /// <summary>
    /// Usable only after Initialize has created the client.
    /// </summary>
    public IAudioDevices AvaliableInputAudioDevices => _vivoxClient.AudioInputDevices;
    public IAudioDevices AvaliableOutputAudioDevices => _vivoxClient.AudioOutputDevices;
    public IChannelSession WorldExhibitionChannel => _worldExhibitionChannel;
    public IChannelSession CurrentConcreteZoneChannel => _concreteZoneChannel;
    
    public async void OnApplicationQuit()
    {
        // Because this method is async void, the caller regains control at the first await of
        // Uninitialize's logout wait.
        await Uninitialize();
    }
    
    public void Process(float deltaTime)
    {
        // Returning early here also skips advancing _nextPosUpdate, so the check simply repeats on
        // the next frame.
        if (_vivoxClient == null || !_vivoxClient.Initialized || Time.time <= _nextPosUpdate)
            return;

        //Vivox neeed to update position when player changes in cube and in sphere sound зmitters in this case
        if (_currentActivePositionalSoundChannel != null && _currentActivePositionalSoundChannel.AudioState == ConnectionState.Connected
                                                         && CurrentState == ConnectionState.Connected)
        {
            var playerTransform = Singleton<ExhibitionBehaviour>.Instance.LocalVisitor != null
                ? Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.transform : null;

            // Without a local visitor, the method returns before advancing the throttle time, so
            // it retries every frame until one exists.
            if (playerTransform == null)
                return;
                        
            // The player's position is passed both as the speaker position and as the listener
            // position, and its forward and up vectors give the orientation.
            _currentActivePositionalSoundChannel.Set3DPosition(playerTransform.position, playerTransform.position,
                playerTransform.forward, playerTransform.up);
        }

        // The threshold advances from its own previous value, not from Time.time. Starting from 0
        // with Time.time at 2.0, Process runs on five consecutive frames (thresholds 0.4 to 2.0)
        // before throttling takes effect.
        _nextPosUpdate += _3dPositionChannelsUpdateDelay;   //Optimization - not update every frame
    }

    public async Task<bool> Initialize(string userId, string displayName)
    {
        // A repeat call after a successful login returns true without creating a second client.
        if (_isInitialized)
            return true;
        
            _vivoxClient = new Client();
            _vivoxClient.Initialize();            
            // Login completes asynchronously. _isInitialized becomes true in OnLoggedIn when the
            // session state turns LoggedIn, and that is what ends the loop below.
            LoginVivoxUser(userId, displayName);

            var timer = 0;
            while (!_isInitialized)
            {
                await Task.Delay(100);
                timer += 100;
                if (timer > _connectionTimeOutMs)
                {
                    Debug.LogError("Vivox loggin TimeOut");
                    // On timeout the client and the pending login session are left in place; only
                    // false is reported.
                    return false;
                }
            }

            return true;
    }

    public async Task Uninitialize()
    {
        if (!_isInitialized)
            return;

        _isInitialized = false;
	    // Detaches the handlers that LoginVivoxUser and OnLoggedIn attached, so a later Initialize
	    // attaches each one once.
	    AudioChannelChangedEvent -= OnAudioChannelChanged;	

        _vivoxLoginSession.PropertyChanged -= OnLoginSessionPropertyChanged;

        _vivoxLoginSession.DirectedMessages.AfterItemAdded -= OnDirrectMessageReceived;
        _vivoxLoginSession.FailedDirectedMessages.AfterItemAdded -= OnFailedDirectedMessageReceived;
	    
        _vivoxAccount = null;

        // Uninitialize waits without a limit for LoggedOut before tearing down the client.
        // _isInitialized is already false, so join calls made meanwhile return early.
        _vivoxLoginSession.Logout();
        while (_vivoxLoginSession.State != LoginState.LoggedOut)
        {
            await Task.Delay(100);
        }
        
        _vivoxClient.Uninitialize();
	    _vivoxClient = null;
        _vivoxLoginSession = null;
	    // The static cleanup runs last, after the instance and the session references are
	    // released.
	    Client.Cleanup();
    }
    
    public async Task<bool> EnterExhibition(Exhibition exhibition)
    {
        //Join to common exhibition channel (Like WORLD in Rocket league) - for admin messages so on, and IN CASE THE ONLY CHANNEL FOR VOICE for user who not joined to any zone
        JoinToExhibitionWorldChannel($"{exhibition.Data.Id}.World");

        var timer = 0;
        // The flag is cleared by WorldChannelSessionStatePropertyChanged on Connected, or by the
        // connect callback if EndConnect throws; in the second case the loop also ends and the
        // mute below still runs.
        while (_isConnectingToWorld)
        {
            await Task.Delay(100);
            timer += 100;
            if (timer > _connectionTimeOutMs)
            {
                Debug.LogError("Vivox connecting to world channel TimeOut");
                return false;
            }
        }
        
        // The microphone starts muted on entry, with setBlock false so the user can still change
        // it.
        SetLocalMute(true, false);
        return true;
    }
    
    public async Task LeaveExhibition()
    {
        // Each wait ends only when the channel's state handler nulls the field after a disconnect;
        // there is no timeout.
        if (_worldExhibitionChannel != null)
        {
            LeaveChannel(_worldExhibitionChannel.Channel);
            while(_worldExhibitionChannel != null)
            {
                await Task.Delay(100);
            }
        }

        if (_concreteZoneChannel != null)
        {
            LeaveChannel(_concreteZoneChannel.Channel);
            while(_concreteZoneChannel != null)
            {
                await Task.Delay(100);
            }
        }

        if (_onlyTextChannels.Count > 0)
        {
            // Iterates over a copy because OnlyTextChannelStatePropertyChanged removes entries
            // from _onlyTextChannels when they disconnect. The pause spaces out the disconnect
            // requests, and the Clear drops any entries still listed.
            foreach (var textOnlyChannel in _onlyTextChannels.ToList())
            {
                LeaveChannel(textOnlyChannel.Channel);
                await Task.Delay(100);
            }
            _onlyTextChannels.Clear();
        }

        // Resets all pending configs and flags so the next EnterExhibition starts with no queued
        // joins and CurrentState reports Connected.
        _worldExhibitionChannel = null;
        _concreteZoneChannel = null;
        _channelForJoin = ChannelConfig.Empty;
        _groupChannelConfig = ChannelConfig.Empty;

        _waitBeforeConnecting = false;
        _isConnectingToConcrete = false;
        _isConnectingToWorld = false;
        _isConnectingToTextOnly = false;

        // Passing null clears the positional channel, so Process stops sending positions.
        OnAudioChannelChanged(null);
    }
    
    private void LoginVivoxUser(string userId, string displayName)
    {
        _vivoxAccount = new AccountId(_tokenIssuer, userId, _tokenDomain, displayName);
        _vivoxLoginSession = _vivoxClient.GetLoginSession(_vivoxAccount);
        _vivoxLoginSession.PropertyChanged += OnLoginSessionPropertyChanged;

        // Both the token and its expiration are generated locally from _tokenKey. Success is
        // handled by OnLoginSessionPropertyChanged, not by this callback, which only logs an
        // EndLogin exception.
        _vivoxLoginSession.BeginLogin(_serverUri, _vivoxLoginSession.GetLoginToken(_tokenKey, _tokenExpiration), SubscriptionMode.Accept, null, null, null, ar =>
        {
            try {
                _vivoxLoginSession.EndLogin(ar);
            } catch (Exception e) {
                Debug.LogError("Vivox Loggin error: " + e.Message);
            }
        });
    }

    private void OnLoginSessionPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        // Only State changes matter. Uninitialize detaches this handler before logging out, so
        // LoggedOut reaches here only when the session ends some other way.
        if (propertyChangedEventArgs.PropertyName == "State")
        {
            switch ((sender as ILoginSession).State)
            {
                case LoginState.LoggedOut:
                    Debug.LogError("!!!!___Vivox LoggedOut. Maybe some error was");
                    break;
                
                case LoginState.LoggedIn:
                    OnLoggedIn();
                    break;
            }
        }
    }

    private void OnLoggedIn()
    {
        // _isInitialized is set last, so Initialize's polling loop returns only after transmission
        // mode and the message subscriptions are in place.
        AudioChannelChangedEvent += OnAudioChannelChanged;	
        _vivoxLoginSession.SetTransmissionMode(TransmissionMode.All);
        
        _vivoxLoginSession.DirectedMessages.AfterItemAdded += OnDirrectMessageReceived;
        _vivoxLoginSession.FailedDirectedMessages.AfterItemAdded += OnFailedDirectedMessageReceived;

        _isInitialized = true;
    }

    private void JoinToExhibitionWorldChannel(string potencialChannelID)    //Like lobby in Rocket League
    {
        _isConnectingToWorld = true;
        // The world channel is non-positional and connects text without audio, which is why its
        // handler watches only TextState.
        var channelToJoin = new ChannelId(_tokenIssuer, potencialChannelID, _tokenDomain,
            ChannelType.NonPositional);
        var channelSession = _vivoxLoginSession.GetChannelSession(channelToJoin);
        channelSession.PropertyChanged += WorldChannelSessionStatePropertyChanged;
        
        channelSession.BeginConnect(false, true, false, channelSession.GetConnectToken(_tokenKey, _tokenExpiration),

            ar =>
            {
                try {
                    channelSession.EndConnect(ar);
                } catch (Exception e) {
                    _isConnectingToWorld = false;
                    Debug.LogError("Vivox_Join to WORLD chanel (" + channelSession.Channel.Name + ") error:  " + e.Message);
                }
                });
    }
    
    private void WorldChannelSessionStatePropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {        
        // The session is removed from the login session on Disconnected and stored with
        // admin-message handling on Connected; other property changes are ignored.
        IChannelSession channelSession = (IChannelSession)sender;
        
        //Not connect
        if (propertyChangedEventArgs.PropertyName == "TextState")
        {
            if (channelSession.TextState == ConnectionState.Disconnected)
            {
                channelSession.PropertyChanged -= WorldChannelSessionStatePropertyChanged;
                channelSession.MessageLog.AfterItemAdded -= OnAdminMessageReceived;
                _worldExhibitionChannel = null;
                // Deleting the session after unsubscribing means a later EnterExhibition gets a
                // fresh session with handlers attached once.
                _vivoxLoginSession.DeleteChannelSession(channelSession.Channel);
            }
        }

        if (propertyChangedEventArgs.PropertyName == "TextState" && channelSession.TextState == ConnectionState.Connected)
        {
            _worldExhibitionChannel = channelSession;
            _worldExhibitionChannel.MessageLog.AfterItemAdded += OnAdminMessageReceived;
            _isConnectingToWorld = false;
            ConnectedToWorldEvent?.Invoke(channelSession);
        }
    }
    
    public async Task JoinToChannel(string potencialChannelID, bool isChannelMutedByDefault = false, string[] pairedTextOnlyChannels = null, ZoneSoundType soundType = ZoneSoundType.Default)
    {
        if (!_isInitialized)
        {
            return;
        }

        // While a group is active, requests for any other id are only remembered in
        // _channelForJoin and the method returns. Only the group's own chat name is stored as
        // _groupChannelConfig and continues to the connect.
        if (Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group != null)
        {
            if (Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group.ChatName !=  potencialChannelID)
            {
                _channelForJoin = new ChannelConfig() {Id = potencialChannelID, IsMuted = isChannelMutedByDefault, SoundType = soundType};
                return;
            }
            
            _groupChannelConfig = new ChannelConfig() {Id = potencialChannelID, IsMuted = isChannelMutedByDefault, SoundType = soundType};
        }
        else
        {
            _groupChannelConfig = ChannelConfig.Empty;
            _channelForJoin = new ChannelConfig() {Id = potencialChannelID, IsMuted = isChannelMutedByDefault, SoundType = soundType};
        }

        // Paired names are appended to the pending text-only queue, which OnChannelPropertyChanged
        // and the text-only handler drain later.
        if (pairedTextOnlyChannels != null)
        {
            _onlyTextChannelsForConnect.AddRange(pairedTextOnlyChannels);
        }
        
        // If a connect is already running, the configs above are the call's only effect. That
        // connect's handler later compares the connected name with the pending one and calls this
        // method again.
        if (CurrentState == ConnectionState.Connected)
        {
            //Need delay for first join - for vivox to be able to handle first error when cant connet at the beginning of game
            _waitBeforeConnecting = true;
            // During this wait CurrentState reports Connecting, so overlapping calls only
            // overwrite the configs. The configs are read after the wait, so the latest request is
            // the one that gets joined.
            await Task.Delay(3000);
            _waitBeforeConnecting = false;

            // A group join also needs a non-empty _channelForJoin to proceed.
            if (_channelForJoin.IsEmpty)
                return;
            
            // The group channel, when set, takes priority over the zone channel.
            var joiningChannel = _groupChannelConfig.IsEmpty ? _channelForJoin : _groupChannelConfig;
            _isConnectingToConcrete = true;
            if (_concreteZoneChannel != null)
            {
                // Already in the target channel: the flag is cleared and nothing reconnects.
                if (_concreteZoneChannel.Channel.Name == joiningChannel.Id)
                {
                    _isConnectingToConcrete = false;
                    return;
                }

                LeaveChannel(_concreteZoneChannel.Channel);
                // Waits for ChannelSessionStatePropertyChanged to null the field after both audio
                // and text disconnect, so two zone channels are never connected at once.
                while (_concreteZoneChannel != null)
                {
                    await Task.Delay(100);
                }
            }

            ChannelId channelToJoin;
            if (joiningChannel.SoundType == ZoneSoundType.Force_3D)
            {
                Channel3DProperties channel3DProperties = new Channel3DProperties(25, 8, 1.0f, AudioFadeModel.ExponentialByDistance);
                channelToJoin = new ChannelId(_tokenIssuer, joiningChannel.Id, _tokenDomain, ChannelType.Positional, channel3DProperties);
            }
            else
            {
                channelToJoin = new ChannelId(_tokenIssuer, joiningChannel.Id, _tokenDomain,
                    ChannelType.NonPositional);
            }
                        
            var channelSession = _vivoxLoginSession.GetChannelSession(channelToJoin);
            channelSession.PropertyChanged += OnChannelPropertyChanged;

            // Connects audio and text and switches transmission. _isConnectingToConcrete stays
            // true until both states reach Connected or EndConnect throws.
            channelSession.BeginConnect(true, true, true, channelSession.GetConnectToken(_tokenKey, _tokenExpiration),
        
            ar =>
            {
                try
                {
                    channelSession.EndConnect(ar);
                }
                catch (Exception e)
                {
                    _isConnectingToConcrete = false;
                    Debug.LogError("Vivox_Join to chanel (" + channelSession.Channel.Name + ") error:  " + e.Message);
                }
            });
        }

    }

    public void LeaveConcreteZoneChannel()
    {
        if (_concreteZoneChannel == null)
            return;
        
        // Only requests the disconnect; the field is cleared later by
        // ChannelSessionStatePropertyChanged.
        LeaveChannel(_concreteZoneChannel.Channel);
    }

    private void LeaveChannel(ChannelId channelIdToLeave)
    {
        IChannelSession channelSession = _vivoxLoginSession.GetChannelSession(channelIdToLeave);
        channelSession?.Disconnect();
    }
    
    private void LeaveChannel(IChannelSession channelSessionToLeave)
    {
        channelSessionToLeave?.Disconnect();
    }
    
    private void OnChannelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        IChannelSession channelSession = (IChannelSession)sender;
        // Bookkeeping runs first, so _concreteZoneChannel is already updated when the rejoin
        // checks below run.
        ChannelSessionStatePropertyChanged(channelSession, propertyChangedEventArgs);
        
        // Once fully connected, compares the channel name with the current target: the group
        // config while in a group, otherwise _channelForJoin. If they differ, JoinToChannel is
        // called again; this is how requests made during a connect get applied. The call is not
        // awaited.
        if (channelSession.AudioState == ConnectionState.Connected && channelSession.TextState == ConnectionState.Connected)
        {
            if (Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group == null)       //if local user joined to common zone channel
            {   
                if (channelSession.Channel.Name != _channelForJoin.Id)
                {
                    JoinToChannel(_channelForJoin.Id, _channelForJoin.IsMuted, null, _channelForJoin.SoundType);
                }
            }
            else
            {                
                if (_groupChannelConfig.IsEmpty)
                {
                    Debug.LogError("Group channel config is empty then group is alive");
                    // Rebuilds the group target from the group's chat name as an unmuted 2D
                    // channel so the rejoin below has a target.
                    _groupChannelConfig = new ChannelConfig()
                    {
                        Id = Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group.ChatName,
                        SoundType = ZoneSoundType.Force_2D,
                        IsMuted = false
                    };
                }
                
                if (channelSession.Channel.Name != _groupChannelConfig.Id)
                {
                    JoinToChannel(_groupChannelConfig.Id, _groupChannelConfig.IsMuted, null, _groupChannelConfig.SoundType);
                }
            }

            // Starts the next queued text-only join. It connects only if CurrentState is Connected
            // by then.
            if (_onlyTextChannelsForConnect.Count > 0)
                JoinToTextOnlyChannel(_onlyTextChannelsForConnect[0]);
        }
        else
        {
            // Runs on every other state change, including intermediate ones, so a channel
            // configured as muted keeps the microphone muted while it connects.
            if(_channelForJoin.IsMuted)
                SetLocalMute(true, false);
            
            if(_onlyTextChannelsForConnect.Count > 0)
                JoinToTextOnlyChannel(_onlyTextChannelsForConnect[0]);
        }
    }
    
    public async void JoinToTextOnlyChannel(string potencialChannelID)
    {
        if (!_isInitialized)
            return;

        // A name already in the connected list is rejected; a name only queued passes this check.
        var alreadyJoinedChannel = _onlyTextChannels.Find(session => session.Channel.Name == potencialChannelID);

        if (alreadyJoinedChannel != null)
        {
            Debug.LogError($"Only text channel {potencialChannelID} already connected");
            return;
        }
        
        if (!_onlyTextChannelsForConnect.Contains(potencialChannelID))
        {
            _onlyTextChannelsForConnect.Add(potencialChannelID);
        }
        
        // Connects nothing while another connect is running; the queued name is picked up later by
        // the state handlers.
        if (CurrentState == ConnectionState.Connected)
        {
            _waitBeforeConnecting = true;
            await Task.Delay(1000);
            _waitBeforeConnecting = false;
            
            if (_onlyTextChannelsForConnect.Count == 0)
                return;

            // After the one-second wait, the first queued name is connected, which may differ from
            // potencialChannelID. The queue may also have been emptied meanwhile by
            // LeaveTextOnlyChannel.
            var channelName = _onlyTextChannelsForConnect[0];
            _isConnectingToTextOnly = true;
            ChannelId channelToJoin = new ChannelId(_tokenIssuer, channelName, _tokenDomain);
            var channelSession = _vivoxLoginSession.GetChannelSession(channelToJoin);
            channelSession.PropertyChanged += OnlyTextChannelStatePropertyChanged;

            channelSession.BeginConnect(false, true, false, channelSession.GetConnectToken(_tokenKey, _tokenExpiration),
                ar =>
                {
                    try {
                        channelSession.EndConnect(ar);
                    } catch (Exception e) {
                        _isConnectingToTextOnly = false;
                        Debug.LogError("Vivox_Join to text only chanel (" + channelSession.Channel.Name + ") error:  " + e.Message);
                    }
                });
        }
    }
    
    public void LeaveTextOnlyChannel(ChannelId channelIdToLeave)
    {
        IChannelSession channelSession = _vivoxLoginSession.GetChannelSession(channelIdToLeave);
        // The session leaves the connected list immediately. Deleting the session and raising the
        // state event happen later in OnlyTextChannelStatePropertyChanged.
        _onlyTextChannels.Remove(channelSession);
        channelSession?.Disconnect();
    }
    
    public void LeaveTextOnlyChannel(string channelIdToLeave)
    {
        // A connected channel is disconnected; a name that is only queued is just dropped from the
        // queue.
        var channelSession = _onlyTextChannels.Find(session => session.Channel.Name == channelIdToLeave);
        if (channelSession != null)
        {
            LeaveTextOnlyChannel(channelSession.Channel);
            return;
        }
        else
        {
            _onlyTextChannelsForConnect.Remove(channelIdToLeave);
        }
    }
    
    private void OnlyTextChannelStatePropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        IChannelSession channelSession = (IChannelSession)sender;
        
        //Not connect
        if (propertyChangedEventArgs.PropertyName == "TextState")
        {
            // On Disconnected the session is removed and deleted, and listeners receive false.
            if (channelSession.TextState == ConnectionState.Disconnected)
            {
                channelSession.PropertyChanged -= OnlyTextChannelStatePropertyChanged;
                _onlyTextChannels.Remove(channelSession);
                _vivoxLoginSession.DeleteChannelSession(channelSession.Channel);
                ConnectionToTextOnlyChannelStateChangedEvent?.Invoke(channelSession, false);
            }
        }

        if (propertyChangedEventArgs.PropertyName == "TextState" && channelSession.TextState == ConnectionState.Connected)
        {
            // On Connected the name moves from the queue to the connected list before the flag
            // clears. The chain then continues with the next queued name or, once the queue is
            // empty, a JoinToChannel call for _channelForJoin, which returns early if that channel
            // is already connected.
            _onlyTextChannelsForConnect.Remove(channelSession.Channel.Name);
            _onlyTextChannels.Add(channelSession);
            ConnectionToTextOnlyChannelStateChangedEvent?.Invoke(channelSession, true);
            _isConnectingToTextOnly = false;

            if (_onlyTextChannelsForConnect.Count > 0)
            {
                JoinToTextOnlyChannel(_onlyTextChannelsForConnect[0]);
            }
            else
            {
                JoinToChannel(_channelForJoin.Id, _channelForJoin.IsMuted, null, _channelForJoin.SoundType);
            }
        }
    }
    
    private void ChannelSessionStatePropertyChanged(IChannelSession channelSession, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        //Not connect
        if (propertyChangedEventArgs.PropertyName == "AudioState" || propertyChangedEventArgs.PropertyName == "TextState")
        {
            // Acts only when both audio and text are disconnected. LeaveConcreteZoneEvent fires
            // only if the session was the current zone channel; a session that failed before ever
            // connecting is just deleted.
            if (channelSession.AudioState == ConnectionState.Disconnected && channelSession.TextState == ConnectionState.Disconnected)
            {
                channelSession.PropertyChanged -= OnChannelPropertyChanged;
                if (_concreteZoneChannel != null && _concreteZoneChannel.Equals(channelSession))
                {
                    _concreteZoneChannel = null;     //that raw state - before successfull connection (or LeaveChannelEvent - success connect)
                    LeaveConcreteZoneEvent.Invoke(channelSession);
                }
                _vivoxLoginSession.DeleteChannelSession(channelSession.Channel);
            }
        }
        
        // Both states connected makes this the current zone channel. AudioChannelChangedEvent
        // updates the positional channel used by Process, and the connecting flag clears last.
        if (((propertyChangedEventArgs.PropertyName == "AudioState" || propertyChangedEventArgs.PropertyName == "TextState")) 
            && (channelSession.AudioState == ConnectionState.Connected && channelSession.TextState == ConnectionState.Connected))
        {
            _concreteZoneChannel = channelSession;
            ConnectedToConcreteZoneEvent.Invoke(channelSession);
            AudioChannelChangedEvent.Invoke(channelSession);
            _isConnectingToConcrete = false;
        }
    }
    
    private void OnAudioChannelChanged(IChannelSession channel)
    {
        // Only positional channels need position updates; any other channel, or null, stops them.
        if(channel != null && (channel.Channel.Type == ChannelType.Positional))
            _currentActivePositionalSoundChannel = channel;
        else
            _currentActivePositionalSoundChannel = null;
    }

    private void OnDirrectMessageReceived(object sender, QueueItemAddedEventArgs<IDirectedTextMessage> args)
    {        
        // If the sender's string form is a participant key in the world channel, that
        // participant's Account object is used as the dictionary key; otherwise the raw sender is
        // used.
        var senderAccount = _worldExhibitionChannel != null && _worldExhibitionChannel.Participants.ContainsKey(args.Value.Sender.ToString())
            ? _worldExhibitionChannel.Participants[args.Value.Sender.ToString()].Account
            : args.Value.Sender;
        
        // A channel whose tab is not activated, or a missing channel, goes through
        // ActivateDirrectChannel first, which raises DirrectChannelActivated before the message is
        // delivered. In every case DirrectMessageReceiveEvent is raised afterwards.
        if (DirrectChanels.TryGetValue(senderAccount, out var channel))
        {
            if (channel.IsTabActivated)
            {
                channel.OnChannelMessageReceived(senderAccount, args.Value.Message);
            }
            else
            {
                var currentChannel = ActivateDirrectChannel(senderAccount);
                currentChannel.OnChannelMessageReceived(senderAccount, args.Value.Message);
            }
        }
        else
        {
            var currentChannel = ActivateDirrectChannel(senderAccount);
            currentChannel.OnChannelMessageReceived(senderAccount, args.Value.Message);
        }

        DirrectMessageReceiveEvent?.Invoke(senderAccount, args.Value.Message);
    }
    
    private void OnFailedDirectedMessageReceived(object sender, QueueItemAddedEventArgs<IFailedDirectedTextMessage> failedMessage)
    {
        Debug.Log("Failed MSG");
    }
    
    /// <summary>
    /// Returns the existing channel or creates and stores a new one. DirrectChannelActivated is
    /// raised in both cases.
    /// </summary>
    public DirrectMessageChannel ActivateDirrectChannel(AccountId remote)
    {
        if (DirrectChanels.ContainsKey(remote))
        {
            DirrectChannelActivated?.Invoke(DirrectChanels[remote]);
            return DirrectChanels[remote];
        }

        var newChannel = new DirrectMessageChannel(remote, _vivoxAccount, _vivoxLoginSession);
        DirrectChanels.Add(remote, newChannel);
        DirrectChannelActivated?.Invoke(newChannel);

        return newChannel;
    }
    
    public void SetLocalMute(bool value, bool setBlock = false)
    {
        // Muting acts on the client's input devices as a whole, not on one channel. When setBlock
        // is true, the block event is raised with the same value as the mute.
        _vivoxClient.AudioInputDevices.Muted = value;
        LocalMicrophoneMuteStatusChanged.Invoke(value);

        if (!setBlock)
            return;
        
        SetLocalMuteBlock(value);
    }

    public void SetOtherMute(bool value)
    {
        // Mutes all received audio through the client's output devices.
        _vivoxClient.AudioOutputDevices.Muted = value;
        OtherSpeakerMuteStatusChanged.Invoke(value);
    }

    private void SetLocalMuteBlock(bool value)
    {
        LocalMicrophoneMuteChangesBlocked.Invoke(value);
    }

    public void SetAudioInputDevice(int deviceId)
    {
        if (_vivoxClient.AudioInputDevices.AvailableDevices.Count == 0)
            return;
       
        // Out-of-range indexes fall back to the first device: with 3 devices, an index of 5 or -1
        // selects device 0.
        if (deviceId < 0 || deviceId > _vivoxClient.AudioInputDevices.AvailableDevices.Count -1)
            deviceId = 0;
        
        var inputDevice = _vivoxClient.AudioInputDevices.AvailableDevices.ElementAt(deviceId);
        // Selecting the active device again does nothing.
        if (inputDevice == null || inputDevice == _vivoxClient.AudioInputDevices.ActiveDevice)
            return;
        
        _vivoxClient.AudioInputDevices.BeginSetActiveDevice(inputDevice, ar =>
        {
            try {
                _vivoxClient.AudioInputDevices.EndSetActiveDevice(ar);
            } catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            // Logged even when EndSetActiveDevice threw.
            Debug.Log("Microphone changed to " + inputDevice.Name);
        });
    }
    
    public void SetAudioOutputDevice(int deviceId)
    {
        if (_vivoxClient.AudioOutputDevices.AvailableDevices.Count == 0)
            return;
        
        if (deviceId < 0 || deviceId > _vivoxClient.AudioOutputDevices.AvailableDevices.Count -1)
            deviceId = 0;
        
        // The same fallback and same-device checks as SetAudioInputDevice apply here.
        var outputDevice = _vivoxClient.AudioOutputDevices.AvailableDevices.ElementAt(deviceId);
        if (outputDevice == null || outputDevice == _vivoxClient.AudioOutputDevices.ActiveDevice)
            return;
        
        _vivoxClient.AudioOutputDevices.BeginSetActiveDevice(outputDevice, ar =>
        {
            try
            {
                _vivoxClient.AudioOutputDevices.EndSetActiveDevice(ar);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            
            Debug.Log("Output audio changed to " + outputDevice.Name);
        });
    }

    //For exhibition admins to send system message to users
    public void SendMessageToWorldChannel(string message)
    {
        if(string.IsNullOrEmpty(message))
            return;
        
        // Requires the world channel to be connected. The prefix is what OnAdminMessageReceived
        // looks for on the receiving side.
        _worldExhibitionChannel.BeginSendText("::admin::" + message, ar =>
        {
            try {
                _worldExhibitionChannel.EndSendText(ar);
            } catch (Exception e) {
                Debug.LogError("Send Message Error: " + e.Message);
            }
        });
    }
    
    private void OnAdminMessageReceived(object sender, QueueItemAddedEventArgs<IChannelTextMessage> queueItemAddedEventArgs)
    {
        var message = queueItemAddedEventArgs.Value.Message;
        string senderId = queueItemAddedEventArgs.Value.Sender.Name;
        // Messages the local user sent are matched to the local profile; other senders are looked
        // up among visitors by communication id and may resolve to null.
        UserProfile senderProfile = senderId == _vivoxAccount.Name
            ? Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile
            : Singleton<ExhibitionBehaviour>.Instance.GetVisitorByCommunicationId(senderId)?.Profile;
        if (message.StartsWith("::admin::") && senderProfile != null && senderProfile.HasAdminRole)
        {
            // An alert is shown only when the message has the prefix and the sender has the admin
            // role. Remove(0, 9) strips the nine-character "::admin::" prefix before display.
            Singleton<ExhibitionBehaviour>.Instance.UI.ShowAllert(message.Remove(0,9), 10);
        }
    }
}
