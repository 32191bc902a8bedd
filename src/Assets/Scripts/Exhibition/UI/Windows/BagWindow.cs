/*
 * A bag window that lets the local visitor place or remove a bunny in front of themselves and
 * tells the other players through multiplayer. Initialize must run before closing or picking up,
 * because both go through the parent UI.
 */
using UnityEngine;
public class BagWindow : UICanvasResizableWindow
{
    [SerializeField] private GameObject _bunnyToggleGO;
    [SerializeField] private LanrolinToggle _bunnyToggle;

    private ExhibitionUI _parentUI;
    
    private GameObject _bunnyObject;
    
    public void Initialize(ExhibitionUI parent)
    {
        _parentUI = parent;
    }

    public void OnCloseCLick()
    {
        _parentUI.SetBagWindowOpened(false);
    }

    public void OnBunnyToggleChanged(bool value)
    {
        if (value)
        {
            // The spawn point is 1.5 units ahead of the visitor, and the yaw is turned 180 degrees
            // so the bunny faces back toward them.
            Vector3 position = ExhibitionBehaviour.Instance.LocalVisitor.transform.position +
                               ExhibitionBehaviour.Instance.LocalVisitor.transform.forward * 1.5f;
            Vector3 rotation = ExhibitionBehaviour.Instance.LocalVisitor.transform.rotation.eulerAngles;
            rotation.y += 180;
            _bunnyObject = Instantiate(Resources.Load<GameObject>("Bunny"));
            _bunnyObject.transform.position = position;
            _bunnyObject.transform.rotation = Quaternion.Euler(rotation);
            ExhibitionBehaviour.Instance.Multiplayer.SendBunnyActive(true);
        }
        else
        {
            Destroy(_bunnyObject);
            ExhibitionBehaviour.Instance.Multiplayer.SendBunnyActive(false);
        }
    }

    public void SetBunnyOwn()
    {
        _bunnyToggleGO.SetActive(true);
    }

    public void PickUpBunny(GameObject bunny)
    {
        _bunnyObject = bunny;
        SetBunnyOwn();
        // Set without notify, so OnBunnyToggleChanged does not spawn a second bunny for the one
        // just picked up.
        _bunnyToggle.SetIsOnWithoutNotify(true);
        _parentUI.SetBagWindowOpened(true);
        LanrolinApplication.Instance.CloudProvider.PickUpBunny();
    }
}
