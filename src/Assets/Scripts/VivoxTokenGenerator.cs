/*
 * Overrides GetToken to ignore every argument, log a message and return the same fixed string on
 * each call.
 */
using UnityEngine;
using VivoxUnity;

public class VivoxTokenGenerator : VxTokenGen
{
    public override string GetToken(string issuer = null, System.TimeSpan? expiration = default, string userUri = null, string action = null, string tokenKey = null, string conferenceUri = null, string fromUserUri = null)
    {
        Debug.Log("Generate token HER no async");
        return "hyiToken";
    }
}
