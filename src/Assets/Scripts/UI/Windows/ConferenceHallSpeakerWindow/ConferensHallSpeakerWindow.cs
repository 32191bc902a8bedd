/*
 * Shows one of the current conference hall's galleries on this window's _screen and lets the user
 * switch between the left, center and right slots. Initialize subscribes to zone changes. These
 * refresh the gallery array only when the local user is in a conference hall and may speak there.
 * Opening selects the center gallery before the fade-in, and closing turns off every gallery's
 * view on this screen after the fade-out ends.
 */
using System.Threading.Tasks;
using UnityEngine;

public class ConferensHallSpeakerWindow : UICanvasResizableWindow
{
    [SerializeField] private RectTransform _screen;

    private ExhibitionUI _parentUI;
    private StandScreenGalery[] _galeries;
    private StandScreenGalery _activeGaleryOnScreen;

    public void Initialize(ExhibitionUI parent)
    {
        _parentUI = parent;
        Singleton<ExhibitionBehaviour>.Instance.ActiveZoneChangedEvent += (zone, description) => { OnEnterInConferenceHall(); };
    }

    public sealed override async Task OpenWindow(float duration = 0)
    {
        SelectCenterGalery();
        await base.OpenWindow(duration);
    }

    public sealed override async Task CloseWindow(float duration = 0)
    {
        await base.CloseWindow(duration);
        DisableAllGaleryes();
    }

    public void OnCloseClick()
    {
        // Closing is requested from the parent UI rather than by calling CloseWindow here.
        _parentUI.SetConferenceHallSpeakerWindowOpened(false);
    }

    public void OnEnterInConferenceHall()
    {
        Zone currentZone = Singleton<ExhibitionBehaviour>.Instance.CurrentConcreteZone;

        if (currentZone == null || !currentZone.ZoneView.IsConferenceHall || !currentZone.ZoneView.LocalUserCanSpeakInConferenceHall)
        {
            return;
        }

        // In any other zone, the previous array is kept unchanged.
        _galeries = currentZone.ZoneView.Galeries;
    }

    public void SelectLeftGalery()
    {
        // The previous gallery is switched off before the slot is checked. A null slot therefore
        // leaves no gallery shown, while _activeGaleryOnScreen still refers to the old one.
        if (_activeGaleryOnScreen != null)
        {
            _activeGaleryOnScreen.EnableGaleryViewsOnAnotherScreen(false);
        }

        // Slot 1 is the left gallery, slot 0 the center one and slot 2 the right one.
        if (_galeries[1] == null)
        {
            return;
        }

        _galeries[1].EnableGaleryViewsOnAnotherScreen(true, _screen);
        _activeGaleryOnScreen = _galeries[1];
    }

    public void SelectCenterGalery()
    {
        if (_activeGaleryOnScreen != null)
        {
            _activeGaleryOnScreen.EnableGaleryViewsOnAnotherScreen(false);
        }

        if (_galeries[0] == null)
        {
            return;
        }

        _galeries[0].EnableGaleryViewsOnAnotherScreen(true, _screen);
        _activeGaleryOnScreen = _galeries[0];
    }

    public void SelectRightGalery()
    {
        if (_activeGaleryOnScreen != null)
        {
            _activeGaleryOnScreen.EnableGaleryViewsOnAnotherScreen(false);
        }

        if (_galeries[2] == null)
        {
            return;
        }

        _galeries[2].EnableGaleryViewsOnAnotherScreen(true, _screen);
        _activeGaleryOnScreen = _galeries[2];
    }

    private void DisableAllGaleryes()
    {
        // The array stays null until a conference hall zone has been entered.
        if (_galeries == null)
        {
            return;
        }

        foreach (StandScreenGalery galery in _galeries)
        {
            if (galery != null)
                galery.EnableGaleryViewsOnAnotherScreen(false);
        }
    }
}
