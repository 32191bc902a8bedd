/// <summary>
/// Binds the cloud API response wrapper to a single ExhibitionData payload.
/// </summary>
public class ExhibitionInfoResponce : LanrolinCloudApiResponse<ExhibitionData>
{

}
