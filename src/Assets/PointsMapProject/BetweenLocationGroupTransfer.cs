/*
 * Holds a group name and user communication IDs on an object that DontDestroyOnLoad keeps alive
 * across scene loads.
 */
using UnityEngine;

public class BetweenLocationGroupTransfer : MonoBehaviour
{
    public string GroupName;
    public string[] UsersCommunicationIds;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
