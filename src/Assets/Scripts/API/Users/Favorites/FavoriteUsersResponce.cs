/*
 * Binds the cloud API response wrapper to a list of FavoriteUser.
 */
using System.Collections.Generic;

public class FavoriteUsersResponce : LanrolinCloudApiResponse<List<FavoriteUser>>
{

}
