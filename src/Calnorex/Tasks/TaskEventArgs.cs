/*
 * Names the task that a scheduler event is about, whether it is added, invoking, removed or
 * canceled.
 */
using System;

namespace Calnorex.Tasks
{
    public class TaskEventArgs : EventArgs
    {
        public Task Task { get; set; }
    }
}
