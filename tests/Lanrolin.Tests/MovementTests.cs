/*
 * Drives the local visitor through the input provider's handlers: walking, running with the boost,
 * jumping, crossing a stand's zone, zooming into first person, turning with the mouse, sitting
 * down through the pointer's tooltip and a click, and zooming out to photo mode. A second test
 * enters as an operator, who starts in the operator worldview and flies up and forward. The steps
 * share the visitor's position and worldview, so each one starts where the previous one left it.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using LanrolinPlayer;
using Xunit;
using static PlayerSession;

public class MovementTests
{
    [Fact]
    public void E6_KeysAndTheMouseMoveTheVisitorTurnTheViewSwitchTheWorldviewAndClickTheObjectLookedAt()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        Vector3 start = On(() => exhibition.LocalVisitor.transform.position);

        // the free look's zoom reaches the distance asked for
        var freeLook = On(() => Object.FindObjectsOfType<FreeLookCameraManager>().Single());
        float radius = On(() => freeLook.GetComponent<Cinemachine.CinemachineFreeLook>().m_Orbits[1].m_Radius);
        On(() => { freeLook.ApplyZoom(radius * 2); return true; });
        Wait(1);
        Assert.Equal(radius * 2, On(() => freeLook.GetComponent<Cinemachine.CinemachineFreeLook>().m_Orbits[1].m_Radius), 3);

        // Held for about a second, then released with 0,0.
        Type("PCInputActionsProvider[0].OnHorizontalDirection performed 0,1");
        Wait(1);
        Type("PCInputActionsProvider[0].OnHorizontalDirection canceled 0,0");
        Vector3 walked = On(() => exhibition.LocalVisitor.transform.position);
        // Walking must have covered more than 0.5 units.
        Assert.True((walked - start).magnitude > 0.5f, $"the visitor walked from {start} to {walked}");

        // with the boost held it runs farther in the same time
        Type("PCInputActionsProvider[0].OnBoost performed");
        Type("PCInputActionsProvider[0].OnHorizontalDirection performed 0,1");
        Wait(1);
        Type("PCInputActionsProvider[0].OnHorizontalDirection canceled 0,0");
        Type("PCInputActionsProvider[0].OnBoost canceled");
        Vector3 ran = On(() => exhibition.LocalVisitor.transform.position);
        // With the boost, the same second must cover more than twice the walked distance.
        Assert.True((ran - walked).magnitude > 2 * (walked - start).magnitude, $"walked {(walked - start).magnitude}, ran {(ran - walked).magnitude}");

        Type("PCInputActionsProvider[0].OnJump performed");
        // 0.2 seconds after the jump the visitor must be above 0.5, and it must land below 0.3
        // within three seconds.
        Wait(0.2);
        Assert.True(On(() => exhibition.LocalVisitor.transform.position.y) > 0.5f, "the visitor in the air");
        WaitFor(() => exhibition.LocalVisitor.transform.position.y < 0.3f, 3, "the visitor landing");

        // forward into Sky Systems' zone, backward out of it
        Type("PCInputActionsProvider[0].OnHorizontalDirection performed 0,1");
        // Zone id 12 is Sky Systems' zone; the direction switches to backward without a release in
        // between.
        WaitFor(() => exhibition.CurrentConcreteZone?.Id == 12, 10, "walking into Sky Systems");
        Type("PCInputActionsProvider[0].OnHorizontalDirection performed 0,-1");
        WaitFor(() => exhibition.CurrentConcreteZone == null, 10, "walking backward out of it");
        Type("PCInputActionsProvider[0].OnHorizontalDirection canceled 0,0");

        // the wheel: in to first person
        var worldview = exhibition.Get<UserWorldviewBuilder>("_worldviewBuilder");
        // Ten scroll steps in, then half a second before the worldview is read from the builder's
        // private field.
        for (int i = 0; i < 10; i++) Type("PCInputActionsProvider[0].OnZoom performed 0,1");
        Wait(0.5);
        Assert.Equal(EWorldviewType.FirstPerson, On(() => worldview.Get<WorldviewStrategy>("_currentWorldview").RepresentedWorldview));

        // in first person the mouse turns the visitor and the camera with it while its button is held
        float yaw = On(() => exhibition.LocalVisitor.transform.eulerAngles.y);
        // The look delta turns the visitor while the interactable look is started; 40 must turn
        // both the body and the camera by 40 degrees, within 1, and DeltaAngle keeps a wrap past
        // 360 from breaking the check.
        Type("PCInputActionsProvider[0].OnLookInteractable started");
        Type("PCInputActionsProvider[0].OnLookDelta performed 40,0");
        Wait(0.3);
        Type("PCInputActionsProvider[0].OnLookInteractable canceled");
        Assert.Equal(40f, On(() => Mathf.DeltaAngle(yaw, exhibition.LocalVisitor.transform.eulerAngles.y)), 1);
        Assert.Equal(40f, On(() => Mathf.DeltaAngle(yaw, Camera.main.transform.eulerAngles.y)), 1);
        // a small turn to the left turns the body's animation left
        Wait(1);
        Type("PCInputActionsProvider[0].OnLookInteractable started");
        Type("PCInputActionsProvider[0].OnLookDelta performed -3,0");
        Wait(0.05);
        Type("PCInputActionsProvider[0].OnLookInteractable canceled");
        // RotateAngle, read after 0.05 seconds of a turn of -3, must be negative.
        float angle = On(() => exhibition.LocalVisitor._animator.GetFloat("RotateAngle"));
        Assert.True(angle < 0f, $"the turn animated to the left: {angle}");

        // in the hall: the seat the pointer is on shows its tooltip, a click sits the visitor down, walking stands it up
        On(() => { exhibition.LocalVisitor.TeleportTo(exhibition.CurrentLocation.Stands[2].EnterTeleportPoint); return true; });
        Wait(1);
        var seat = On(() => Object.FindObjectsOfType<SittingPlace>().OrderBy(s => (s.transform.position - exhibition.LocalVisitor.transform.position).magnitude).First());
        // The screen point half a unit above the seat; it is written with invariant culture so the
        // decimal point parses on any locale.
        Vector3 point = On(() => Camera.main.WorldToScreenPoint(seat.transform.position + Vector3.up * 0.5f));
        Type($"PCInputActionsProvider[0].OnLookPosition performed {point.x.ToString(CultureInfo.InvariantCulture)},{point.y.ToString(CultureInfo.InvariantCulture)}");
        Assert.True(On(() => seat.Part("_tooltip").activeSelf), "the seat's tooltip");
        // A y of 100000 puts the pointer far off the seat, which must hide the tooltip.
        Type($"PCInputActionsProvider[0].OnLookPosition performed {point.x.ToString(CultureInfo.InvariantCulture)},100000");
        Assert.False(On(() => seat.Part("_tooltip").activeSelf), "the seat's tooltip gone with the pointer");
        Type($"PCInputActionsProvider[0].OnLookPosition performed {point.x.ToString(CultureInfo.InvariantCulture)},{point.y.ToString(CultureInfo.InvariantCulture)}");
        Assert.True(On(() => seat.Part("_tooltip").activeSelf), "the seat's tooltip again");
        // The click's release sits the visitor on the seat under the pointer; its x must match the
        // seat's to one decimal place.
        Type("PCInputActionsProvider[0].OnClick canceled");
        WaitFor(() => exhibition.LocalVisitor.IsSitting, 3, "the visitor sitting");
        Assert.Equal(seat.transform.position.x, On(() => exhibition.LocalVisitor.transform.position.x), 1);
        // Walking forward stands the visitor up.
        Type("PCInputActionsProvider[0].OnHorizontalDirection performed 0,1");
        WaitFor(() => !exhibition.LocalVisitor.IsSitting, 3, "the visitor standing up");
        Type("PCInputActionsProvider[0].OnHorizontalDirection canceled 0,0");

        // the wheel out: photo mode
        for (int i = 0; i < 40; i++) Type("PCInputActionsProvider[0].OnZoom performed 0,-1");
        Wait(0.5);
        Assert.Equal(EWorldviewType.PhotoMode, On(() => worldview.Get<WorldviewStrategy>("_currentWorldview").RepresentedWorldview));
    }

    [Fact]
    public void E6_AnOperatorEntersWithTheFlyCameraAndFlies()
    {
        var exhibition = Enter("oleg@expo.test", "oleg123");
        var worldview = exhibition.Get<UserWorldviewBuilder>("_worldviewBuilder");
        // This user starts in the operator worldview.
        Assert.Equal(EWorldviewType.Operator, On(() => worldview.Get<WorldviewStrategy>("_currentWorldview").RepresentedWorldview));
        Vector3 start = On(() => exhibition.LocalVisitor.transform.position);

        // Vertical direction 1 held for a second must raise the operator more than one unit;
        // forward flight afterwards must cover over one unit while keeping its height within 0.1.
        Type("PCInputActionsProvider[0].OnVerticalDirection performed 1");
        Wait(1);
        Type("PCInputActionsProvider[0].OnVerticalDirection canceled 0");
        Vector3 risen = On(() => exhibition.LocalVisitor.transform.position);
        Assert.True(risen.y - start.y > 1f, $"the operator rose from {start} to {risen}");
        Type("PCInputActionsProvider[0].OnHorizontalDirection performed 0,1");
        Wait(1);
        Type("PCInputActionsProvider[0].OnHorizontalDirection canceled 0,0");
        Vector3 flown = On(() => exhibition.LocalVisitor.transform.position);
        Assert.True((flown - risen).magnitude > 1f && Mathf.Abs(flown.y - risen.y) < 0.1f, $"the operator flew from {risen} to {flown}");
    }
}
