/*
 * Binds the cloud API response wrapper to a list of SpotId values.
 */
using System.Collections.Generic;

public class LocationSpotsResponce : LanrolinCloudApiResponse<List<SpotId>>
{

}
