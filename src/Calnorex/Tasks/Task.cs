using System;
using System.Threading;

namespace Calnorex.Tasks
{
    /// <summary>
    /// Denotes the invokation state of a task
    /// </summary>
    [Flags]
    public enum TaskState
    {
        /// <summary>
        /// The Task has not been started
        /// </summary>
        Unstarted = 1,
        /// <summary>
        /// The task is currently running
        /// </summary>
        Running = 2,
        /// <summary>
        /// The task has completed its invokation
        /// </summary>
        Finished = 4,
        /// <summary>
        /// The task has aborted with an error
        /// </summary>
        Failed = 8
    }

    /// <summary>
    /// Abstract base class of processes to be performed by a TaskSheduler
    /// </summary>
    public abstract class Task : IComparable<Task>
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the Time that the task is schedudled to begin execution
        /// </summary>
        public DateTime InvokeTime { get; set; }

        /// <summary>
        /// Gets a human-readable name for this Task
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the unique ID for this task
        /// </summary>
        public Guid ID { get; set; }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised whenever this task is started
        /// </summary>
        public event EventHandler Started;

        /// <summary>
        /// Raised when this task has been completed
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// Raised just before the method invokation begins
        /// </summary>
        public event EventHandler Invoked;

        /// <summary>
        /// Raised whenever the task is canceled
        /// </summary>
        public event EventHandler Canceled;

        /// <summary>
        /// Fires the canceled notification
        /// </summary>
        public void OnCanceled()
        {
            // Runs on the caller's thread.
            if (Canceled != null)
                Canceled(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when an excetion is thrown in the thread pool thread
        /// </summary>
        public event EventHandler<FailureEventArgs> Failed;

        /// <summary>
        /// Raised whenever the state has changed
        /// </summary>
        public event EventHandler<StateChangedEventArgs> StateChanged;



        #endregion

        #region TaskState

        /// <summary>
        /// Gets or sets the current state of execution
        /// </summary>
        public TaskState State
        {
            get
            {
                return state;
            }

            set
            {
                state = value;
                // Raised on whichever thread sets the state: the scheduler's timer thread for
                // Running, a pool thread for Finished or Failed.
                if (StateChanged != null)
                    StateChanged(this, new StateChangedEventArgs() { State = state });
            }
        }

        /// <summary>
        /// The current state of the invokation
        /// </summary>
        TaskState state;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new anonymous task for immediate shedduling.
        /// </summary>
        public Task()
            : this(DateTime.Now, null)
        {
        }

        /// <summary>
        /// Initializes a new Task which will be executed soon.
        /// </summary>
        /// <param name="time">The date at which this should be shedduled</param>
        /// <param name="name">a human-readable name of the task.</param>
        public Task(DateTime time, string name)
        {
            // Set through the property, but no handler can be attached yet, so no StateChanged
            // fires here.
            State = TaskState.Unstarted;
            ID = Guid.NewGuid();
            InvokeTime = time;
            Name = name;
        }
        #endregion

        #region Invokation
        /// <summary>
        /// Invokes the task's InvokeMethod.  This event handles all of the notifications of 
        /// the several lifecycle events.
        /// </summary>
        public void Invoke()
        {
            // Running and Started are raised synchronously on the caller's thread, before the body
            // is queued.
            State = TaskState.Running;
            if (Started != null)
                Started(this, EventArgs.Empty);
            // Returns at once; completion and failure are reported later from the pool thread.
            ThreadPool.QueueUserWorkItem(ThreadPoolCallBack, null);
        }

        private void ThreadPoolCallBack(object status)
        {
            // Any exception from Invoked, InvokeMethod or the Finished handlers is caught here, so
            // a pool thread never crashes the process.
            try
            {
                if (Invoked != null)
                    Invoked(this, EventArgs.Empty);
                InvokeMethod();
                // Set only when InvokeMethod returns normally; a throwing Finished handler moves
                // the state on to Failed.
                State = TaskState.Finished;
                if (Finished != null)
                    Finished(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                State = TaskState.Failed;
                if (Failed != null)
                    Failed(this, new FailureEventArgs() { Exception = ex });
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread; exceptions become the Failed state and event.
        /// </summary>
        protected abstract void InvokeMethod();
        #endregion

        #region String formatting
        /// <summary>
        /// Returns a string representation of the task
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0} {1}", Name, InvokeTime);
        }
        #endregion

        #region Equals methods
        /// <summary>
        /// Determines whether the Task is equal to the provided object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality uses ID alone, while ordering also uses InvokeTime.
            Task other = obj as Task;
            if (other == null)
                return false;
            else
                return other.ID == ID;
        }

        /// <summary>
        /// Computes a hashcode for the task.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
        #endregion

        #region IComparable<T> Members

        /// <summary>
        /// Compares this task to another arbitrary task.
        /// </summary>
        /// <param name="other">An object to compare this task against</param>
        /// <returns></returns>
        public int CompareTo(Task other)
        {
            // Ties on InvokeTime are broken by ID, so distinct tasks due at the same moment still
            // get distinct sorted keys.
            int result = InvokeTime.CompareTo(other.InvokeTime);
            if (result == 0)
                return ID.CompareTo(other.ID);
            else
                return result;
        }

        #endregion

    }

    public delegate void MethodInvoker();

    public class DelegateTask : Task
    {
        private Delegate invoker;

        /// <summary>
        /// Uses the parameterless base constructor, so the task is unnamed and due at creation
        /// time.
        /// </summary>
        public DelegateTask(Delegate del)
        {
            this.invoker = del;

        }
        public DelegateTask(MethodInvoker del)
            : this((Delegate)del) { }
        public DelegateTask(MethodInvoker del, DateTime date)
            : this((Delegate)del, date) { }
        public DelegateTask(MethodInvoker del, DateTime date, string name)
            : this((Delegate)del, date, name) { }

        public DelegateTask(Delegate del, DateTime date)
            : base(date, null)
        {
            this.invoker = del;
        }

        public DelegateTask(Delegate del, DateTime date, string name)
            : base(date, name)
        {
            this.invoker = del;
        }


        protected override void InvokeMethod()
        {
            // Passes no arguments, so the delegate must take none or DynamicInvoke throws, marking
            // the task Failed.
            invoker.DynamicInvoke(new object[] { });
        }
    }
}
