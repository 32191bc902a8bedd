/*
 * Binds the cloud API response wrapper to a list of MediaGalery3D.
 */
using System.Collections.Generic;

public class PodiumsListResponce : LanrolinCloudApiResponse<List<MediaGalery3D>>
{

}
