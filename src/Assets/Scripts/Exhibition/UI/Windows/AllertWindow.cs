/*
 * A popup that shows either a timed notice or a yes/no question. Both kinds increment a shared
 * counter, so a timed notice closes itself only if no later popup replaced it during its wait.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AllertWindow : UICanvasWindow
{
    [SerializeField] private TMP_Text _textField;
    [SerializeField] private GameObject _bottomMenu;
    [SerializeField] private Button _yesButton;
    [SerializeField] private Button _noButton;

    private int _shownCount;

    public async void ShowAllert(string info, float duration = 1)
    {
        if (IsOpened)
        {
            CloseWindow(0);
        }
        _textField.text = info;
        // Two quick calls get shown 1 and 2; when the first one's delay ends, _shownCount is 2, so
        // it skips closing and leaves the second visible.
        int shown = ++_shownCount;
        
        await OpenWindow(0.5f);
        await Task.Delay((int)(duration * 1000));
        if (shown == _shownCount)
            await CloseWindow(0.5f);
    }

    public void ShowQuestion(string info, System.Action yesAnswer, System.Action noAnswer)
    {
        if (_bottomMenu == null || _yesButton == null || _noButton == null)
        {
            Debug.LogError("Can't show question!");
            return;
        }
        
        if (IsOpened)
        {
            CloseWindow(0);
        }
        
        _bottomMenu.SetActive(true);
        _textField.text = info;
        // Incremented so that any pending ShowAllert timer sees a newer popup and does not close
        // this question.
        _shownCount++;

        _yesButton.onClick.RemoveAllListeners();
        _yesButton.onClick.AddListener(() => yesAnswer.Invoke());
        _yesButton.onClick.AddListener(() => CloseWindow(0));
        _noButton.onClick.RemoveAllListeners();
        _noButton.onClick.AddListener(() => noAnswer.Invoke());
        _noButton.onClick.AddListener(()=>CloseWindow(0));
        OpenWindow(0);
    }

    /// <summary>
    /// Hides the base CloseWindow so the question buttons also get turned off; calls made through a
    /// base-typed reference skip this.
    /// </summary>
    public async new Task CloseWindow(float duration = 0)
    {
        await base.CloseWindow(duration);
        if (_bottomMenu != null)
        {
            _bottomMenu.SetActive(false);
        }
    }

    public void OnCloseClick()
    {
        CloseWindow();
    }
}
