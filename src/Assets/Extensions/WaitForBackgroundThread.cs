/*
 * Awaiting an instance starts an empty task and awaits it with ConfigureAwait(false), so the
 * continuation is not posted back to the captured synchronization context.
 */
using System.Threading.Tasks;

public class WaitForBackgroundThread
{
    public System.Runtime.CompilerServices.ConfiguredTaskAwaitable.ConfiguredTaskAwaiter GetAwaiter()
    {
        Task task = new Task(delegate
        {
        });
        task.Start();
        return task.ConfigureAwait(false).GetAwaiter();
    }
}
