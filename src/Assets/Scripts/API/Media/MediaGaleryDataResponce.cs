/*
 * Binds the cloud API response wrapper to a list of MediaObject2D.
 */
using System.Collections.Generic;

public class MediaGaleryDataResponce : LanrolinCloudApiResponse<List<MediaObject2D>>
{

}
