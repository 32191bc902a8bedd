/*
 * Binds the cloud API response wrapper to a list of strings.
 */
using System.Collections.Generic;

public class UserExhibitionsResponce : LanrolinCloudApiResponse<List<string>>
{

}
