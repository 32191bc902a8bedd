/// <summary>
/// Binds the cloud API response wrapper to a single UserProfile payload.
/// </summary>
public class ProfileResponce : LanrolinCloudApiResponse<UserProfile>
{

}
