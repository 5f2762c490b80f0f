using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.UI;

namespace RalveZo.Revit.CommandQueue
{
    /// <summary>
    /// Runs work on Revit's main thread from anywhere (a modeless window, a timer, a background
    /// thread): work is queued and one ExternalEvent, whose handler is this class, drains the
    /// queue when Revit raises it.
    /// </summary>
    public class RevitExecutionQueue : IExternalEventHandler
    {
        private static readonly ConcurrentQueue<(Guid Id, Action Action, ThreadRouter Router)> Jobs =
            new ConcurrentQueue<(Guid, Action, ThreadRouter)>();

        private static ExternalEvent externalEvent;
        private static int mainThreadId;

        /// <summary>
        /// Called once by the add-in's start, on Revit's main thread, with
        /// ExternalEvent.Create(new RevitExecutionQueue()).
        /// </summary>
        public static void SetExternalEvent(ExternalEvent revitEvent)
        {
            externalEvent = revitEvent;
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Queues the action for the route and returns at once; errors go to JobNotifier.
        /// </summary>
        public static void Enqueue(Action action, ThreadRouter router)
        {
            Enqueue(Guid.NewGuid(), action, router);
        }

        /// <summary>
        /// Runs the action on Revit's main thread and returns when it has run, throwing what it
        /// threw. Called on the main thread itself, it runs at once, since waiting there would
        /// keep the event from ever running.
        /// </summary>
        public static void EnqueueWait(Action action)
        {
            EnqueueWait(Guid.NewGuid(), action);
        }

        /// <summary>
        /// Runs a parameterless method of the instance (a test method) on Revit's main thread and
        /// waits for it; an exception thrown by the method is rethrown as it is.
        /// </summary>
        public static void EnqueueWait(Guid id, MethodInfo method, object instance)
        {
            EnqueueWait(id, () =>
            {
                try
                {
                    method.Invoke(instance, null);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            });
        }

        private static void EnqueueWait(Guid id, Action action)
        {
            if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
            {
                action();
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(id, () =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, ThreadRouter.Main);
                done.Wait();
            }

            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Runs a routine such as RevitUnitTestExecutor.RunTestsFor step by step: its first step runs
        /// on the main thread, each later one where the ThreadRouter yielded before it says.
        /// </summary>
        public static void Enqueue(IEnumerable<ThreadRouter> routine)
        {
            EnqueueStep(routine.GetEnumerator(), ThreadRouter.Main);
        }

        private static void EnqueueStep(IEnumerator<ThreadRouter> steps, ThreadRouter router)
        {
            Enqueue(() =>
            {
                if (steps.MoveNext()) EnqueueStep(steps, steps.Current);
            }, router);
        }

        private static void Enqueue(Guid id, Action action, ThreadRouter router)
        {
            if (router == ThreadRouter.Secondary)
            {
                Task.Run(() => Run(id, action));
                return;
            }

            Jobs.Enqueue((id, action, router));
            externalEvent.Raise();
        }

        private static void Run(Guid id, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                JobNotifier.NotifyException(id, e);
            }
        }

        /// <summary>
        /// Revit calls this on its main thread when the event was raised: runs the queued work in
        /// order, stopping after a MainRelease job and raising the event again for what is left.
        /// </summary>
        public void Execute(UIApplication app)
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            while (Jobs.TryDequeue(out var job))
            {
                Run(job.Id, job.Action);
                if (job.Router != ThreadRouter.MainRelease) continue;

                if (!Jobs.IsEmpty) externalEvent.Raise();
                return;
            }
        }

        public string GetName()
        {
            return nameof(RevitExecutionQueue);
        }
    }
}
