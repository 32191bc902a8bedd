using UnityEngine;
using LanrolinPlayer;
using Xunit;
using static PlayerSession;

public class MovementTests
{
    [Fact]
    public void E6_KeysMoveTheVisitorAndTheWheelSwitchesTheWorldview()
    {
        var exhibition = Enter("anna@expo.test", "anna123");
        Vector3 start = On(() => exhibition.LocalVisitor.transform.position);

        Type("PCInputActionsProvider[0].OnHorizontalDirection performed 0,1");
        Wait(1);
        Type("PCInputActionsProvider[0].OnHorizontalDirection canceled 0,0");
        Vector3 moved = On(() => exhibition.LocalVisitor.transform.position);
        Assert.True((moved - start).magnitude > 0.5f, $"the visitor walked from {start} to {moved}");

        var worldview = exhibition.Get<UserWorldviewBuilder>("_worldviewBuilder");
        for (int i = 0; i < 10; i++) Type("PCInputActionsProvider[0].OnZoom performed 0,1");
        Wait(0.5);
        Assert.Equal(EWorldviewType.FirstPerson, On(() => worldview.Get<WorldviewStrategy>("_currentWorldview").RepresentedWorldview));
    }
}
