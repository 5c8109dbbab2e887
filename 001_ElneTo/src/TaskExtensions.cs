/*
 * Lets a caller drop a task without awaiting it while still logging any failure.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElneTo
{
    public static class TaskExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Forget(this Task task)
        {
            // OnlyOnFaulted ensures t.Exception is set whenever this runs.
            task.ContinueWith(t => DependencyService.Get<ILog>().Write(t.Exception.Message),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
