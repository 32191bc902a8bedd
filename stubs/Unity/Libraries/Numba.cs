// Stand-ins for Numba.Awaiting.Engine (awaiting Unity yield instructions on the frame loop), Numba.Tweens (values
// animated over frames, awaitable) and Cysharp UniTask (only Delay).
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityStandIn;

namespace Numba.Awaiting.Engine
{
    public class ManualAwaiter : INotifyCompletion
    {
        Action _continuation;
        bool _completed;
        public bool IsCompleted => _completed;
        public void GetResult() { }
        public ManualAwaiter GetAwaiter() => this;
        public void OnCompleted(Action continuation)
        {
            if (_completed) continuation();
            else _continuation += continuation;
        }
        public void RunContinuation()
        {
            _completed = true;
            Action continuation = _continuation;
            _continuation = null;
            continuation?.Invoke();
        }
    }

    public class ManualAwaiter<T> : INotifyCompletion
    {
        Action _continuation;
        bool _completed;
        T _result;
        public bool IsCompleted => _completed;
        public T GetResult() => _result;
        public ManualAwaiter<T> GetAwaiter() => this;
        public void OnCompleted(Action continuation)
        {
            if (_completed) continuation();
            else _continuation += continuation;
        }
        public void RunContinuation(T result)
        {
            _result = result;
            _completed = true;
            Action continuation = _continuation;
            _continuation = null;
            continuation?.Invoke();
        }
    }

    /// <summary>The DontDestroyOnLoad object that runs the awaiters' coroutines.</summary>
    public class RoutineHelper : MonoBehaviour
    {
        static RoutineHelper _instance;
        public static RoutineHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("RoutineHelper");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<RoutineHelper>();
                }
                return _instance;
            }
        }
    }

    public static class ContextHelper
    {
        public static bool IsMainThread => Host.IsMainThread;
        public static SynchronizationContext UnitySynchronizationContext => Host.Context;
    }

    public static class ExtensionsHelper
    {
        public static ManualAwaiter GetAwaiterForInstuction(object instruction)
        {
            var awaiter = new ManualAwaiter();
            OnMainThread(() => RoutineHelper.Instance.StartCoroutine(Wait(instruction, awaiter)));
            return awaiter;
        }

        public static ManualAwaiter GetAwaiterForEnumerator(IEnumerator enumerator) => GetAwaiterForInstuction(enumerator);

        public static ManualAwaiter<T> GetAwaiterWithResultForInstuction<T>(T instruction)
        {
            var awaiter = new ManualAwaiter<T>();
            OnMainThread(() => RoutineHelper.Instance.StartCoroutine(WaitWithResult(instruction, awaiter)));
            return awaiter;
        }

        static void OnMainThread(Action action)
        {
            if (ContextHelper.IsMainThread) action();
            else ContextHelper.UnitySynchronizationContext.Post(_ => action(), null);
        }

        static IEnumerator Wait(object instruction, ManualAwaiter awaiter)
        {
            yield return instruction;
            awaiter.RunContinuation();
        }

        static IEnumerator WaitWithResult<T>(T instruction, ManualAwaiter<T> awaiter)
        {
            yield return instruction;
            awaiter.RunContinuation(instruction);
        }
    }
}

namespace Numba.Tweens
{
    public enum Ease { Linear, InQuad, OutQuad, InOutQuad }
    public enum LoopType { Forward, Backward, Mirror }

    public class Tween
    {
        readonly Action<float> _apply;
        readonly float _duration;
        readonly Ease _ease;
        readonly int _loops;
        readonly LoopType _loopType;
        readonly TaskCompletionSource<bool> _done = new TaskCompletionSource<bool>();
        Coroutine _routine;

        Tween(Action<float> apply, float duration, Ease ease, int loops, LoopType loopType)
        {
            _apply = apply; _duration = duration; _ease = ease; _loops = loops; _loopType = loopType;
        }

        public static Tween Create(float from, float to, Action<float> update, float duration, Ease ease = Ease.Linear, int loopsCount = 1, LoopType loopType = LoopType.Forward) =>
            new Tween(t => update(from + (to - from) * t), duration, ease, loopsCount, loopType);
        public static Tween Create(Vector3 from, Vector3 to, Action<Vector3> update, float duration, Ease ease = Ease.Linear, int loopsCount = 1, LoopType loopType = LoopType.Forward) =>
            new Tween(t => update(from + (to - from) * t), duration, ease, loopsCount, loopType);
        public static Tween Create(Vector2 from, Vector2 to, Action<Vector2> update, float duration, Ease ease = Ease.Linear, int loopsCount = 1, LoopType loopType = LoopType.Forward) =>
            new Tween(t => update(from + (to - from) * t), duration, ease, loopsCount, loopType);

        public bool IsPlaying { get; private set; }

        public Tween Play()
        {
            if (IsPlaying) return this;
            IsPlaying = true;
            _routine = Numba.Awaiting.Engine.RoutineHelper.Instance.StartCoroutine(Run());
            return this;
        }

        public void Stop()
        {
            if (_routine != null) Numba.Awaiting.Engine.RoutineHelper.Instance.StopCoroutine(_routine);
            IsPlaying = false;
            _done.TrySetResult(false);
        }

        public TaskAwaiter<bool> GetAwaiter() => _done.Task.GetAwaiter();

        IEnumerator Run()
        {
            for (int loop = 0; _loops <= 0 || loop < _loops; loop++)
            {
                bool backward = _loopType == LoopType.Backward || (_loopType == LoopType.Mirror && loop % 2 == 1);
                float elapsed = 0f;
                while (elapsed < _duration)
                {
                    float t = Evaluate(elapsed / _duration);
                    _apply(backward ? 1f - t : t);
                    yield return null;
                    elapsed += Time.deltaTime;
                }
                _apply(backward ? 0f : 1f);
            }
            IsPlaying = false;
            _done.TrySetResult(true);
        }

        float Evaluate(float t) => _ease switch
        {
            Ease.InQuad => t * t,
            Ease.OutQuad => t * (2f - t),
            Ease.InOutQuad => t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t,
            _ => t
        };
    }
}

namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
        readonly Task _task;
        UniTask(Task task) { _task = task; }
        /// <summary>
        /// The delay is measured in wall-clock time by Task.Delay. UniTask's Delay, by default,
        /// counts scaled frame time on Unity's player loop. So here Time.timeScale and a paused
        /// game do not stretch or stop the wait, and a frame hitch does not shorten it.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan) => new UniTask(Task.Delay(delayTimeSpan));
        public static UniTask Delay(int millisecondsDelay) => new UniTask(Task.Delay(millisecondsDelay));
        public TaskAwaiter GetAwaiter() => (_task ?? Task.CompletedTask).GetAwaiter();
    }
}
