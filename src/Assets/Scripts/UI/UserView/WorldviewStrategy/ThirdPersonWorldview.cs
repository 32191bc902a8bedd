/// <summary>
/// Zooms only the camera, leaving the camera target owner unchanged.
/// </summary>
public class ThirdPersonWorldview : FirstPersonWorldview
{
    public override void ApplyZoom(float value)
    {
        this._cameraManager.ApplyZoom(value);
    }
}
