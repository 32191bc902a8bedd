/*
 * Every _checkInterval seconds, looks up this visitor in the current zone channel by its
 * communication id and shows or hides its speak sign. The sign is touched only when the speaking
 * state changes. No channel or no matching participant counts as silent, and nothing is checked
 * until the visitor has a profile.
 */
using System.Linq;
using UnityEngine;

/// <summary>Shows the speaking sign over the visitor while the voice channel hears it.</summary>
[RequireComponent(typeof(Visitor))]
public class VoiceHandler : MonoBehaviour
{
    [SerializeField] private float _checkInterval = 0.3f;

    private Visitor _visitor;
    private float _nextCheckTime;
    private bool _isSpeaking;

    private void Awake()
    {
        _visitor = GetComponent<Visitor>();
    }

    private void Update()
    {
        if (Time.time < _nextCheckTime || _visitor.Profile == null)
        {
            return;
        }
        _nextCheckTime = Time.time + _checkInterval;

        var channel = Singleton<ExhibitionBehaviour>.Instance?.CommunicationProvider?.CurrentConcreteZoneChannel;
        var participant = channel?.Participants.FirstOrDefault(p => p.Account.Name == _visitor.Profile.CommunicationId);
        bool isSpeaking = participant != null && participant.SpeechDetected;
        if (isSpeaking != _isSpeaking)
        {
            _isSpeaking = isSpeaking;
            _visitor.SetActiveSpeakSign(isSpeaking);
        }
    }
}
