/*
 * Base component whose subclasses supply actions for trigger enter and exit.
 */
using UnityEngine;

public abstract class PlayerOnTriggerExecutableBehaviour : MonoBehaviour
{
    public abstract void OnTriggerEnterExecute();
    public abstract void OnTriggerExitExecute();
}
