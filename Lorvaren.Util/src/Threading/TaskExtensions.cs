using System.Threading.Tasks;
using Serilog;

namespace Lorvaren.Util.Threading
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets the task run on without awaiting it; a fault is logged rather than lost.
        /// </summary>
        public static void FireAndForget(this Task task)
        {
            task.ContinueWith(t => Log.Error(t.Exception, "Fire-and-forget task failed."), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
