using System;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>A toggle that also tells which toggle changed (for tab groups).</summary>
public class LanrolinToggle : Toggle
{
    [Serializable]
    public class LanrolinToggleEvent : UnityEvent<LanrolinToggle> { }

    public LanrolinToggleEvent onToggleValueChanged = new LanrolinToggleEvent();

    protected override void Awake()
    {
        base.Awake();
        onValueChanged.AddListener(OnValueChanged);
    }

    private void OnValueChanged(bool value)
    {
        onToggleValueChanged.Invoke(this);
    }
}
