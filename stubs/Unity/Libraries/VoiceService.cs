// Part of the VivoxUnity stand-in: where the stand-in's sessions meet. Logins, channels and their members live here;
// joining a channel tells every member about the newcomer and the newcomer about every member; text goes to every
// member of the channel (the sender too); a directed message goes to the recipient's login session.
using System.Collections.Generic;
using System.Linq;

namespace VivoxUnity
{
    internal static class VoiceService
    {
        static readonly Dictionary<string, LoginSession> _logins = new Dictionary<string, LoginSession>();
        static readonly Dictionary<string, List<ChannelSession>> _channels = new Dictionary<string, List<ChannelSession>>();

        static List<ChannelSession> Members(ChannelSession session)
        {
            string key = session.Channel.ToString();
            if (!_channels.TryGetValue(key, out List<ChannelSession> members)) _channels[key] = members = new List<ChannelSession>();
            return members;
        }

        public static void Login(LoginSession login) => _logins[login.LoginSessionId.ToString()] = login;
        public static void Logout(LoginSession login) => _logins.Remove(login.LoginSessionId.ToString());

        public static void Join(ChannelSession session)
        {
            List<ChannelSession> members = Members(session);
            if (members.Contains(session)) return;
            members.Add(session);
            foreach (ChannelSession member in members)
            {
                member.Joined(session.Account);
                if (member != session) session.Joined(member.Account);
            }
        }

        public static void Leave(ChannelSession session)
        {
            List<ChannelSession> members = Members(session);
            if (!members.Remove(session)) return;
            foreach (ChannelSession member in members) member.Left(session.Account);
        }

        public static void SendText(ChannelSession from, string message)
        {
            foreach (ChannelSession member in Members(from).ToList()) member.Received(from.Account, message);
        }

        public static void SendDirected(LoginSession from, AccountId to, string message)
        {
            if (_logins.TryGetValue(to.ToString(), out LoginSession target)) target.ReceivedDirected(from.LoginSessionId, message);
            else from.DirectedFailed(to);
        }
    }
}
