/*
 * Declares the show and hide calls that concrete page components must implement.
 */
using UnityEngine;

public abstract class UIPage : MonoBehaviour
{
    public abstract void Show();

    public abstract void Hide();
}
