/*
 * Presents Assert.Assertions to the results window grouped by test method, and keeps a run counter
 * and a progress caption that raise PropertyChanged for the bindings. The counter and the caption
 * update separately, so updateProgressBarText must follow updateProgressBar or the caption shows
 * the old count.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using RalveZo.RevitTestKit.Assertions;

namespace RalveZo.RevitTestKit.UI
{
    /// <summary>
    /// Shows Assert's assertions grouped by test method; the executor advances the progress once
    /// per test run.
    /// </summary>
    public class UnitTestViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<IAssertion> Assertions => Assert.Assertions;
        public CollectionView AssertionGroupsCView { get; }
        public int TestCount { get; }
        public int TestsRun { get; private set; }
        public string ProgressText { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public UnitTestViewModel(int testCount)
        {
            TestCount = testCount;
            // The grouped view tracks the observable collection it wraps, so assertions added
            // later appear in their groups without rebuilding the view.
            AssertionGroupsCView = new ListCollectionView(Assertions);
            AssertionGroupsCView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(IAssertion.TestMethodName)));
            updateProgressBarText();
        }

        public void updateProgressBar()
        {
            TestsRun++;
            OnPropertyChanged(nameof(TestsRun));
        }

        public void updateProgressBarText()
        {
            // With 3 tests and 1 run this reads "1 of 3 tests run".
            ProgressText = TestsRun + " of " + TestCount + " tests run";
            OnPropertyChanged(nameof(ProgressText));
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
