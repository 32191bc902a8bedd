/// <summary>
/// Opens the window when given true and closes it when given false.
/// </summary>
public class SimpleWindow : UICanvasWindow
{
    public void SetActiveWindow(bool value)
    {
        if (value)
        {
            OpenWindow();
        }
        else
        {
            CloseWindow();

        }
    }
}
