/*
 * Awaiting an instance resumes the caller on Unity's main thread. From the main thread, a
 * coroutine waits one frame and then runs the continuation. From any other thread, the
 * continuation is posted to the Unity synchronization context.
 */
using System.Collections;
using Numba.Awaiting.Engine;
using UnityEngine;

public class WaitForUpdate
{
    public ManualAwaiter GetAwaiter()
    {
        ManualAwaiter awaiter = new ManualAwaiter();
        if (ContextHelper.IsMainThread)
        {
            RoutineHelper.Instance.StartCoroutine(WaitOneFrameAndRunContinuationRoutine(awaiter));
        }
        else
        {
            ContextHelper.UnitySynchronizationContext.Post(delegate
            {
                awaiter.RunContinuation();
            }, null);
        }
        return awaiter;
    }

    private IEnumerator WaitOneFrameAndRunContinuationRoutine(ManualAwaiter awaiter)
    {
        // Yielding null suspends the coroutine until the next frame.
        yield return null;
        awaiter.RunContinuation();
    }
}
