namespace NUnit.Phone.Gui
{
    using global::NUnit.Framework.Api;

    /// <summary>
    /// What MainView binds: the test it shows (its children fill the test list) and the results.
    /// </summary>
    public class MainViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel" /> class for the test with
        /// the given id; <paramref name="result"/> tells whether the view shows the results.
        /// </summary>
        public MainViewModel(int identifier, bool result)
        {
            // An unknown id gives a null test, so the list shows nothing.
            this.Test = TestManager.Instance.RetrieveTest(identifier);
            this.ShowsResult = result;
        }

        /// <summary>
        /// The test whose children the list shows.
        /// </summary>
        public ITest Test { get; private set; }

        /// <summary>
        /// True when the view shows the result list instead of the test list.
        /// </summary>
        public bool ShowsResult { get; private set; }

        /// <summary>
        /// The results of the current run.
        /// </summary>
        public ResultListViewModel ResultList
        {
            get { return ResultListViewModel.Instance; }
        }
    }
}
