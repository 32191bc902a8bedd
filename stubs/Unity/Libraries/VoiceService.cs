// Part of the VivoxUnity stand-in: its client side of the voice and text service stand-in (stubs/Servers, loopback TCP,
// one JSON object a line). Each login session has its own connection; what the service sends (members joining and
// leaving a channel, channel text, directed messages) reaches the sessions on the main thread, as the SDK's events do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityStandIn;

namespace VivoxUnity
{
    public static class VoiceService
    {
        /// <summary>"host:port" of the voice and text service: the host sets it from the program's settings.</summary>
        public static string Address = "127.0.0.1:5482";

        static readonly Dictionary<LoginSession, Connection> _connections = new Dictionary<LoginSession, Connection>();

        sealed class Connection
        {
            public TcpClient Tcp;
            public StreamWriter Writer;
            public readonly object Lock = new object();
            public void Send(JObject message)
            {
                try { lock (Lock) Writer.WriteLine(message.ToString(Newtonsoft.Json.Formatting.None)); }
                catch (Exception) { }
            }
        }

        static JObject Account(AccountId id) => new JObject { ["issuer"] = id.Issuer, ["name"] = id.Name, ["domain"] = id.Domain, ["display"] = id.DisplayName };
        static AccountId Account(JToken json) => new AccountId((string)json["issuer"], (string)json["name"], (string)json["domain"], (string)json["display"]);

        internal static void Login(LoginSession login)
        {
            string[] address = Address.Split(':');
            var tcp = new TcpClient(address[0], int.Parse(address[1])) { NoDelay = true };
            var connection = new Connection { Tcp = tcp, Writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true } };
            _connections[login] = connection;
            connection.Send(new JObject { ["op"] = "login", ["account"] = Account(login.LoginSessionId) });
            new Thread(() => Read(login, tcp)) { IsBackground = true, Name = "voice service" }.Start();
        }

        static void Read(LoginSession login, TcpClient tcp)
        {
            try
            {
                var reader = new StreamReader(tcp.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JObject message = JObject.Parse(line);
                    Host.Post(() => Deliver(login, message));
                }
            }
            catch (Exception) { }
        }

        static void Deliver(LoginSession login, JObject message)
        {
            ChannelSession channel = login.Channels.FirstOrDefault(c => c.Channel.ToString() == (string)message["channel"]);
            switch ((string)message["op"])
            {
                case "joined": channel?.Joined(Account(message["account"])); break;
                case "left": channel?.Left(Account(message["account"])); break;
                case "text": channel?.Received(Account(message["sender"]), (string)message["message"]); break;
                case "direct": login.ReceivedDirected(Account(message["sender"]), (string)message["message"]); break;
                case "failed": login.DirectedFailed(Account(message["to"])); break;
            }
        }

        internal static void Logout(LoginSession login)
        {
            if (!_connections.Remove(login, out Connection connection)) return;
            connection.Tcp.Close();
        }

        static void Send(LoginSession login, JObject message)
        {
            if (_connections.TryGetValue(login, out Connection connection)) connection.Send(message);
        }

        internal static void Join(ChannelSession session) =>
            Send((LoginSession)session.Parent, new JObject { ["op"] = "join", ["channel"] = session.Channel.ToString() });

        internal static void Leave(ChannelSession session) =>
            Send((LoginSession)session.Parent, new JObject { ["op"] = "leave", ["channel"] = session.Channel.ToString() });

        internal static void SendText(ChannelSession from, string message) =>
            Send((LoginSession)from.Parent, new JObject { ["op"] = "text", ["channel"] = from.Channel.ToString(), ["message"] = message });

        internal static void SendDirected(LoginSession from, AccountId to, string message) =>
            Send(from, new JObject { ["op"] = "direct", ["to"] = Account(to), ["message"] = message });
    }
}
