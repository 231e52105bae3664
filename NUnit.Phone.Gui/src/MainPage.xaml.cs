namespace NUnit.Phone.Gui
{
    using Microsoft.Phone.Controls;

    /// <summary>
    /// The page that hosts MainView.
    /// </summary>
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            this.InitializeComponent();
        }
    }
}
