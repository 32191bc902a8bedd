/*
 * Binds the cloud API response wrapper to a list of MediaGalery2D.
 */
using System.Collections.Generic;

public class MediaGaleryListResponce : LanrolinCloudApiResponse<List<MediaGalery2D>>
{

}
