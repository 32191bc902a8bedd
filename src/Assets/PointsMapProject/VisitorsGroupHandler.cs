/*
 * Holds the local visitor's current group, if any, and its voice channel. A creator builds the
 * group with CreateGroup, which joins a channel named from the exhibition and creator ids. Members
 * are told through SendGroupStatusChange with the group's serialized name and chat name, which
 * EnterInGroup reads back to join the same channel. Only the creator may close the group, teleport
 * members or change their status; CloseGroup and ExitFromGroup both end in LeaveGroup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using VivoxUnity;

/// <summary>
/// A guide's group of visitors: the creator adds and removes members (they are told by a personal message and join the
/// group's voice channel), mutes them, brings them to itself or to an interest point, moves them to another event.
/// </summary>
public class VisitorsGroupHandler
{
    public class VisitorsGroup
    {
        /// <summary>
        /// Members are found by communication id; AddVisitor skips unknown ids and duplicates, so
        /// each visitor is held once.
        /// </summary>
        private readonly List<Visitor> _visitors = new List<Visitor>();

        public string Name { get; }
        public string ChatName { get; }
        public bool IsLocalVisitorCreator { get; }
        public IEnumerable<Visitor> Visitors => _visitors;

        public VisitorsGroup(string name, string chatName, bool isLocalVisitorCreator)
        {
            Name = name;
            ChatName = chatName;
            IsLocalVisitorCreator = isLocalVisitorCreator;
        }

        public void AddVisitor(IParticipant participant)
        {
            var visitor = Singleton<ExhibitionBehaviour>.Instance.GetVisitorByCommunicationId(participant.Account.Name);
            if (visitor != null && !_visitors.Contains(visitor))
            {
                _visitors.Add(visitor);
            }
        }

        public void RemoveVisitor(IParticipant participant)
        {
            // Null entries are also dropped, so a member whose visitor object is gone is cleared
            // on any participant removal.
            _visitors.RemoveAll(visitor => visitor == null || visitor.Profile.CommunicationId == participant.Account.Name);
        }

        public void RemoveVisitor(Visitor visitor)
        {
            _visitors.Remove(visitor);
        }

        public byte[] Serialize()
        {
            var data = new List<byte>();
            // The order is the wire format: name, then chat name, which EnterInGroup reads back in
            // that same order.
            data.AddRange(Name.Serialize());
            data.AddRange(ChatName.Serialize());
            return data.ToArray();
        }
    }

    public VisitorsGroup Group { get; private set; }

    public void CreateGroup(string name)
    {
        var exhibition = Singleton<ExhibitionBehaviour>.Instance.Exhibition;
        var creatorId = Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.CommunicationId;
        // For example, exhibition 12 and creator id "abc" give the channel "12.Group.abc", so a
        // creator has one group channel per exhibition.
        Group = new VisitorsGroup(name, $"{exhibition.Data.Id}.Group.{creatorId}", true);
        Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.JoinToChannel(Group.ChatName);
    }

    public void CloseGroup()
    {
        if (Group == null || !Group.IsLocalVisitorCreator)
        {
            return;
        }

        // ToList takes a snapshot of the members before the messages go out; an empty payload with
        // false tells each member it has left.
        foreach (var visitor in Group.Visitors.Where(visitor => visitor != null).ToList())
        {
            Singleton<ExhibitionBehaviour>.Instance.SendGroupStatusChange(new byte[0], visitor, false);
        }

        LeaveGroup();
    }

    public async void ExitFromGroup()
    {
        if (Group == null)
        {
            return;
        }

        // the group's window reads the group while the channel's members go: it is cleared once the channel is left
        var communication = Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider;
        communication.LeaveConcreteZoneChannel();
        // Polls every 100 ms until the zone channel is gone; the group is cleared only after that.
        while (communication.CurrentConcreteZoneChannel != null)
        {
            await Task.Delay(100);
        }

        LeaveGroup();
    }

    public void EnterInGroup(byte[] groupData)
    {
        // DeserializeToString returns the offset after the string it read, which is where the chat
        // name starts.
        int offset = groupData.DeserializeToString(0, out string name);
        groupData.DeserializeToString(offset, out string chatName);

        // A member who joins is not the creator, so the creator-only calls do nothing for it.
        Group = new VisitorsGroup(name, chatName, false);
        Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.JoinToChannel(chatName);
        Singleton<ExhibitionBehaviour>.Instance.UI.ShowAllert($"Вы в группе: {name}", 3f);
    }

    public void TeleportAllToMe()
    {
        if (Group == null || !Group.IsLocalVisitorCreator)
        {
            return;
        }

        foreach (var visitor in Group.Visitors.Where(visitor => visitor != null))
        {
            Singleton<ExhibitionBehaviour>.Instance.SendTeleportToAdmin(visitor.Profile.RemoteId);
        }
    }

    public void VisitorGroupStatusChanged(Visitor visitor, bool enter)
    {
        if (Group == null || !Group.IsLocalVisitorCreator || visitor == null)
        {
            return;
        }

        // Members who enter get the group's data so they can join its channel; members who leave
        // are also dropped from the local list.
        Singleton<ExhibitionBehaviour>.Instance.SendGroupStatusChange(Group.Serialize(), visitor, enter);
        if (!enter)
        {
            Group.RemoveVisitor(visitor);
        }
    }

    /// <summary>Back from the group's voice channel to the channel of the zone the visitor stands in.</summary>
    private void LeaveGroup()
    {
        Group = null;
        var communication = Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider;
        var zone = Singleton<ExhibitionBehaviour>.Instance.CurrentConcreteZone;
        // With a current zone, the visitor rejoins that zone's channel with its mute and sound
        // settings; with no zone, it just leaves the zone channel.
        if (zone != null)
        {
            communication.JoinToChannel(zone.VoiceZoneName, zone.IsMutedZone, null, zone.ZoneSoundType);
        }
        else
        {
            communication.LeaveConcreteZoneChannel();
        }
    }
}
