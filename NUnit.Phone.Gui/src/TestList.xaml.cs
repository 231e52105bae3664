#pragma warning disable 108

namespace NUnit.Phone.Gui
{
    using global::System;
    using global::System.Windows;
    using global::System.Windows.Controls;
    using global::NUnit.Framework.Api;

    public partial class TestList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestList" /> class.
        /// </summary>
        public TestList()
        {
            this.InitializeComponent();
        }

        protected MainView MainView
        {
            get { return ViewHelper.RetrieveParent<MainView>(this); }
        }

        /// <summary>
        /// Handles the Click event of the child control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnChildClick(object sender, RoutedEventArgs e)
        {
            // Each row's button is bound to a test; anything else in its DataContext is ignored.
            var target = ((Button)sender).DataContext as ITest;
            if (target == null)
            {
                return;
            }

            // Navigating with only testid drops any result parameter, so the child opens as a list
            // unless AutoStart is set.
            this.MainView.Reload("testid", target.Id.ToString());
        }
    }
}
