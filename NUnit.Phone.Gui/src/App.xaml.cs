namespace NUnit.Phone.Gui
{
    using System.Windows;
    using System.Windows.Navigation;
    using Microsoft.Phone.Controls;

    /// <summary>
    /// The application: registers the test assembly, then shows the frame, which opens MainPage
    /// (the manifest's default task) with MainView.
    /// </summary>
    public partial class App : Application
    {
        private bool phoneApplicationInitialized;

        public App()
        {
            this.InitializeComponent();

            // The tests of NUnit.Phone.Test are compiled into this app (see the project file).
            // They must be added before MainView first reads TestManager.Instance.RootTest.
            TestManager.Instance.AddAssembly(typeof(global::NUnit.Phone.Test.SimpleTest).Assembly);

            this.InitializePhoneApplication();
        }

        /// <summary>
        /// The frame that hosts the pages.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        private void InitializePhoneApplication()
        {
            if (this.phoneApplicationInitialized)
            {
                return;
            }

            this.RootFrame = new PhoneApplicationFrame();
            this.RootFrame.Navigated += this.CompleteInitializePhoneApplication;
            this.phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // The frame becomes visible once the first page has been navigated to.
            if (this.RootVisual != this.RootFrame)
            {
                this.RootVisual = this.RootFrame;
            }

            this.RootFrame.Navigated -= this.CompleteInitializePhoneApplication;
        }
    }
}
