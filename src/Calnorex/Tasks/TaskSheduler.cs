using System;
using System.Collections.Generic;
using System.Threading;

namespace Calnorex.Tasks
{
    /// <summary>
    /// Manages the invokation of tasks; generally is a singleton
    /// </summary>
    public class TaskSheduler
    {
        #region private fields
        /// <summary>
        /// Task is both key and value; ordering comes from Task.CompareTo, so index 0 is always the
        /// earliest InvokeTime.
        /// </summary>
        SortedList<Task, Task> tasks;
        Timer timer;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a read-only list of the scheduled tasks
        /// </summary>
        public IList<Task> Tasks
        {
            get
            {
                // SortedList.Values is a live read-only view; writes through it throw
                // NotSupportedException.
                return tasks.Values;
            }
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Raised whenever a new task is added
        /// </summary>
        public event EventHandler<TaskEventArgs> TaskAdded;

        /// <summary>
        /// Raised whenever a task is about to be executed
        /// </summary>
        public event EventHandler<TaskEventArgs> TaskInvoking;

        /// <summary>
        /// Raised whenever a task is removed
        /// </summary>
        public event EventHandler<TaskEventArgs> TaskRemoved;

        /// <summary>
        /// Raised whenever a task is canceled
        /// </summary>
        public event EventHandler<TaskEventArgs> TaskCanceled;

        #endregion

        #region Constructor
        public TaskSheduler()
        {
            tasks = new SortedList<Task, Task>();
            // Fires Poll immediately and then every 100 ms on a thread-pool thread, so due tasks
            // start up to a tenth of a second late.
            timer = new Timer(Poll, null, 0, 100);
            // This is a process-wide pool limit, so it also caps every other pool user in the
            // process.
            ThreadPool.SetMaxThreads(100, 100);

        }
        #endregion

        #region Next Task
        /// <summary>
        /// Gets the earliest task to be invoked
        /// </summary>
        public Task NextTast
        {
            get
            {
                // Holds the lock so the timer thread cannot remove the last task between the two reads.
                lock (tasks)
                {
                    if (Tasks.Count > 0)
                        return Tasks[0];
                    else
                        return null;
                }
            }
        }
        #endregion

        #region Poll
        /// <summary>
        /// Polls the queue for any maturing tasks
        /// </summary>
        /// <param name="status"></param>
        private void Poll(object status)
        {
            //grab a lock on the list
            if (tasks.Count > 0)
            {
                // The lock is re-entrant, so the nested RemoveTask call below can lock the same
                // list on this thread.
                Monitor.Enter(tasks);
                try
                {
                    //while the list is non-empty and the next task has expired
                    while (tasks.Count > 0 && Tasks[0].InvokeTime < DateTime.Now)
                    {
                        // Subscribers run on the timer thread while the lock is held, so AddTask
                        // and RemoveTask from other threads wait until they return.
                        if (TaskInvoking != null)
                            TaskInvoking(this, new TaskEventArgs() { Task = Tasks[0] });
                        // Invoke only queues the work and returns, so the loop never waits for a
                        // task body to finish.
                        Tasks[0].Invoke();
                        // Removal must follow Invoke; if it were skipped the same task would stay
                        // at index 0 and be started again on every pass.
                        RemoveTask(Tasks[0]);
                    }
                }
                finally
                {
                    Monitor.Exit(tasks);
                }
            }
        }
        #endregion
        #region Task Operations
        /// <summary>
        /// Adds a task to list of queued tasks
        /// </summary>
        /// <param name="t">the task to add</param>
        public void AddTask(Task t)
        {
            //lock tasks
            lock (tasks)
            {
                // Add throws ArgumentException if a task with the same InvokeTime and ID is
                // already queued.
                tasks.Add(t, t);
            }
            // Raised after the lock is released, so a due task may already have been polled and
            // started.
            if (TaskAdded != null)
                TaskAdded(this, new TaskEventArgs() { Task = t });
        }

        /// <summary>
        /// Removes a task from the list
        /// </summary>
        /// <param name="task">The Task to remove</param>
        public void RemoveTask(Task task)
        {
            //lock tasks
            lock (tasks)
            {
                // Removing a task that is not in the list does nothing, but TaskRemoved is still
                // raised.
                tasks.Remove(task);
            }
            if (TaskRemoved != null)
                TaskRemoved(this, new TaskEventArgs() { Task = task });
        }

        /// <summary>
        /// Removes a task based on its ID
        /// </summary>
        /// <param name="id">the process ID</param>
        public void RemoveTask(Guid id)
        {
            //lock tasks
            Monitor.Enter(tasks);
            try
            {
                // Linear scan because the list is keyed by time then ID, not by ID alone.
                for (int i = 0; i < tasks.Count; i++)
                {
                    if (id == Tasks[i].ID)
                    {
                        // The break is required: removal shifts later entries down, so continuing
                        // would skip one and index past a shrunk count.
                        RemoveTask(Tasks[i]);
                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(tasks);
            }
        }

        /// <summary>
        /// Removes the task with the given ID, then raises the task's Canceled and the scheduler's
        /// TaskCanceled; an unknown ID does nothing.
        /// </summary>
        public void CancelTask(Guid id)
        {
            Task task = null;

            Monitor.Enter(tasks);
            try
            {
                for (int i = 0; i < tasks.Count; i++)
                {
                    if (id == Tasks[i].ID)
                    {
                        task = Tasks[i];
                        RemoveTask(task);
                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(tasks);
            }
            // Searches again for the same ID; after the removal above this finds nothing and
            // raises no event.
            RemoveTask(id);

            if (task == null)
                return;

            // Raised only when the task was still queued, so a task already started cannot be
            // cancelled here.
            task.OnCanceled();

            if (TaskCanceled != null)
                TaskCanceled(this, new TaskEventArgs() { Task = task});
        }
        #endregion
    }
}
