/*
 * RevitHost starts a thread that plays Revit's main thread. That thread registers the queue's
 * ExternalEvent and then runs raised events until the host is disposed. The tests hand work to
 * RevitExecutionQueue from the test thread and record which thread ran it. EnqueueWait blocks
 * until the work finishes and passes exceptions back to its caller. Enqueue routes each job by its
 * ThreadRouter, and an iterator routine changes thread at each yield. The UIUtil messages end up
 * in TaskDialog's record.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Revit.CommandQueue;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.UI;
using Xunit;

namespace RalveZo.Tests
{
    /// <summary>Revit's main thread: hands the queue its ExternalEvent there, then runs raised events until disposed.</summary>
    sealed class RevitHost : IDisposable
    {
        /// <summary>
        /// Cancelling this token ends the main loop, which lets Dispose join the thread.
        /// </summary>
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        readonly Thread thread;
        public int MainThreadId => thread.ManagedThreadId;

        public RevitHost(UIApplication application)
        {
            // The constructor waits on ready, so a test cannot enqueue work before
            // SetExternalEvent has run.
            using (var ready = new ManualResetEventSlim())
            {
                thread = new Thread(() =>
                {
                    // The event is created on the same thread that then runs the loop.
                    RevitExecutionQueue.SetExternalEvent(ExternalEvent.Create(new RevitExecutionQueue()));
                    ready.Set();
                    // Blocks until stop is cancelled.
                    ExternalEvent.RunMainLoop(application, stop.Token);
                });
                thread.Start();
                ready.Wait();
            }
        }

        /// <summary>
        /// Cancel must come before Join, because the loop only returns once the token is cancelled.
        /// </summary>
        public void Dispose() { stop.Cancel(); thread.Join(); }
    }

    /// <summary>Methods the queue runs by reflection, as RevitTestKit runs a test class's methods.</summary>
    public class QueuedMethods
    {
        /// <summary>
        /// The test compares this thread id with host.MainThreadId.
        /// </summary>
        public int RanOn;
        public void Job() => RanOn = Thread.CurrentThread.ManagedThreadId;
        public void Failing() => throw new InvalidOperationException("job failed");
    }

    [Collection(HostStatics.Name)]
    public class QueueTests
    {

        [Fact]
        public void EnqueueWait_runs_work_from_another_thread_on_the_main_thread_and_returns_after_it()
        {
            var m = new TestModel();
            using (var host = new RevitHost(new UIApplication(m.Doc.Application)))
            {
                int ranOn = 0, innerOn = 0;
                var renamed = false;
                // The inner EnqueueWait is called from work already on the main thread. It must
                // still finish, or innerOn would stay 0.
                RevitExecutionQueue.EnqueueWait(() =>
                {
                    ranOn = Thread.CurrentThread.ManagedThreadId;
                    renamed = m.Room.UpdateName("Kitchen");
                    RevitExecutionQueue.EnqueueWait(() => innerOn = Thread.CurrentThread.ManagedThreadId);
                });
                Assert.Equal(host.MainThreadId, ranOn);
                Assert.Equal(host.MainThreadId, innerOn);
                Assert.True(renamed);
                Assert.Equal("Kitchen", m.Room.Name);

                var methods = new QueuedMethods();
                // This overload takes an id, a MethodInfo and the object to invoke it on.
                RevitExecutionQueue.EnqueueWait(Guid.NewGuid(), typeof(QueuedMethods).GetMethod(nameof(QueuedMethods.Job)), methods);
                Assert.Equal(host.MainThreadId, methods.RanOn);
                // The job's exception comes back with its original type and message.
                Assert.Equal("job failed", Assert.Throws<InvalidOperationException>(() =>
                    RevitExecutionQueue.EnqueueWait(Guid.NewGuid(), typeof(QueuedMethods).GetMethod(nameof(QueuedMethods.Failing)), methods)).Message);
                // Queued work runs without an open transaction, so changing the model throws, and
                // the exception reaches the caller.
                Assert.Throws<Autodesk.Revit.Exceptions.ModificationOutsideTransactionException>(() => RevitExecutionQueue.EnqueueWait(() => Level.Create(m.Doc, 30)));
            }
        }

        [Fact]
        public void Enqueue_routes_work_to_the_main_thread_or_a_background_thread()
        {
            var m = new TestModel();
            using (var host = new RevitHost(new UIApplication(m.Doc.Application)))
            using (var done = new CountdownEvent(3))
            {
                // Jobs run on different threads, so the list is locked on each add.
                var ran = new List<(string Job, int Thread)>();
                // Each job records itself, then signals. The count of 3 reaches zero once all
                // three jobs have run.
                Action Record(string job) => () => { lock (ran) ran.Add((job, Thread.CurrentThread.ManagedThreadId)); done.Signal(); };
                RevitExecutionQueue.Enqueue(Record("release"), ThreadRouter.MainRelease);
                RevitExecutionQueue.Enqueue(Record("main"), ThreadRouter.Main);
                RevitExecutionQueue.Enqueue(Record("background"), ThreadRouter.Secondary);
                // The 5000 ms timeout makes a job that never runs fail the test instead of hanging
                // it.
                Assert.True(done.Wait(5000));

                Assert.Contains(("release", host.MainThreadId), ran);
                Assert.Contains(("main", host.MainThreadId), ran);
                // The background job must run neither on the main thread nor on the test thread.
                Assert.DoesNotContain(ran, r => r.Job == "background" && (r.Thread == host.MainThreadId || r.Thread == Thread.CurrentThread.ManagedThreadId));
                // MainRelease, enqueued first, must run before Main.
                Assert.True(ran.IndexOf(("release", host.MainThreadId)) < ran.IndexOf(("main", host.MainThreadId)));
            }
        }

        [Fact]
        public void A_routine_runs_each_step_where_the_step_before_routed_it()
        {
            var m = new TestModel();
            using (var host = new RevitHost(new UIApplication(m.Doc.Application)))
            using (var done = new ManualResetEventSlim())
            {
                var steps = new List<int>();
                // The first step runs on the main thread, and each yielded router chooses where
                // the next step runs.
                IEnumerable<ThreadRouter> Routine()
                {
                    steps.Add(Thread.CurrentThread.ManagedThreadId);
                    yield return ThreadRouter.Secondary;
                    steps.Add(Thread.CurrentThread.ManagedThreadId);
                    yield return ThreadRouter.Main;
                    steps.Add(Thread.CurrentThread.ManagedThreadId);
                    done.Set();
                }
                RevitExecutionQueue.Enqueue(Routine());
                Assert.True(done.Wait(5000));

                Assert.Equal(host.MainThreadId, steps[0]);
                Assert.NotEqual(host.MainThreadId, steps[1]);
                Assert.Equal(host.MainThreadId, steps[2]);
            }
        }

        [Fact]
        public void UIUtil_messages_reach_Revits_task_dialog()
        {
            var m = new TestModel();
            using (new RevitHost(new UIApplication(m.Doc.Application)))
            {
                RevitExecutionQueue.EnqueueWait(() =>
                {
                    // The room in a new TestModel has number 1, which the check after the host is
                    // disposed relies on.
                    UIUtil.ShowRevitDialogMessage("Layout", "Room " + m.Room.Number + " has no boundary.");
                    // With no transaction open, Level.Create throws, and its message is passed to
                    // the error dialog.
                    try { Level.Create(m.Doc, 30); }
                    catch (Exception e) { UIUtil.ShowRevitDialogExceptionError(e); }
                });
            }

            // The record is read after the host is disposed; the dialogs stay recorded.
            Assert.True(HostStatics.Shown("Layout", "Room 1 has no boundary."));
            Assert.True(HostStatics.Shown("Error", "No transaction is open: the document cannot be changed."));
        }
    }
}
