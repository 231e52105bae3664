namespace NUnit.Phone.Gui
{
    using global::System.Collections.ObjectModel;
    using global::System.Threading;
    using global::System.Windows;

    using global::NUnit.Framework.Api;
    using global::NUnit.Framework.Internal;

    /// <summary>
    /// Runs the registered tests and collects the result of every test case for the result list.
    /// </summary>
    public class ResultListViewModel : ITestListener
    {
        private static ResultListViewModel instance;

        private readonly ObservableCollection<ITestResult> results = new ObservableCollection<ITestResult>();

        private ResultListViewModel()
        {
            // Registered once, so repeated runs do not report each result twice.
            TestManager.Instance.Runner.AddListener(this);
        }

        public static ResultListViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ResultListViewModel();
                }

                return instance;
            }
        }

        /// <summary>
        /// The results of the test cases run so far, in the order they finished.
        /// </summary>
        public ObservableCollection<ITestResult> Results
        {
            get { return this.results; }
        }

        /// <summary>
        /// Clears the list and runs every registered test on a worker thread, so the page stays
        /// responsive; results are added on the UI thread as each test case finishes.
        /// </summary>
        public void ExecuteStart()
        {
            this.results.Clear();
            // The runner takes the loaded tree itself (an internal Test), which RootTest hands out as ITest.
            var root = (Test)TestManager.Instance.RootTest;
            var runner = TestManager.Instance.Runner;
            ThreadPool.QueueUserWorkItem(state => runner.Run(root));
        }

        void ITestListener.TestStarted(ITest test)
        {
        }

        void ITestListener.TestFinished(ITestResult result)
        {
            // Suites report too; only test cases (results without children) are listed.
            if (!result.HasChildren)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => this.results.Add(result));
            }
        }

        void ITestListener.TestOutput(TestOutput testOutput)
        {
        }
    }
}
