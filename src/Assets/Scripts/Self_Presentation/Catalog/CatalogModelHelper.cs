/*
 * Opens the attached armament page window when the local user clicks this object.
 */
using UnityEngine;

public class CatalogModelHelper : MonoBehaviour, IClickableObject
{
    private ArmamentPage _window;

    public void Initialize(ArmamentPage window)
    {
        _window = window;
    }
    public void OnLocalUserClick()
    {
        _window.Show();
    }
}
