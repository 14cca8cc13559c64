/*
 * Carries the exception caught while a task ran on the thread pool, passed through the task's
 * Failed event.
 */
using System;

namespace Calnorex.Tasks
{
    public class FailureEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }
}
