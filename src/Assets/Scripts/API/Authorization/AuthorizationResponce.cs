/*
 * Binds the cloud API response wrapper to a string-to-string dictionary payload.
 */
using System.Collections.Generic;

public class AuthorizationResponce : LanrolinCloudApiResponse<Dictionary<string, string>>
{

}
