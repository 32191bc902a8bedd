/*
 * Keeps one of four child camera movers (first person, third person, operator, free look) active
 * and drives it each frame. Start switches all four off, so nothing is driven until one of the Set
 * methods picks a mover. Each Set method activates its own mover, deactivates the other three,
 * stores it as the current behaviour and records its id. Update then forwards to that mover every
 * frame.
 */
using Cinemachine;
using UnityEngine;

public class CameraMover : MonoBehaviour
{
    /// <summary>
    /// Null until a Set method runs, so Update skips it and ResetCameraToHead has nothing to call.
    /// </summary>
    private ICameraMoveBehaviour _currentCameraBehaviour;

    /// <summary>
    /// 0 first person, 1 third person, 2 operator, 3 free look, as assigned by the Set methods; it
    /// stays 0 before any Set call.
    /// </summary>
    public int CurrentMoverId { get; private set; }

    void Start()
    {
        GetFirstPersonCameraController().SetActive(false);
        GetThirdPersonCameraController().SetActive(false);
        GetOperatorCameraController().SetActive(false);
        GetFreeLookCameraController().SetActive(false);
    }

    void Update()
    {
        if (_currentCameraBehaviour != null)
        {
            _currentCameraBehaviour.UpdateCameraTransform();
        }
    }

    public void SetFirstPersonControllerMover()
    {
        _currentCameraBehaviour = GetFirstPersonCameraController();
        GetFirstPersonCameraController().SetActive(true);
        GetThirdPersonCameraController().SetActive(false);
        GetOperatorCameraController().SetActive(false);
        GetFreeLookCameraController().SetActive(false);
        CurrentMoverId = 0;
    }

    public void SetThirdPersonControllerMover()
    {
        GetFirstPersonCameraController().SetActive(false);
        GetThirdPersonCameraController().SetActive(true);
        GetOperatorCameraController().SetActive(false);
        GetFreeLookCameraController().SetActive(false);
        _currentCameraBehaviour = GetThirdPersonCameraController();
        CurrentMoverId = 1;
    }

    public void SetOperatorCameraControllerMover()
    {
        GetFirstPersonCameraController().SetActive(false);
        GetThirdPersonCameraController().SetActive(false);
        GetOperatorCameraController().SetActive(true);
        GetFreeLookCameraController().SetActive(false);
        _currentCameraBehaviour = GetOperatorCameraController();
        CurrentMoverId = 2;
    }
    public void SetFreeLookControllerMover()
    {
        GetFirstPersonCameraController().SetActive(false);
        GetThirdPersonCameraController().SetActive(false);
        GetOperatorCameraController().SetActive(false);
        GetFreeLookCameraController().SetActive(true);
        _currentCameraBehaviour = GetFreeLookCameraController();
        CurrentMoverId = 3;
    }

    /// <summary>
    /// Needs a prior Set call, since the stored behaviour is null before one.
    /// </summary>
    public void ResetCameraToHead()
    {
        _currentCameraBehaviour.ResetCameraToHead();
    }

    public FirstPersonCameraMover GetFirstPersonCameraController()
    {
        // Passing true also finds inactive children, which is needed here because Start and the
        // Set methods turn movers off and they must still be found to switch back on.
        return GetComponentInChildren<FirstPersonCameraMover>(true);
    }
    public ThirdPersonCameraMover GetThirdPersonCameraController()
    {
        return GetComponentInChildren<ThirdPersonCameraMover>(true);
    }
    public OperatorCameraMover GetOperatorCameraController()
    {
        return GetComponentInChildren<OperatorCameraMover>(true);
    }
    public FreeLookCameraMover GetFreeLookCameraController()
    {
        return GetComponentInChildren<FreeLookCameraMover>(true);
    }
}
