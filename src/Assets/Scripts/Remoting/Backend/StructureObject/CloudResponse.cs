/*
 * Common envelope of each API reply: success flag, payload, message.
 */
using UnityEngine;

public abstract class CloudApiResponse<T>
{
    public bool status;
    public T data;
    public string message;
}
