/// <summary>
/// Binds the cloud API response wrapper to a single StandData payload.
/// </summary>
public class StandDataResponce : LanrolinCloudApiResponse<StandData>
{

}
