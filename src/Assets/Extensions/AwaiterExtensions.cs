/*
 * Extension methods let Unity yield instructions, custom yield instructions, enumerators and asset
 * bundle requests be awaited by handing them to ExtensionsHelper. They also let a Task run as a
 * coroutine on RoutineHelper's instance, which polls it for completion each frame.
 */
using System.Collections;
using System.Threading.Tasks;
using Numba.Awaiting.Engine;
using UnityEngine;

public static class Extensions
{
    public static ManualAwaiter GetAwaiter(this YieldInstruction instruction)
    {
        return ExtensionsHelper.GetAwaiterForInstuction(instruction);
    }

    public static ManualAwaiter GetAwaiter(this CustomYieldInstruction instruction)
    {
        return ExtensionsHelper.GetAwaiterForInstuction(instruction);
    }

    public static ManualAwaiter GetAwaiter(this IEnumerator enumerator)
    {
        return ExtensionsHelper.GetAwaiterForEnumerator(enumerator);
    }

    public static ManualAwaiter<AssetBundleRequest> GetAwaiter(this AssetBundleRequest request)
    {
        return ExtensionsHelper.GetAwaiterWithResultForInstuction(request);
    }

    /// <summary>
    /// Awaiting inside an async void method rethrows a fault of the task to the synchronization
    /// context instead of leaving it unobserved.
    /// </summary>
    public static async void CatchErrors(this Task task)
    {
        await task;
    }

    public static IEnumerator AsEnumerator(this Task task)
    {
        // IsCompleted is also true for faulted or canceled tasks, so the enumerator ends in those
        // cases too, checking once per frame.
        while (!task.IsCompleted)
        {
            yield return null;
        }
    }

    public static Coroutine AsCoroutine(this Task task)
    {
        return RoutineHelper.Instance.StartCoroutine(task.AsEnumerator());
    }
}
