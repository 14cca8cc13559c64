using System;
using System.Collections.Generic;
using System.Threading;
using Calnorex.Tasks;
using Xunit;

namespace Calnorex.Tests
{
    /// <summary>
    /// These tests exercise TaskSheduler and DelegateTask in-process, without a server. They cover
    /// run order and event order, failure reporting, removal and cancellation by task or id, and
    /// how tasks compare and test for equality. AddsFromAnotherThread checks that the scheduler's
    /// list is not left locked after a subscriber throws.
    /// </summary>
    public class TaskTests
    {
        /// <summary>
        /// Whether another thread can still add a task, that is whether the list lock was let go.
        /// </summary>
        static bool AddsFromAnotherThread(TaskSheduler sheduler)
        {
            // The thread is a background thread, so if it stays blocked it does not keep the test
            // process alive. Join returns false if it is still blocked after two seconds.
            Thread adder = new Thread(() => sheduler.AddTask(new DelegateTask(() => { }, DateTime.Now.AddMinutes(1)))) { IsBackground = true };
            adder.Start();
            return adder.Join(2000);
        }

        [Fact]
        public void ScheduleRunsDueTasksEarliestFirstWithTheirEvents()
        {
            TaskSheduler sheduler = new TaskSheduler();
            List<string> seen = new List<string>();
            ManualResetEventSlim done = new ManualResetEventSlim();
            // Late is added first but due 100 ms after early, so the scheduler must order tasks by
            // due time, not by when they were added.
            DelegateTask late = new DelegateTask(() => { lock (seen) seen.Add("late ran"); done.Set(); }, DateTime.Now.AddMilliseconds(300), "late");
            DelegateTask early = new DelegateTask(() => { lock (seen) seen.Add("early ran"); }, DateTime.Now.AddMilliseconds(200), "early");
            List<TaskState> states = new List<TaskState>();
            early.StateChanged += (s, e) => { lock (seen) states.Add(e.State); };
            early.Started += (s, e) => { lock (seen) seen.Add("early started"); };
            early.Invoked += (s, e) => { lock (seen) seen.Add("early invoked"); };
            early.Finished += (s, e) => { lock (seen) seen.Add("early finished"); };
            sheduler.TaskAdded += (s, e) => { lock (seen) seen.Add("added " + e.Task.Name); };
            sheduler.TaskInvoking += (s, e) => { lock (seen) seen.Add("invoking " + e.Task.Name); };
            sheduler.TaskRemoved += (s, e) => { lock (seen) seen.Add("removed " + e.Task.Name); };

            sheduler.AddTask(late);
            sheduler.AddTask(early);
            Assert.True(done.Wait(5000));
            // Gives late's removal event time to arrive after its action signals done.
            Thread.Sleep(100);

            lock (seen)
            {
                // Both additions come before any run, and the scheduler's TaskInvoking precedes
                // the task's own Started.
                Assert.Equal(new[] { "added late", "added early", "invoking early", "early started" }, seen.GetRange(0, 4));
                Assert.True(seen.IndexOf("early invoked") < seen.IndexOf("early ran"));
                Assert.True(seen.IndexOf("early ran") < seen.IndexOf("early finished"));
                Assert.True(seen.IndexOf("removed early") < seen.IndexOf("invoking late"));
                Assert.Contains("removed late", seen);
                // StateChanged fires exactly twice, Running then Finished.
                Assert.Equal(new[] { TaskState.Running, TaskState.Finished }, states);
            }
            Assert.Empty(sheduler.Tasks);
        }

        [Fact]
        public void FailureEndsFailedWithTheException()
        {
            TaskSheduler sheduler = new TaskSheduler();
            ManualResetEventSlim failed = new ManualResetEventSlim();
            Exception caught = null;
            DelegateTask task = new DelegateTask(() => { throw new InvalidOperationException("broken"); });
            task.Failed += (s, e) => { caught = e.Exception; failed.Set(); };
            sheduler.AddTask(task);

            Assert.True(failed.Wait(5000));
            Assert.Equal(TaskState.Failed, task.State);
            // GetBaseException unwraps the exception in case it reaches Failed wrapped.
            Assert.Equal("broken", caught.GetBaseException().Message);
        }

        [Fact]
        public void RemoveByTaskOrIdTakesQueuedTasksOutBeforeTheyRun()
        {
            TaskSheduler sheduler = new TaskSheduler();
            bool ran = false;
            DelegateTask first = new DelegateTask(() => ran = true, DateTime.Now.AddMilliseconds(300), "first");
            DelegateTask second = new DelegateTask(() => ran = true, DateTime.Now.AddMilliseconds(400), "second");
            sheduler.AddTask(second);
            sheduler.AddTask(first);
            // NextTast reports the earliest due task whatever order the tasks were added in.
            Assert.Same(first, sheduler.NextTast);

            sheduler.RemoveTask(first);
            Assert.Same(second, sheduler.NextTast);
            sheduler.RemoveTask(second.ID);
            // Sleeps past both due times to show that the removed tasks never run.
            Thread.Sleep(600);

            Assert.Null(sheduler.NextTast);
            Assert.False(ran);

            DelegateTask third = new DelegateTask(() => { }, DateTime.Now.AddMinutes(1), "third");
            sheduler.AddTask(third);
            sheduler.TaskRemoved += (s, e) => { throw new InvalidOperationException("subscriber failed"); };
            // An exception from a TaskRemoved subscriber propagates out of RemoveTask, yet the
            // next line shows the list lock was still released.
            Assert.Throws<InvalidOperationException>(() => sheduler.RemoveTask(third.ID));
            Assert.True(AddsFromAnotherThread(sheduler));
        }

        [Fact]
        public void CancelRemovesAQueuedTaskAndRaisesBothEventsButIgnoresAnUnknownId()
        {
            TaskSheduler sheduler = new TaskSheduler();
            DelegateTask task = new DelegateTask(() => { }, DateTime.Now.AddMinutes(1), "later");
            List<string> seen = new List<string>();
            task.Canceled += (s, e) => seen.Add("task canceled");
            sheduler.TaskCanceled += (s, e) => seen.Add("sheduler canceled " + e.Task.Name);
            sheduler.AddTask(task);

            // An unknown id raises no events and leaves the queue unchanged.
            sheduler.CancelTask(Guid.NewGuid());
            Assert.Empty(seen);
            Assert.Single(sheduler.Tasks);

            sheduler.CancelTask(task.ID);
            // The task's own Canceled fires before the scheduler's TaskCanceled.
            Assert.Equal(new[] { "task canceled", "sheduler canceled later" }, seen);
            Assert.Empty(sheduler.Tasks);

            DelegateTask other = new DelegateTask(() => { }, DateTime.Now.AddMinutes(1), "other");
            sheduler.AddTask(other);
            sheduler.TaskRemoved += (s, e) => { throw new InvalidOperationException("subscriber failed"); };
            Assert.Throws<InvalidOperationException>(() => sheduler.CancelTask(other.ID));
            Assert.True(AddsFromAnotherThread(sheduler));
        }

        [Fact]
        public void TasksOrderByTimeThenByIdAndEqualByIdAlone()
        {
            DateTime now = DateTime.Now;
            DelegateTask a = new DelegateTask(() => { }, now);
            DelegateTask b = new DelegateTask(() => { }, now);
            DelegateTask later = new DelegateTask(() => { }, now.AddSeconds(1));

            Assert.True(a.CompareTo(later) < 0);
            // With equal times, the order falls back to comparing IDs.
            Assert.Equal(a.ID.CompareTo(b.ID), a.CompareTo(b));
            Assert.False(a.Equals(b));
            // Giving later a's ID makes the two equal with matching hash codes despite their
            // different times, so equality depends on ID alone.
            later.ID = a.ID;
            Assert.True(a.Equals(later));
            Assert.Equal(a.GetHashCode(), later.GetHashCode());
        }
    }
}
