/// <summary>
/// Binds the cloud API response wrapper to a single LocationData payload.
/// </summary>
public class LocationInfoResponce : LanrolinCloudApiResponse<LocationData>
{

}
