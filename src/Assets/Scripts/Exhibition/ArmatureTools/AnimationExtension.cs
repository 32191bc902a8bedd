using System;
using System.Collections;
using UnityEngine;

/// <summary>A model's legacy animations driven by AnimationInfo: which clip, playing, paused or stopped.</summary>
public class AnimationExtension : IEnumerable
{
    private readonly Animation _animation;

    public event Action<AnimationInfo> StateChangedEvent;

    public int AnimationsCount => _animation.GetClipCount();
    public AnimationState CurrentPlayedAnimation { get; private set; }

    public AnimationExtension(Animation animation, AnimationInfo animationInfo)
    {
        _animation = animation;
        Apply(animationInfo);
    }

    public void Apply(AnimationInfo animationInfo)
    {
        // When there is no animation info or the component has no clips, nothing changes and
        // StateChangedEvent is not raised.
        if (!animationInfo.HasAnimation || AnimationsCount == 0)
        {
            return;
        }

        // An unknown clip name falls back to the first state in the component's enumeration order.
        var state = _animation[animationInfo.ActiveAnimationName];
        if (state == null)
        {
            foreach (AnimationState first in _animation)
            {
                state = first;
                break;
            }
        }

        // Everything is stopped only when the clip changes, so re-applying the same clip keeps its
        // playback position.
        if (CurrentPlayedAnimation != state)
        {
            _animation.Stop();
        }
        CurrentPlayedAnimation = state;

        switch (animationInfo.AnimationState)
        {
            case LanrolinAnimationState.Playing:
                if (!_animation.IsPlaying(state.name))
                {
                    _animation.Play(state.name);
                }
                state.speed = 1f;
                break;
            // Finished freezes the clip on its current frame with speed 0. Playing sets speed back
            // to 1 to resume it.
            case LanrolinAnimationState.Finished:
                state.speed = 0f;
                break;
            case LanrolinAnimationState.Stopped:
                _animation.Stop();
                break;
        }

        StateChangedEvent?.Invoke(animationInfo);
    }

    public IEnumerator GetEnumerator()
    {
        return _animation.GetEnumerator();
    }
}
