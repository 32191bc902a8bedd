using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

/// <summary>Another visitor: a client of the runtime server stand-in that the test drives (the program allows one client per process).</summary>
public sealed class Peer : IDisposable
{
    readonly TcpClient _tcp = new TcpClient();
    /// <summary>
    /// Filled only by the reader thread and never dequeued, so tests and WaitFor can scan the whole
    /// history of messages at any time.
    /// </summary>
    public readonly ConcurrentQueue<(byte pipe, byte[] data)> Received = new ConcurrentQueue<(byte, byte[])>();
    public int Id { get; private set; }

    public Peer(int port)
    {
        _tcp.Connect("127.0.0.1", port);
        // Background, so a reader still blocked on the socket does not keep the test process
        // alive.
        new Thread(Read) { IsBackground = true }.Start();
    }

    void Read()
    {
        try
        {
            var stream = _tcp.GetStream();
            // Frame header: a 4-byte big-endian payload length, then one pipe byte.
            var header = new byte[5];
            while (ReadExactly(stream, header))
            {
                // Big-endian length, e.g. header bytes 0,0,1,2 give a 258-byte payload.
                var data = new byte[(header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3]];
                // The stream ended partway through a payload, so the partial message is dropped.
                if (!ReadExactly(stream, data)) return;
                Received.Enqueue((header[4], data));
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Loops because a single Read may return fewer bytes than asked; returns false when Read
    /// returns 0 at end of stream, which ends Read's loop.
    /// </summary>
    static bool ReadExactly(NetworkStream stream, byte[] buffer)
    {
        for (int read = 0; read < buffer.Length;)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n <= 0) return false;
            read += n;
        }
        return true;
    }

    /// <summary>
    /// Concatenates the parts in the order given, with no separators or lengths: enums, ints and
    /// floats as 4 bytes and bools as 1 byte in the machine's byte order, strings as raw UTF-8 and
    /// byte arrays as they are; any other type throws.
    /// </summary>
    public void Send(params object[] parts)
    {
        var payload = new List<byte>();
        foreach (object part in parts)
            payload.AddRange(part switch
            {
                Tasks.Demo.MessageType m => BitConverter.GetBytes((int)m),
                PersonalMessageType p => BitConverter.GetBytes((int)p),
                int i => BitConverter.GetBytes(i),
                float f => BitConverter.GetBytes(f),
                bool b => BitConverter.GetBytes(b),
                string s => Encoding.UTF8.GetBytes(s),
                byte[] bytes => bytes,
                _ => throw new ArgumentException(part?.GetType().Name)
            });
        var frame = new byte[payload.Count + 5];
        // Same header as Read expects: for a 9-byte payload the bytes are 0,0,0,9 and then
        // frame[4], the pipe, left at 0, so Send always uses pipe 0.
        frame[0] = (byte)(payload.Count >> 24); frame[1] = (byte)(payload.Count >> 16); frame[2] = (byte)(payload.Count >> 8); frame[3] = (byte)payload.Count;
        payload.CopyTo(frame, 5);
        _tcp.GetStream().Write(frame, 0, frame.Length);
    }

    /// <summary>
    /// Polls every 20 ms for a message on that pipe whose first four bytes equal the type. Nothing
    /// is removed from the queue, so a later call returns the same earliest match again. Returns
    /// null after the timeout.
    /// </summary>
    public byte[] WaitFor(Tasks.Demo.MessageType type, double seconds = 10, byte pipe = 0)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < until)
        {
            var found = Received.FirstOrDefault(m => m.pipe == pipe && BitConverter.ToInt32(m.data, 0) == (int)type);
            // A default tuple has null data, which is how a scan with no match is told apart from
            // a hit.
            if (found.data != null) return found.data;
            Thread.Sleep(20);
        }
        return null;
    }

    /// <summary>Joins the exhibition and shows itself to the others with this profile, as a player does.</summary>
    public Peer Join(string exhibition, UserProfile profile)
    {
        Send(Tasks.Demo.MessageType.EnterExhibition, exhibition);
        byte[] result = WaitFor(Tasks.Demo.MessageType.JoinExhibitionResult);
        // The assigned network id is the int at offset 5 of the join result, after the 4-byte type
        // and one further byte.
        Id = BitConverter.ToInt32(result, 5);
        Send(Tasks.Demo.MessageType.InstancePlayer, Id, profile.SerializeForOtherVisitors());
        return this;
    }

    /// <summary>
    /// The first name doubles as user_id, and CommunicationId is derived from first plus last, so
    /// two peers with the same names get the same ids.
    /// </summary>
    public static UserProfile Profile(string first, string last, string avatar, ExhibitionAccessRole role = ExhibitionAccessRole.Visitor) => new UserProfile
    {
        user_id = first, first_name = first, last_name = last, avatar_data = avatar, currentExhibitionAccessRole = (int)role,
        CommunicationId = StringCompressor.CompressMD5(first + last)
    };

    public void Dispose() => _tcp.Close();
}

/// <summary>Another visitor's voice client: a client of the voice and text service stand-in that the test drives.</summary>
public sealed class VoicePeer : IDisposable
{
    readonly TcpClient _tcp;
    readonly System.IO.StreamWriter _writer;
    public readonly ConcurrentQueue<Newtonsoft.Json.Linq.JObject> Received = new ConcurrentQueue<Newtonsoft.Json.Linq.JObject>();
    public readonly Newtonsoft.Json.Linq.JObject Account;

    public VoicePeer(int port, string name, string display)
    {
        // the issuer and domain VivoxManager gives every account
        Account = new Newtonsoft.Json.Linq.JObject { ["issuer"] = "YOUR_VIVOX_ISSUER", ["name"] = name, ["domain"] = "mtu1xp.vivox.com", ["display"] = display };
        _tcp = new TcpClient("127.0.0.1", port);
        _writer = new System.IO.StreamWriter(_tcp.GetStream()) { AutoFlush = true };
        new Thread(() =>
        {
            try
            {
                var reader = new System.IO.StreamReader(_tcp.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null) Received.Enqueue(Newtonsoft.Json.Linq.JObject.Parse(line));
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        // Login is the first message on the connection, before any Join.
        Send(new Newtonsoft.Json.Linq.JObject { ["op"] = "login", ["account"] = Account });
    }

    /// <summary>
    /// Formatting.None keeps the object on one line, which the line-per-message protocol relies on.
    /// </summary>
    public void Send(Newtonsoft.Json.Linq.JObject message) => _writer.WriteLine(message.ToString(Formatting.None));
    public void Join(string channel) => Send(new Newtonsoft.Json.Linq.JObject { ["op"] = "join", ["channel"] = channel });
    public void Dispose() => _tcp.Close();
}
