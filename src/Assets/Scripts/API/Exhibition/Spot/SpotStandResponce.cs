/*
 * Binds the cloud API response wrapper to a list of StandData.
 */
using System.Collections.Generic;

public class SpotStandsResponce : LanrolinCloudApiResponse<List<StandData>>
{

}
