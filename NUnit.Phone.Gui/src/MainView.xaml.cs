#pragma warning disable 108

namespace NUnit.Phone.Gui
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Resources;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Phone.Controls;

    public partial class MainView
    {
        public static readonly DependencyProperty AppTitleProperty = DependencyProperty.Register(
            "AppTitle", typeof(string), typeof(MainView), new PropertyMetadata("NUNIT 4 PHONE"));

        /// <summary>
        /// Example: path "/MainPage.xaml", name "testid" and value "12" give
        /// "/MainPage.xaml?testid=12".
        /// </summary>
        private const string UriFormat = "{0}?{1}={2}";

        private PhoneApplicationPage page;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainView" /> class.
        /// </summary>
        public MainView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// タイトルを取得または設定します。
        /// </summary>
        public string AppTitle
        {
            get { return (string)this.GetValue(AppTitleProperty); }
            set { this.SetValue(AppTitleProperty, value); }
        }

        /// <summary>
        /// 現在の画面情報を取得します。
        /// </summary>
        public PhoneApplicationPage Page
        {
            get
            {
                if (this.page == null)
                {
                    this.page = ViewHelper.RetrieveParent<PhoneApplicationPage>(this);
                }

                return this.page;
            }
        }

        public void Reload(string name, string value)
        {
            // The current query is cut off and replaced by this one pair, so parameters such as
            // testid are not carried over.
            var current = this.Page.NavigationService.CurrentSource.OriginalString;
            string path;
            if (current.Contains("?"))
            {
                path = current.Substring(0, current.IndexOf("?"));
            }
            else
            {
                path = current;
            }

            var uriPath = string.Format(CultureInfo.InvariantCulture, UriFormat, path, name, value);

            var uri = new Uri(uriPath, UriKind.Relative);
            this.Page.NavigationService.Navigate(uri);
        }

        /// <summary>
        /// Provides the behavior for the Arrange pass of Silverlight layout. Classes can override this method to define their own Arrange pass behavior.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // This runs on every arrange pass; InitializeDataContext does its work only while
            // DataContext is still null.
            this.InitializeDataContext();
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Handles the Click event of the _start control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnStartClick(object sender, RoutedEventArgs e)
        {
            this.Reload("result", "true");
        }

        /// <summary>
        /// Handles the Click event of the _showResultList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnShowResultListClick(object sender, RoutedEventArgs e)
        {
            // Same navigation as the start button: both show results by reloading with
            // result=true.
            this.Reload("result", "true");
        }

        private void InitializeDataContext()
        {
            if (this.DataContext != null)
            {
                return;
            }

            // Reading RootTest loads the tests, so AddAssembly calls after this point throw.
            var identifier = TestManager.Instance.RootTest.Id;
            if (this.Page.NavigationContext.QueryString.ContainsKey("testid"))
            {
                var testId = this.Page.NavigationContext.QueryString["testid"];
                if (!string.IsNullOrEmpty(testId))
                {
                    // A non-numeric testid makes TryParse set identifier to 0 rather than keep the
                    // root id.
                    int.TryParse(testId, out identifier);
                }
            }

            var result = false;
            // An explicit result parameter decides alone, so result=false suppresses AutoStart;
            // without it, AutoStart starts a run on every navigation to this view, including
            // drill-ins.
            if (this.Page.NavigationContext.QueryString.ContainsKey("result"))
            {
                if (string.Equals("true", this.Page.NavigationContext.QueryString["result"], StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
            }
            else if (TestManager.Instance.AutoStart)
            {
                result = true;
            }

            if (result)
            {
                this.list.Visibility = Visibility.Collapsed;
                this.resultList.Visibility = Visibility.Visible;

                ResultListViewModel.Instance.ExecuteStart();
            }

            // Set last, because a non-null DataContext is what stops later arrange passes from
            // starting another run.
            this.DataContext = new MainViewModel(identifier, result);
        }
    }
}
