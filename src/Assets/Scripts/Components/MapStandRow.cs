/*
 * List row that shows a name and, when clicked, teleports the local visitor to a stored transform,
 * taken either from a stand's enter point or given directly.
 */
using TMPro;
using UnityEngine;

public class MapStandRow : MonoBehaviour
{
    [SerializeField] private TMP_Text _standNameField;

    private Transform _point;

    public void Initialize(StandView stand)
    {
        _point = stand.EnterTeleportPoint;
        _standNameField.text = stand.Name; ;
    }

    public void Initialize(string name, Transform point)
    {
        _point = point;
        _standNameField.text = name;
    }

    public void OnClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.TeleportTo(_point);
    }
}
