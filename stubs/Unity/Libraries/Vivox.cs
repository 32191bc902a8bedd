// Stand-in for the VivoxUnity SDK (voice and text chat): logins, channels and their participants (keyed by
// AccountId.ToString()), channel text delivered to every session in the channel (the sender's too), directed messages
// to the recipient's login session, speaking and mute flags, two input and two output devices (the first active).
// No sound is carried. Events are raised on the main thread, as the SDK does. Sessions meet in the voice and text
// service stand-in (VoiceService is its client side).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityStandIn;

namespace VivoxUnity
{
    public enum ChannelType { NonPositional = 0, Positional = 1, Echo = 2 }
    public enum AudioFadeModel { None = 0, InverseByDistance = 1, LinearByDistance = 2, ExponentialByDistance = 3 }
    public enum ConnectionState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }
    public enum LoginState { LoggedOut = 0, LoggingIn = 1, LoggedIn = 2, LoggingOut = 3 }
    public enum SubscriptionMode { Accept = 0, Block = 1, Defer = 2 }
    public enum TransmissionMode { None = 0, Single = 1, All = 2 }

    public class VivoxConfig { }

    public class AccountId : IEquatable<AccountId>
    {
        public AccountId(string issuer, string name, string domain, string displayname = null, string[] spokenLanguages = null, string environmentId = null)
        {
            Issuer = issuer; Name = name; Domain = domain; DisplayName = displayname;
        }
        public string Issuer { get; }
        public string Name { get; }
        public string Domain { get; }
        public string DisplayName { get; }
        public bool IsEmpty => string.IsNullOrEmpty(Name);
        public override string ToString() => $"sip:.{Issuer}.{Name}.@{Domain}";
        public bool Equals(AccountId other) => other is not null && ToString() == other.ToString();
        public override bool Equals(object obj) => obj is AccountId a && Equals(a);
        public override int GetHashCode() => ToString().GetHashCode();
    }

    public class Channel3DProperties
    {
        /// <summary>
        /// The fade intensity argument is not stored here. The SDK's Channel3DProperties keeps it
        /// and exposes it as AudioFadeIntensityByDistance.
        /// </summary>
        public Channel3DProperties(int audibleDistance, int conversationalDistance, float audioFadeIntensityByDistanceaudio, AudioFadeModel audioFadeModel)
        {
            AudibleDistance = audibleDistance; ConversationalDistance = conversationalDistance; AudioFadeModel = audioFadeModel;
        }
        public int AudibleDistance { get; }
        public int ConversationalDistance { get; }
        public AudioFadeModel AudioFadeModel { get; }
    }

    public class ChannelId : IEquatable<ChannelId>
    {
        public ChannelId(string issuer, string name, string domain, ChannelType type = ChannelType.NonPositional, Channel3DProperties properties = null, string environmentId = null)
        {
            Issuer = issuer; Name = name; Domain = domain; Type = type; Properties = properties;
        }
        public string Issuer { get; }
        public string Name { get; }
        public string Domain { get; }
        public ChannelType Type { get; }
        public Channel3DProperties Properties { get; }
        public bool IsEmpty => string.IsNullOrEmpty(Name);
        public override string ToString() => $"sip:confctl-{(Type == ChannelType.Positional ? "d" : "g")}-{Issuer}.{Name}@{Domain}";
        public bool Equals(ChannelId other) => other is not null && ToString() == other.ToString();
        public override bool Equals(object obj) => obj is ChannelId c && Equals(c);
        public override int GetHashCode() => ToString().GetHashCode();
    }

    public class QueueItemAddedEventArgs<T> : EventArgs
    {
        public QueueItemAddedEventArgs(T value) { Value = value; }
        public T Value { get; }
    }

    public class KeyEventArg<T> : EventArgs
    {
        public KeyEventArg(T key) { Key = key; }
        public T Key { get; }
    }

    public class ValueEventArg<TK, TV> : EventArgs
    {
        public ValueEventArg(TK key, TV value, string propertyName) { Key = key; Value = value; PropertyName = propertyName; }
        public TK Key { get; }
        public TV Value { get; }
        public string PropertyName { get; }
    }

    public interface IReadOnlyQueue<T> : IEnumerable<T>
    {
        event EventHandler<QueueItemAddedEventArgs<T>> AfterItemAdded;
        int Count { get; }
    }

    public interface IReadOnlyHashSet<T> : IEnumerable<T>
    {
        bool Contains(T key);
        int Count { get; }
    }

    public interface IReadOnlyDictionary<TKey, TValue> : IEnumerable<TValue>
    {
        event EventHandler<KeyEventArg<TKey>> AfterKeyAdded;
        event EventHandler<KeyEventArg<TKey>> BeforeKeyRemoved;
        event EventHandler<ValueEventArg<TKey, TValue>> AfterValueUpdated;
        TValue this[TKey key] { get; }
        bool ContainsKey(TKey key);
        int Count { get; }
        ICollection<TKey> Keys { get; }
    }

    public interface IParticipant
    {
        AccountId Account { get; }
        string Key { get; }
        IChannelSession ParentChannelSession { get; }
        bool IsSelf { get; }
        bool InAudio { get; }
        bool InText { get; }
        bool SpeechDetected { get; }
        bool LocalMute { get; set; }
        bool IsMutedForAll { get; }
    }

    public interface IChannelTextMessage
    {
        AccountId Sender { get; }
        string Message { get; }
        DateTime ReceivedTime { get; }
        IChannelSession ChannelSession { get; }
    }

    public interface IDirectedTextMessage
    {
        AccountId Sender { get; }
        string Message { get; }
        DateTime ReceivedTime { get; }
    }

    public interface IFailedDirectedTextMessage
    {
        AccountId Sender { get; }
        string RequestId { get; }
        int StatusCode { get; }
    }

    public interface IChannelSession : INotifyPropertyChanged
    {
        ChannelId Channel { get; }
        ChannelId Key { get; }
        ILoginSession Parent { get; }
        ConnectionState AudioState { get; }
        ConnectionState TextState { get; }
        ConnectionState ChannelState { get; }
        IReadOnlyDictionary<string, IParticipant> Participants { get; }
        IReadOnlyQueue<IChannelTextMessage> MessageLog { get; }
        IAsyncResult BeginConnect(bool connectAudio, bool connectText, bool switchTransmission, string accessToken, AsyncCallback callback);
        void EndConnect(IAsyncResult result);
        string GetConnectToken(string tokenSigningKey, TimeSpan tokenExpirationDuration);
        IAsyncResult Disconnect(AsyncCallback callback = null);
        void Set3DPosition(UnityEngine.Vector3 speakerPos, UnityEngine.Vector3 listenerPos, UnityEngine.Vector3 listenerAtOrient, UnityEngine.Vector3 listenerUpOrient);
        IAsyncResult BeginSendText(string message, AsyncCallback callback);
        void EndSendText(IAsyncResult result);
    }

    public interface ILoginSession : INotifyPropertyChanged
    {
        AccountId LoginSessionId { get; }
        LoginState State { get; }
        IReadOnlyDictionary<ChannelId, IChannelSession> ChannelSessions { get; }
        IReadOnlyQueue<IDirectedTextMessage> DirectedMessages { get; }
        IReadOnlyQueue<IFailedDirectedTextMessage> FailedDirectedMessages { get; }
        IAsyncResult BeginLogin(Uri server, string accessToken, SubscriptionMode subscriptionMode, IReadOnlyHashSet<AccountId> presenceSubscriptions,
            IReadOnlyHashSet<AccountId> blockedPresenceSubscriptions, IReadOnlyHashSet<AccountId> allowedPresenceSubscriptions, AsyncCallback callback);
        void EndLogin(IAsyncResult result);
        string GetLoginToken(string tokenSigningKey, TimeSpan tokenExpirationDuration);
        void Logout();
        void SetTransmissionMode(TransmissionMode mode, ChannelId singleChannel = null);
        IChannelSession GetChannelSession(ChannelId channelId);
        void DeleteChannelSession(ChannelId channelId);
        IAsyncResult BeginSendDirectedMessage(AccountId accountId, string message, AsyncCallback callback);
        void EndSendDirectedMessage(IAsyncResult result);
    }

    public interface IAudioDevice
    {
        string Name { get; }
        string Key { get; }
    }

    public interface IAudioDevices
    {
        IReadOnlyDictionary<string, IAudioDevice> AvailableDevices { get; }
        IAudioDevice ActiveDevice { get; }
        bool Muted { get; set; }
        IAsyncResult BeginSetActiveDevice(IAudioDevice device, AsyncCallback callback);
        void EndSetActiveDevice(IAsyncResult result);
    }

    public class VxTokenGen
    {
        /// <summary>
        /// The token is only the Base64 of the issuer, action, user and conference joined by
        /// colons. It is not signed, and tokenKey and expiration are ignored. The SDK's VxTokenGen
        /// signs its tokens with the key and gives them an expiry time.
        /// </summary>
        public virtual string GetToken(string issuer = null, TimeSpan? expiration = null, string userUri = null, string action = null,
            string tokenKey = null, string conferenceUri = null, string fromUserUri = null) =>
            Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{issuer}:{action}:{userUri ?? fromUserUri}:{conferenceUri}"));
    }

    public class Client
    {
        public bool Initialized { get; private set; }
        public IAudioDevices AudioInputDevices { get; } = new AudioDevices("Default Microphone", "Headset Microphone");
        public IAudioDevices AudioOutputDevices { get; } = new AudioDevices("Default Speakers", "Headphones");
        readonly Dictionary<AccountId, LoginSession> _sessions = new Dictionary<AccountId, LoginSession>();

        public void Initialize(VivoxConfig config = null) => Initialized = true;
        public void Uninitialize()
        {
            foreach (LoginSession session in _sessions.Values) session.Logout();
            _sessions.Clear();
            Initialized = false;
        }
        public static void Cleanup() { }
        public ILoginSession GetLoginSession(AccountId accountId)
        {
            if (!_sessions.TryGetValue(accountId, out LoginSession session)) _sessions[accountId] = session = new LoginSession(accountId, this);
            return session;
        }
    }

    // ---- the stand-in's own implementation ----

    internal sealed class Completed : IAsyncResult
    {
        public Completed(Exception error = null) { Error = error; }
        public Exception Error { get; private set; }
        public object AsyncState => null;
        public System.Threading.WaitHandle AsyncWaitHandle { get; } = new System.Threading.ManualResetEvent(true);
        public bool CompletedSynchronously => false;
        public bool IsCompleted => true;
        public static void End(IAsyncResult result) { if (result is Completed { Error: not null } c) throw c.Error; }
        /// <summary>Completes on the main thread in a later frame, as the SDK's callbacks do.</summary>
        public static IAsyncResult Later(AsyncCallback callback, Action work)
        {
            var result = new Completed();
            Host.Post(() =>
            {
                try { work?.Invoke(); }
                catch (Exception e) { result.Error = e; }
                callback?.Invoke(result);
            });
            return result;
        }
    }

    internal sealed class Queue<T> : IReadOnlyQueue<T>
    {
        readonly List<T> _items = new List<T>();
        public event EventHandler<QueueItemAddedEventArgs<T>> AfterItemAdded;
        public int Count => _items.Count;
        public void Enqueue(T item)
        {
            _items.Add(item);
            AfterItemAdded?.Invoke(this, new QueueItemAddedEventArgs<T>(item));
        }
        public IEnumerator<T> GetEnumerator() => _items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class Map<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
    {
        readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();
        readonly List<TKey> _order = new List<TKey>();
        public event EventHandler<KeyEventArg<TKey>> AfterKeyAdded;
        public event EventHandler<KeyEventArg<TKey>> BeforeKeyRemoved;
        public event EventHandler<ValueEventArg<TKey, TValue>> AfterValueUpdated;
        public TValue this[TKey key] => _items[key];
        public bool ContainsKey(TKey key) => _items.ContainsKey(key);
        public int Count => _items.Count;
        public ICollection<TKey> Keys => _order.ToList();
        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);
        public void Add(TKey key, TValue value)
        {
            if (_items.ContainsKey(key)) return;
            _items[key] = value;
            _order.Add(key);
            Raise(() => AfterKeyAdded?.Invoke(this, new KeyEventArg<TKey>(key)));
        }
        public void Remove(TKey key)
        {
            if (!_items.ContainsKey(key)) return;
            Raise(() => BeforeKeyRemoved?.Invoke(this, new KeyEventArg<TKey>(key)));
            _items.Remove(key);
            _order.Remove(key);
        }
        public void Updated(TKey key, string propertyName)
        {
            if (_items.TryGetValue(key, out TValue value)) Raise(() => AfterValueUpdated?.Invoke(this, new ValueEventArg<TKey, TValue>(key, value, propertyName)));
        }
        /// <summary>A handler's exception is logged and the change goes on, as in the SDK's event pump.</summary>
        static void Raise(Action raise)
        {
            try { raise(); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }
        public void Clear() { foreach (TKey key in _order.ToList()) Remove(key); }
        public IEnumerator<TValue> GetEnumerator() => _order.Select(k => _items[k]).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class AudioDevice : IAudioDevice
    {
        public AudioDevice(string name) { Name = name; Key = name; }
        public string Name { get; }
        public string Key { get; }
    }

    internal sealed class AudioDevices : IAudioDevices
    {
        readonly Map<string, IAudioDevice> _devices = new Map<string, IAudioDevice>();
        public AudioDevices(params string[] names)
        {
            foreach (string name in names) _devices.Add(name, new AudioDevice(name));
            ActiveDevice = _devices[names[0]];
        }
        public IReadOnlyDictionary<string, IAudioDevice> AvailableDevices => _devices;
        public IAudioDevice ActiveDevice { get; private set; }
        public bool Muted { get; set; }
        public IAsyncResult BeginSetActiveDevice(IAudioDevice device, AsyncCallback callback)
        {
            if (device == null || !_devices.ContainsKey(device.Key)) throw new ArgumentException("Unknown audio device");
            return Completed.Later(callback, () => ActiveDevice = device);
        }
        public void EndSetActiveDevice(IAsyncResult result) => Completed.End(result);
    }

    internal sealed class ChannelMessage : IChannelTextMessage, IDirectedTextMessage
    {
        public AccountId Sender { get; set; }
        public string Message { get; set; }
        public DateTime ReceivedTime { get; set; } = DateTime.Now;
        public IChannelSession ChannelSession { get; set; }
    }

    internal sealed class Participant : IParticipant
    {
        readonly ChannelSession _channel;
        bool _localMute, _speech;
        public Participant(ChannelSession channel, AccountId account, bool isSelf) { _channel = channel; Account = account; IsSelf = isSelf; }
        public AccountId Account { get; }
        public string Key => Account.ToString();
        public IChannelSession ParentChannelSession => _channel;
        public bool IsSelf { get; }
        public bool InAudio => _channel.AudioState == ConnectionState.Connected;
        public bool InText => _channel.TextState == ConnectionState.Connected;
        public bool IsMutedForAll { get; internal set; }
        public bool SpeechDetected
        {
            get => _speech;
            internal set { if (_speech == value) return; _speech = value; _channel.ParticipantMap.Updated(Key, nameof(SpeechDetected)); }
        }
        public bool LocalMute
        {
            get => _localMute;
            set { if (_localMute == value) return; _localMute = value; _channel.ParticipantMap.Updated(Key, nameof(LocalMute)); }
        }
    }

    internal sealed class ChannelSession : IChannelSession
    {
        readonly LoginSession _login;
        internal readonly Map<string, IParticipant> ParticipantMap = new Map<string, IParticipant>();
        readonly Queue<IChannelTextMessage> _messages = new Queue<IChannelTextMessage>();
        ConnectionState _audio, _text;

        public ChannelSession(LoginSession login, ChannelId channel) { _login = login; Channel = channel; }
        public event PropertyChangedEventHandler PropertyChanged;
        public ChannelId Channel { get; }
        public ChannelId Key => Channel;
        public ILoginSession Parent => _login;
        internal AccountId Account => _login.LoginSessionId;
        public ConnectionState AudioState { get => _audio; private set { if (_audio == value) return; _audio = value; Changed(nameof(AudioState)); } }
        public ConnectionState TextState { get => _text; private set { if (_text == value) return; _text = value; Changed(nameof(TextState)); } }
        public ConnectionState ChannelState => _audio == ConnectionState.Connected || _text == ConnectionState.Connected ? ConnectionState.Connected : ConnectionState.Disconnected;
        public IReadOnlyDictionary<string, IParticipant> Participants => ParticipantMap;
        public IReadOnlyQueue<IChannelTextMessage> MessageLog => _messages;
        internal bool WantsAudio;
        void Changed(string property) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));

        /// <summary>
        /// The access token and switchTransmission are ignored, so any token is accepted here,
        /// including an empty or expired one. The Vivox service rejects a connect whose token does
        /// not check out.
        /// </summary>
        public IAsyncResult BeginConnect(bool connectAudio, bool connectText, bool switchTransmission, string accessToken, AsyncCallback callback)
        {
            if (_login.State != LoginState.LoggedIn) throw new InvalidOperationException("The login session is not logged in");
            if (!connectAudio && !connectText) throw new ArgumentException("Connect audio, text or both");
            WantsAudio = connectAudio;
            if (connectAudio) AudioState = ConnectionState.Connecting;
            if (connectText) TextState = ConnectionState.Connecting;
            return Completed.Later(callback, () =>
            {
                VoiceService.Join(this);
                if (connectAudio) AudioState = ConnectionState.Connected;
                if (connectText) TextState = ConnectionState.Connected;
            });
        }
        public void EndConnect(IAsyncResult result) => Completed.End(result);
        public string GetConnectToken(string tokenSigningKey, TimeSpan tokenExpirationDuration) =>
            new VxTokenGen().GetToken(Channel.Issuer, tokenExpirationDuration, Account.ToString(), "join", tokenSigningKey, Channel.ToString());

        public IAsyncResult Disconnect(AsyncCallback callback = null)
        {
            if (AudioState == ConnectionState.Connected) AudioState = ConnectionState.Disconnecting;
            if (TextState == ConnectionState.Connected) TextState = ConnectionState.Disconnecting;
            return Completed.Later(callback, () =>
            {
                VoiceService.Leave(this);
                ParticipantMap.Clear();
                AudioState = ConnectionState.Disconnected;
                TextState = ConnectionState.Disconnected;
            });
        }

        /// <summary>
        /// Only the speaker position is kept. The listener position and both orientations are
        /// dropped, and the SDK uses them to place the listener for positional audio.
        /// </summary>
        public void Set3DPosition(UnityEngine.Vector3 speakerPos, UnityEngine.Vector3 listenerPos, UnityEngine.Vector3 listenerAtOrient, UnityEngine.Vector3 listenerUpOrient) => Position = speakerPos;
        internal UnityEngine.Vector3 Position;

        public IAsyncResult BeginSendText(string message, AsyncCallback callback)
        {
            if (TextState != ConnectionState.Connected) throw new InvalidOperationException("The channel's text is not connected");
            return Completed.Later(callback, () => VoiceService.SendText(this, message));
        }
        public void EndSendText(IAsyncResult result) => Completed.End(result);

        internal void Joined(AccountId account) => ParticipantMap.Add(account.ToString(), new Participant(this, account, account.Equals(Account)));
        internal void Left(AccountId account) => ParticipantMap.Remove(account.ToString());
        internal void Received(AccountId sender, string message) => _messages.Enqueue(new ChannelMessage { Sender = sender, Message = message, ChannelSession = this });
        internal void SpeakingChanged(AccountId account, bool speaking)
        {
            if (ParticipantMap.TryGetValue(account.ToString(), out IParticipant p)) ((Participant)p).SpeechDetected = speaking;
        }
    }

    internal sealed class LoginSession : ILoginSession
    {
        readonly Client _client;
        readonly Map<ChannelId, IChannelSession> _channels = new Map<ChannelId, IChannelSession>();
        readonly Queue<IDirectedTextMessage> _directed = new Queue<IDirectedTextMessage>();
        readonly Queue<IFailedDirectedTextMessage> _failed = new Queue<IFailedDirectedTextMessage>();
        LoginState _state;

        public LoginSession(AccountId account, Client client) { LoginSessionId = account; _client = client; }
        public event PropertyChangedEventHandler PropertyChanged;
        public AccountId LoginSessionId { get; }
        public LoginState State { get => _state; private set { if (_state == value) return; _state = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State))); } }
        public IReadOnlyDictionary<ChannelId, IChannelSession> ChannelSessions => _channels;
        public IReadOnlyQueue<IDirectedTextMessage> DirectedMessages => _directed;
        public IReadOnlyQueue<IFailedDirectedTextMessage> FailedDirectedMessages => _failed;
        public TransmissionMode Transmission { get; private set; } = TransmissionMode.Single;
        internal bool MicrophoneMuted => _client.AudioInputDevices.Muted;

        public IAsyncResult BeginLogin(Uri server, string accessToken, SubscriptionMode subscriptionMode, IReadOnlyHashSet<AccountId> presenceSubscriptions,
            IReadOnlyHashSet<AccountId> blockedPresenceSubscriptions, IReadOnlyHashSet<AccountId> allowedPresenceSubscriptions, AsyncCallback callback)
        {
            if (State != LoginState.LoggedOut) throw new InvalidOperationException("Already logged in");
            State = LoginState.LoggingIn;
            return Completed.Later(callback, () =>
            {
                try { VoiceService.Login(this); }
                catch (Exception) { State = LoginState.LoggedOut; throw; }
                State = LoginState.LoggedIn;
            });
        }
        public void EndLogin(IAsyncResult result) => Completed.End(result);
        public string GetLoginToken(string tokenSigningKey, TimeSpan tokenExpirationDuration) =>
            new VxTokenGen().GetToken(LoginSessionId.Issuer, tokenExpirationDuration, LoginSessionId.ToString(), "login", tokenSigningKey);

        public void Logout()
        {
            if (State == LoginState.LoggedOut) return;
            State = LoginState.LoggingOut;
            Host.Post(() =>
            {
                foreach (IChannelSession channel in _channels.ToList()) VoiceService.Leave((ChannelSession)channel);
                _channels.Clear();
                VoiceService.Logout(this);
                State = LoginState.LoggedOut;
            });
        }

        /// <summary>
        /// singleChannel is ignored, so Single does not pick a channel here. In the SDK, Single
        /// sends the microphone only to the given channel.
        /// </summary>
        public void SetTransmissionMode(TransmissionMode mode, ChannelId singleChannel = null) => Transmission = mode;

        public IChannelSession GetChannelSession(ChannelId channelId)
        {
            if (channelId == null) return null;
            if (!_channels.TryGetValue(channelId, out IChannelSession session))
            {
                session = new ChannelSession(this, channelId);
                _channels.Add(channelId, session);
            }
            return session;
        }

        public void DeleteChannelSession(ChannelId channelId)
        {
            if (_channels.TryGetValue(channelId, out IChannelSession session) && session.ChannelState == ConnectionState.Connected)
                VoiceService.Leave((ChannelSession)session);
            _channels.Remove(channelId);
        }

        public IAsyncResult BeginSendDirectedMessage(AccountId accountId, string message, AsyncCallback callback)
        {
            if (State != LoginState.LoggedIn) throw new InvalidOperationException("Not logged in");
            return Completed.Later(callback, () => VoiceService.SendDirected(this, accountId, message));
        }
        public void EndSendDirectedMessage(IAsyncResult result) => Completed.End(result);

        internal void ReceivedDirected(AccountId sender, string message) => _directed.Enqueue(new ChannelMessage { Sender = sender, Message = message });
        internal void DirectedFailed(AccountId target) => _failed.Enqueue(new FailedMessage { Sender = target, RequestId = Guid.NewGuid().ToString(), StatusCode = 404 });
        internal IEnumerable<ChannelSession> Channels => _channels.Cast<ChannelSession>();
    }

    internal sealed class FailedMessage : IFailedDirectedTextMessage
    {
        public AccountId Sender { get; set; }
        public string RequestId { get; set; }
        public int StatusCode { get; set; }
    }
}
