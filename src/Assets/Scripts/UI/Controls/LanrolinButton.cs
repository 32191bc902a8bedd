using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>The project's button: it sounds when hovered and pressed in an exhibition.</summary>
public class LanrolinButton : Button, IPointerEnterHandler
{
    protected override void Awake()
    {
        base.Awake();
        onClick.AddListener(OnClickSound);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (interactable)
        {
            Singleton<ExhibitionBehaviour>.Instance?.SoundPlayer?.PlayButtonHover();
        }
    }

    private void OnClickSound()
    {
        Singleton<ExhibitionBehaviour>.Instance?.SoundPlayer?.PlayButtonClick();
    }
}
