// Stand-in for the Vivox voice and text service (loopback TCP, one JSON object a line): logins, channels and their
// members, channel text to every member (the sender too), directed messages to the recipient's login. No sound.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandInServers
{
    public class VoiceServer
    {
        class Login
        {
            public JToken Account;
            public string Key => $"{Account["issuer"]}.{Account["name"]}@{Account["domain"]}";
            public StreamWriter Writer;
            public readonly HashSet<string> Channels = new HashSet<string>();
        }

        readonly TcpListener _listener;
        readonly object _lock = new object();
        readonly List<Login> _logins = new List<Login>();

        public VoiceServer(int port) { _listener = new TcpListener(IPAddress.Loopback, port); Port = port; }

        public int Port { get; }

        /// <summary>The members of a channel whose name ends so (the tests read it).</summary>
        public string[] Members(string channelEnd)
        {
            lock (_lock) return _logins.Where(l => l.Channels.Any(c => c.EndsWith(channelEnd))).Select(l => (string)l.Account["name"]).ToArray();
        }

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
                    new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true, Name = "voice server" }.Start();
        }

        public void Stop() => _listener.Stop();

        void Serve(TcpClient tcp)
        {
            var login = new Login { Writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true } };
            try
            {
                var reader = new StreamReader(tcp.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                    lock (_lock) Handle(login, JObject.Parse(line));
            }
            catch (Exception) { }
            lock (_lock)
            {
                foreach (string channel in login.Channels.ToList()) Leave(login, channel);
                _logins.Remove(login);
            }
            tcp.Close();
        }

        static void Send(Login to, JObject message)
        {
            try { to.Writer.WriteLine(message.ToString(Newtonsoft.Json.Formatting.None)); }
            catch (Exception) { }
        }

        void Handle(Login login, JObject message)
        {
            string channel = (string)message["channel"];
            switch ((string)message["op"])
            {
                case "login":
                    login.Account = message["account"];
                    _logins.Add(login);
                    break;
                case "join":
                    if (!login.Channels.Add(channel)) break;
                    foreach (Login member in _logins.Where(l => l.Channels.Contains(channel)))
                    {
                        Send(member, new JObject { ["op"] = "joined", ["channel"] = channel, ["account"] = login.Account });
                        if (member != login) Send(login, new JObject { ["op"] = "joined", ["channel"] = channel, ["account"] = member.Account });
                    }
                    break;
                case "leave":
                    Leave(login, channel);
                    break;
                case "text":
                    foreach (Login member in _logins.Where(l => l.Channels.Contains(channel)))
                        Send(member, new JObject { ["op"] = "text", ["channel"] = channel, ["sender"] = login.Account, ["message"] = message["message"] });
                    break;
                case "direct":
                    string to = $"{message["to"]["issuer"]}.{message["to"]["name"]}@{message["to"]["domain"]}";
                    Login target = _logins.FirstOrDefault(l => l.Key == to);
                    if (target != null) Send(target, new JObject { ["op"] = "direct", ["sender"] = login.Account, ["message"] = message["message"] });
                    else Send(login, new JObject { ["op"] = "failed", ["to"] = message["to"] });
                    break;
            }
        }

        void Leave(Login login, string channel)
        {
            if (!login.Channels.Remove(channel)) return;
            foreach (Login member in _logins.Where(l => l.Channels.Contains(channel)))
                Send(member, new JObject { ["op"] = "left", ["channel"] = channel, ["account"] = login.Account });
        }
    }
}
