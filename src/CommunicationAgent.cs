using UnityEngine;
using VivoxUnity;
using System.Xml.Serialization;

public class CommunicationAgent
{

    private VivoxManager _provider;
    private AccountId m_Account;

    public bool IsLocal { get; private set; }

    public string CommunicationId { get => m_Account.Name; }

    public void Initialize(VivoxManager provider, AccountId particpantAcccount)
    {
        m_Account = particpantAcccount;
        _provider = provider;
        IsLocal = particpantAcccount.Name == Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.CommunicationId;
    }
}
