/// <summary>
/// Binds the cloud API response wrapper to a single SpotData payload.
/// </summary>
public class SpotDataResponce : LanrolinCloudApiResponse<SpotData>
{

}
