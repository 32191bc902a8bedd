// Stand-in for the exhibition runtime server (TCP, the Telepathy fork's framing: [int32 big-endian length][byte pipe]
// [payload]; pipe 1 carries the visitors' view messages). Rooms per exhibition, network ids, join results, visitors'
// instances to each other, leaves, view sync relay, zone switches with the zone's content snapshot (and the zone a new
// visitor stands in), content relayed to the zone's visitors, emoji,
// bunny, seat, stand list and event teleport relays, personal messages to their target, mute status.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StandInServers
{
    public class RuntimeServer
    {
        // the client's MessageType values (src/Tasks.Demo/MessageType.cs)
        public enum Message
        {
            KeepAlive = 0, EnterExhibition = 1, JoinExhibitionResult = 2, InstancePlayer = 3, RemoteVisitorLeave = 4,
            LeaveExhibition = 5, SwitchArea = 6, ZoneContentStateSynchronization = 7, VisitorViewSynchronization = 8,
            ExpressEmoji = 9, BunnyActive = 10, StandContentListUpdate = 11, EventTeleportChanges = 12, SeatStatus = 13,
            GetVisitorMuteStatus = 14, PersonalMessage = 15
        }

        const int PersonalMute = 3, PersonalUnMute = 4;

        public class Visitor
        {
            public int Id;
            public string Room;
            public byte[] Profile;
            public string Zone;
            internal TcpClient Tcp;
            internal readonly object SendLock = new object();
        }

        readonly TcpListener _listener;
        readonly object _lock = new object();
        readonly List<Visitor> _visitors = new List<Visitor>();
        // room → zone → layer → content id → state
        readonly Dictionary<string, Dictionary<int, SortedDictionary<int, SortedDictionary<int, byte[]>>>> _contents = new();
        readonly HashSet<(string room, int visitor)> _muted = new HashSet<(string, int)>();
        int _nextId = 1;

        /// <summary>What the server received, as (visitor id, message type): the tests read it.</summary>
        public readonly ConcurrentQueue<(int visitor, Message type)> Received = new ConcurrentQueue<(int, Message)>();

        public RuntimeServer(int port) { _listener = new TcpListener(IPAddress.Loopback, port); Port = port; }

        public int Port { get; }
        public IReadOnlyList<Visitor> Visitors { get { lock (_lock) return _visitors.ToList(); } }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient tcp;
                    try { tcp = _listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    var visitor = new Visitor { Tcp = tcp };
                    new Thread(() => Serve(visitor)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true, Name = "runtime server" }.Start();
        }

        public void Stop() => _listener.Stop();

        void Serve(Visitor visitor)
        {
            try
            {
                NetworkStream stream = visitor.Tcp.GetStream();
                var header = new byte[5];
                while (ReadExactly(stream, header))
                {
                    int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                    var payload = new byte[length];
                    if (!ReadExactly(stream, payload)) break;
                    lock (_lock) Handle(visitor, payload);
                }
            }
            catch (Exception) { }
            lock (_lock) Leave(visitor);
            visitor.Tcp.Close();
        }

        static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0; read < buffer.Length;)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        static void Send(Visitor to, byte[] payload, byte pipe = 0)
        {
            var frame = new byte[payload.Length + 5];
            frame[0] = (byte)(payload.Length >> 24); frame[1] = (byte)(payload.Length >> 16); frame[2] = (byte)(payload.Length >> 8); frame[3] = (byte)payload.Length;
            frame[4] = pipe;
            Buffer.BlockCopy(payload, 0, frame, 5, payload.Length);
            try { lock (to.SendLock) to.Tcp.GetStream().Write(frame, 0, frame.Length); }
            catch (Exception) { to.Tcp.Close(); }
        }

        static byte[] Join(params object[] parts)
        {
            var data = new List<byte>();
            foreach (object part in parts)
                data.AddRange(part switch
                {
                    Message m => BitConverter.GetBytes((int)m),
                    int i => BitConverter.GetBytes(i),
                    bool b => BitConverter.GetBytes(b),
                    string s => Encoding.UTF8.GetBytes(s),
                    byte[] bytes => bytes,
                    _ => throw new ArgumentException(part?.GetType().Name)
                });
            return data.ToArray();
        }

        IEnumerable<Visitor> Room(Visitor visitor) => _visitors.Where(v => v.Room == visitor.Room);

        void Handle(Visitor visitor, byte[] data)
        {
            var type = (Message)BitConverter.ToInt32(data, 0);
            Received.Enqueue((visitor.Id, type));
            switch (type)
            {
                case Message.KeepAlive:
                    break;
                case Message.EnterExhibition:
                    Leave(visitor);
                    visitor.Id = _nextId++;
                    visitor.Room = Encoding.UTF8.GetString(data, 4, data.Length - 4);
                    _visitors.Add(visitor);
                    Send(visitor, Join(Message.JoinExhibitionResult, true, visitor.Id));
                    Console.WriteLine($"runtime: visitor {visitor.Id} joined exhibition {visitor.Room}");
                    break;
                case Message.InstancePlayer when visitor.Room != null:
                    visitor.Profile = data.Skip(8).ToArray();
                    foreach (Visitor other in Room(visitor).Where(v => v != visitor))
                    {
                        Send(other, Join(Message.InstancePlayer, visitor.Id, visitor.Profile));
                        if (other.Profile != null) Send(visitor, Join(Message.InstancePlayer, other.Id, other.Profile));
                    }
                    Send(visitor, ZoneSwitchReply(visitor)); // in the room: its zone, "Global" until it walks into one
                    break;
                case Message.VisitorViewSynchronization when visitor.Room != null:
                    foreach (Visitor other in Room(visitor).Where(v => v != visitor))
                        Send(other, Join(Message.VisitorViewSynchronization, visitor.Id, data.Skip(4).ToArray()), 1);
                    break;
                case Message.SwitchArea when visitor.Room != null:
                    bool enter = BitConverter.ToBoolean(data, 4);
                    string zone = Encoding.UTF8.GetString(data, 5, data.Length - 5);
                    if (enter) visitor.Zone = zone;
                    else if (visitor.Zone == zone) visitor.Zone = null;
                    Send(visitor, ZoneSwitchReply(visitor));
                    break;
                case Message.ZoneContentStateSynchronization when visitor.Room != null:
                    int zoneId = BitConverter.ToInt32(data, 4), layer = BitConverter.ToInt32(data, 8), content = BitConverter.ToInt32(data, 12);
                    Layer(visitor.Room, zoneId, layer)[content] = data.Skip(16).ToArray();
                    foreach (Visitor member in Room(visitor).Where(v => v.Zone == zoneId.ToString())) Send(member, data);
                    break;
                case Message.ExpressEmoji:
                case Message.BunnyActive:
                case Message.StandContentListUpdate:
                case Message.EventTeleportChanges:
                case Message.SeatStatus:
                    foreach (Visitor member in Room(visitor)) Send(member, data);
                    break;
                case Message.GetVisitorMuteStatus when visitor.Room != null:
                    int asked = BitConverter.ToInt32(data, 4);
                    Send(visitor, Join(Message.GetVisitorMuteStatus, asked, _muted.Contains((visitor.Room, asked))));
                    break;
                case Message.PersonalMessage when visitor.Room != null:
                    int target = BitConverter.ToInt32(data, 4), kind = BitConverter.ToInt32(data, 8);
                    if (kind == PersonalMute) _muted.Add((visitor.Room, target));
                    if (kind == PersonalUnMute) _muted.Remove((visitor.Room, target));
                    foreach (Visitor member in Room(visitor).Where(v => v.Id == target)) Send(member, data);
                    break;
                case Message.LeaveExhibition:
                    Leave(visitor);
                    break;
            }
        }

        SortedDictionary<int, byte[]> Layer(string room, int zone, int layer)
        {
            if (!_contents.TryGetValue(room, out var zones)) _contents[room] = zones = new Dictionary<int, SortedDictionary<int, SortedDictionary<int, byte[]>>>();
            if (!zones.TryGetValue(zone, out var layers)) zones[zone] = layers = new SortedDictionary<int, SortedDictionary<int, byte[]>>();
            if (!layers.TryGetValue(layer, out var contents)) layers[layer] = contents = new SortedDictionary<int, byte[]>();
            return contents;
        }

        /// <summary>[len][zone name][len][voice channel]{[layer count]{[count]{[id][size][state]}}}: "Global" outside every zone.</summary>
        byte[] ZoneSwitchReply(Visitor visitor)
        {
            string name = visitor.Zone ?? "Global";
            string channel = visitor.Zone == null ? $"public.{visitor.Room}.Global" : $"public.{visitor.Room}.{visitor.Zone}";
            var reply = new List<byte>(Join(Message.SwitchArea, Encoding.UTF8.GetByteCount(name), name, Encoding.UTF8.GetByteCount(channel), channel));
            if (visitor.Zone != null)
            {
                var layers = int.TryParse(visitor.Zone, out int zoneId) && _contents.TryGetValue(visitor.Room, out var zones) && zones.TryGetValue(zoneId, out var found)
                    ? found : new SortedDictionary<int, SortedDictionary<int, byte[]>>();
                int layerCount = layers.Count == 0 ? 0 : layers.Keys.Max() + 1;
                reply.AddRange(BitConverter.GetBytes(layerCount));
                for (int layer = 0; layer < layerCount; layer++)
                {
                    var contents = layers.TryGetValue(layer, out var c) ? c : new SortedDictionary<int, byte[]>();
                    reply.AddRange(BitConverter.GetBytes(contents.Count));
                    foreach (var (id, state) in contents) reply.AddRange(Join(id, state.Length, state));
                }
            }
            return reply.ToArray();
        }

        void Leave(Visitor visitor)
        {
            if (!_visitors.Remove(visitor)) return;
            foreach (Visitor other in Room(visitor)) Send(other, Join(Message.RemoteVisitorLeave, visitor.Id));
            Console.WriteLine($"runtime: visitor {visitor.Id} left exhibition {visitor.Room}");
            visitor.Room = null;
            visitor.Profile = null;
            visitor.Zone = null;
        }
    }
}
