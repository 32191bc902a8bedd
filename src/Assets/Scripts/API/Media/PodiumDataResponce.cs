/*
 * Binds the cloud API response wrapper to a list of MediaObject3D.
 */
using System.Collections.Generic;

public class PodiumDataResponce : LanrolinCloudApiResponse<List<MediaObject3D>>
{

}
