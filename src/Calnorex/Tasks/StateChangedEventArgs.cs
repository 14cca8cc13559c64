/*
 * Carries the task's state on every State assignment, even when the value is unchanged.
 */
using System;

namespace Calnorex.Tasks
{
    public class StateChangedEventArgs : EventArgs
    {
        public TaskState State { get; set; }
    }
}
