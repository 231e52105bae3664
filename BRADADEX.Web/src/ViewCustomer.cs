using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using BRADADEX.DTO;
using BRADADEX.Presentation;
using BRADADEX.Task;
using BRADADEX.Web.Controls;

namespace BRADADEX.Web
{
    /// <summary>
    /// Default.aspx: lists the customers and shows the details of the one picked. The presenter does
    /// the work; a failure to reach the data is reported on the page instead of the data.
    /// </summary>
    public class ViewCustomer : Page, IViewCustomerView
    {
        protected Label errorLabel;
        protected DropDownList customerDropDownList;
        protected Button viewDetailsButton;
        protected Label companyNameLabel;
        protected Label contactNameLabel;
        protected Label contactTitleLabel;
        protected Label addressLabel;
        protected Label cityLabel;
        protected Label regionLabel;
        protected Label postalCodeLabel;
        protected Label countryLabel;
        protected Label phoneLabel;
        protected Label faxLabel;

        private ViewCustomerPresenter presenter;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Built in OnInit so the presenter exists before Page_Load and before postback event
            // handlers run.
            presenter = new ViewCustomerPresenter(this, new CustomerTask());
            // Must be attached on every request, before the click event is raised. A handler added
            // after that point would miss the current postback.
            viewDetailsButton.Click += delegate { Run(presenter.DisplayCustomerDetails); };
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request fills the list. The drop-down keeps its items across
            // postbacks, and binding again would replace them before the click handler reads the
            // selection.
            if (!IsPostBack)
            {
                Run(presenter.Initialize);
            }
        }

        private void Run(Action job)
        {
            try
            {
                job();
            }
            catch (Exception e)
            {
                // Any exception is caught here, so the page still renders. Labels set before the
                // failure keep their new text.
                errorLabel.Text = "The customer data could not be read: " + e.Message;
            }
        }

        public ILookupList CustomerList
        {
            // Each read wraps the same drop-down anew. The wrapper holds no state of its own, so a
            // fresh one per call is harmless.
            get { return new WebLookupList(customerDropDownList); }
        }

        public string CompanyName
        {
            set { companyNameLabel.Text = value; }
        }

        public string ContactName
        {
            set { contactNameLabel.Text = value; }
        }

        public string ContactTitle
        {
            set { contactTitleLabel.Text = value; }
        }

        public string Address
        {
            set { addressLabel.Text = value; }
        }

        public string City
        {
            set { cityLabel.Text = value; }
        }

        public string Region
        {
            set { regionLabel.Text = value; }
        }

        public string PostalCode
        {
            set { postalCodeLabel.Text = value; }
        }

        public string Country
        {
            set { countryLabel.Text = value; }
        }

        public string Phone
        {
            set { phoneLabel.Text = value; }
        }

        public string Fax
        {
            set { faxLabel.Text = value; }
        }
    }
}
