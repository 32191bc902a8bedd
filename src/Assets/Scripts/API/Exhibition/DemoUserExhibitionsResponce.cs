/*
 * Binds the cloud API response wrapper to a list of ExhibitionData.
 */
using System.Collections.Generic;

public class DemoUserExhibitionsResponce : LanrolinCloudApiResponse<List<ExhibitionData>>
{

}
