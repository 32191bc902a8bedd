/*
 * Runs a profile through the same path a broadcast takes: it is serialized for other visitors,
 * encoded as UTF-8, then decoded, decompressed and deserialized from JSON. The test checks that
 * name, role and contact fields survive the trip while the SIP credentials do not.
 */
using System.Text;
using Newtonsoft.Json;
using Xunit;

public class ProfileBroadcastTests
{
    [Fact]
    public void TheProfileAVisitorBroadcastsComesBackWholeAsTheOthersReadIt()
    {
        var profile = new UserProfile
        {
            user_id = "17", first_name = "Анна", last_name = "Petrova", avatar_data = "file:///data/avatars/woman1.glb",
            currentExhibitionAccessRole = (int)ExhibitionAccessRole.Speaker, CommunicationId = StringCompressor.CompressMD5("token-17"),
            HasBunny = true, telegram = "https://t.me/anna", sip_username = "anna", sip_password = "sip-secret", sip_account_id = "77"
        };

        // as ApplicationClientBehaviour reads an InstancePlayer message's UTF-8 payload
        byte[] payload = Encoding.UTF8.GetBytes(profile.SerializeForOtherVisitors());
        // Mirrors the reading side: UTF-8 text, then StringCompressor.DecompressString, then JSON
        // into a UserProfile.
        var received = JsonConvert.DeserializeObject<UserProfile>(StringCompressor.DecompressString(Encoding.UTF8.GetString(payload)));

        // DisplayName joins first and last name with a space, and non-ASCII letters survive the
        // UTF-8 trip.
        Assert.Equal("Анна Petrova", received.DisplayName);
        Assert.Equal(ExhibitionAccessRole.Speaker, received.AccessRole);
        Assert.True(received.HasSpeakerRole);
        Assert.False(received.IsExhibitionAdmin);
        Assert.Equal(profile.CommunicationId, received.CommunicationId);
        Assert.Equal(32, received.CommunicationId.Length);
        Assert.True(received.HasBunny);
        Assert.Equal(profile.telegram, received.telegram);
        // The three SIP fields were set on the sender but come back null, so serializing for other
        // visitors leaves them out.
        Assert.Null(received.sip_username);
        Assert.Null(received.sip_password);
        Assert.Null(received.sip_account_id);
    }
}
