/*
 * Finds methods marked with RevitUnitTestAttribute on test class instances, lets the user pick
 * which to run in a modal chooser, and runs the chosen ones through the Revit execution queue. The
 * public methods are iterators that yield ThreadRouter values, so nothing runs until the sequence
 * is enumerated. Each yielded value tells the enumerating code which thread should continue. Both
 * public overloads yield MainRelease, build TestInfo records, then forward every value from the
 * private overload, which shows a progress window and updates it after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using RalveZo.Revit.CommandQueue;
using RalveZo.RevitTestKit.UI;

namespace RalveZo.RevitTestKit
{
    public class RevitUnitTestExecutor
    {
        public static IEnumerable<ThreadRouter> RunTestsFor(IntPtr revitHandle, IList<object> testClassInstances)
        {
            yield return ThreadRouter.MainRelease;
            var testInfoList = new List<TestInfo>();
            foreach (var instance in testClassInstances)
            {
                testInfoList.AddRange(MakeTestInfosFromInstance(instance));
            }

            foreach (var any in RunTestsFor(revitHandle, testInfoList.ToArray()))
            {
                yield return any;
            }
        }

        public static IEnumerable<ThreadRouter> RunTestsFor(IntPtr revitHandle, object testClassInstance)
        {
            yield return ThreadRouter.MainRelease;

            var testInfos = MakeTestInfosFromInstance(testClassInstance);

            foreach (var any in RunTestsFor(revitHandle, testInfos))
            {
                yield return any;
            }
        }

        /// <summary>
        /// Searches public, non-public, instance and static methods. The attribute must match the
        /// exact type, so subclasses of it are not picked up, and methods without it are dropped.
        /// </summary>
        private static TestInfo[] MakeTestInfosFromInstance(object testClassInstance)
        {
            return testClassInstance.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                .Select(x =>
                {
                    var attributes = x.GetCustomAttributes();
                    return new TestInfo(testClassInstance, x, (RevitUnitTestAttribute) attributes
                        .SingleOrDefault(a => a.GetType() == typeof(RevitUnitTestAttribute)));
                })
                .Where(x => x.UnitTestAttribute != null)
                .ToArray();
        }

        private static IEnumerable<ThreadRouter> RunTestsFor(IntPtr revitHandle, TestInfo[] testInfos)
        {
            var testNames = testInfos.Select(x => x.MethodInfo.Name);
            Window chooser = new UnitTestChooserView(revitHandle, testNames, "Revit Unit Tests - Select Tests", "Select Unit Tests to Run", "Run Unit Tests");
            chooser.ShowDialog();

            // Closing the chooser without a true dialog result ends the sequence before any test
            // runs.
            if (!(chooser.DataContext is UnitTestChooserViewModel userChoice && userChoice.DialogResult == true))
            {
                yield break;
            }

            // Matches by method name only, so overloads that share a selected name all run. The
            // query is deferred and is enumerated again by both Count and the loop.
            var testsToRun = testInfos.Where(x => userChoice.userSelection.Contains(x.MethodInfo.Name));

            UnitTestView unitTestWindow = new UnitTestView(revitHandle, testsToRun.Count());
            unitTestWindow.Show();

            UnitTestViewModel unitTestViewModel = unitTestWindow.DataContext as UnitTestViewModel;
            //clear datacontext, without this could hit thread locking errors when performing multiple unit tests back to back in quick succession within the dialog
            unitTestViewModel.Assertions.Clear();

            foreach (var testInfo in testsToRun)
            {
                var id = Guid.NewGuid();

                // Each test is queued after switching to Secondary, and the loop returns to Main
                // before touching the window.
                yield return ThreadRouter.Secondary;
                try
                {
                    //after test execution is complete, row is updated in results datagrid via Assert.Log() mechanism (IAssertion view model add to ObservableCollection)
                    RevitExecutionQueue.EnqueueWait(id, testInfo.MethodInfo, testInfo.ObjectInstance);
                }
                catch (Exception e)
                {
                    JobNotifier.NotifyException(id, e);

                    // The failure entry is labelled with the attribute's TestName, or with the
                    // method name when TestName is blank or whitespace.
                    var methodName = string.IsNullOrWhiteSpace(testInfo.UnitTestAttribute.TestName)
                        ? testInfo.MethodInfo.Name
                        : testInfo.UnitTestAttribute.TestName;

                    // The failure is logged through the queue on Main, not directly here, because
                    // this catch runs after the switch to Secondary.
                    RevitExecutionQueue.Enqueue(() =>
                    {
                        Assert.Failed(methodName, "unit test " + methodName + " failed and threw exception " + e.Message + " " + e.StackTrace); 
                    }, ThreadRouter.Main);
                }

                yield return ThreadRouter.Main;

                //update progress bar value and text
                unitTestWindow.progressBar.Dispatcher.Invoke((ProgressBarDelegate)unitTestViewModel.updateProgressBar, DispatcherPriority.Background, null);
                unitTestWindow.progressBar.Dispatcher.Invoke((ProgressBarDelegate)unitTestViewModel.updateProgressBarText, DispatcherPriority.Background, null);
                
                //refresh UI
                unitTestViewModel.AssertionGroupsCView.Dispatcher.Invoke(unitTestViewModel.AssertionGroupsCView.Refresh, DispatcherPriority.Background);
            }

            System.Media.SystemSounds.Hand.Play();

            yield return ThreadRouter.MainRelease;
        }
        /// <summary>
        /// A concrete delegate type is needed because a method group cannot be passed where a plain
        /// Delegate is expected.
        /// </summary>
        private delegate void ProgressBarDelegate();
    }
}
