/*
 * Makes a seat that the local user can look at and click. Looking at it shows or hides a tooltip,
 * and clicking it asks the local visitor to sit down there. On Start each seat registers itself
 * with ExhibitionBehaviour. SetActive turns the seat's collider on or off and records the visitor
 * id passed in.
 */
using UnityEngine;

public class SittingPlace : MonoBehaviour, ILookObject, IClickableObject
{
    /// <summary>
    /// Shared by every seat, so each SetId call takes the next number.
    /// </summary>
    private static int _nextSeatId = 0;
    [SerializeField] private int _seatId = -1;
    [SerializeField] private GameObject _tooltip;
    public int SeatId => _seatId;
    /// <summary>
    /// Stays -1 until SetActive passes a visitor id, and returns to -1 when it is called without
    /// one.
    /// </summary>
    public int LastVisitorSeatedId { get; private set; } = -1;

    private Collider _collider;

    private void Start()
    {
        // Start reads the collider, so SetActive must not be called before Start has run.
        _collider = GetComponent<Collider>();
        Singleton<ExhibitionBehaviour>.Instance.RegisterAvailableSeatPlace(this);
    }
    
    public void SetActive(bool value, int visitorId = -1)
    {
        _collider.enabled = value;
        LastVisitorSeatedId = visitorId;
        // When a seat is turned off its tooltip is hidden too, so the tooltip does not stay
        // visible while the seat is off.
        if (value == false)
        {
            _tooltip.SetActive(false);
        }
    }

    public void OnLocalUserStartLook() { _tooltip.SetActive(true); }
    public void OnLocalUserEndLook() { _tooltip.SetActive(false); }
    public void OnLocalUserLook(){}

    public void SetIdFromSDK(int id)
    {
        _seatId = id;
    }

    public void OnLocalUserClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.SitDown(this);
    }

    private void SetId()
    {
        _seatId = _nextSeatId;
        _nextSeatId++;
    }
    
    [ContextMenu("SetIds")]
    public void SetIdForAllSeats()
    {
    }
}
