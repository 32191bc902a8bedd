/*
 * OK quits the application when _isQuit is set, else leaves via ExhibitionBehaviour; Cancel
 * closes.
 */
using UnityEngine;

public class ExitWindow : UICanvasResizableWindow
{
	[SerializeField] private bool _isQuit;
	public void OnOKButtonClick()
	{
		if (_isQuit)
		{
			Application.Quit();
		}
		else
		{
			Singleton<ExhibitionBehaviour>.Instance.LeaveExhibitionAndQuit();
		}
	}

	public void OnCancelButtonClick() =>
		CloseWindow();
}
