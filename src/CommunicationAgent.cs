/*
 * Wraps a Vivox participant account, exposing its name as the communication id and marking it
 * local when that name equals the local profile's id.
 */
using UnityEngine;
using VivoxUnity;
using System.Xml.Serialization;

public class CommunicationAgent
{

    private VivoxManager _provider;
    private AccountId m_Account;

    public bool IsLocal { get; private set; }

    public string CommunicationId { get => m_Account.Name; }

    public void Initialize(VivoxManager provider, AccountId participantAccount)
    {
        m_Account = participantAccount;
        _provider = provider;
        IsLocal = participantAccount.Name == Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.CommunicationId;
    }
}
