using BRADADEX.DTO;
using BRADADEX.Task;

namespace BRADADEX.Presentation
{
    public class ViewCustomerPresenter
    {
        private readonly IViewCustomerView view;
        private readonly ICustomerTask task;

        public ViewCustomerPresenter(IViewCustomerView view, ICustomerTask task)
        {
            this.view = view;
            this.task = task;
        }

        /// <summary>
        /// Fills the view's customer list.
        /// </summary>
        public void Initialize()
        {
            // Binding replaces the view's list with the task's customer list.
            task.GetCustomerList().BindTo(view.CustomerList);
        }

        /// <summary>
        /// Shows the details of the customer selected in the view's list.
        /// </summary>
        public void DisplayCustomerDetails()
        {
            // The selected item's Value must parse as an int customer id. With no selection, or a
            // non-numeric value, this line throws and no label is set.
            ILookupDTO selectedCustomer = view.CustomerList.SelectedItem;
            CustomerDTO customer = task.GetDetailsForCustomer(int.Parse(selectedCustomer.Value));
            view.CompanyName = customer.CompanyName;
            view.ContactName = customer.ContactName;
            view.ContactTitle = customer.ContactTitle;
            view.Address = customer.Address;
            view.City = customer.City;
            view.Region = customer.Region;
            view.PostalCode = customer.PostalCode;
            // CountryOfResidence must be non-null here, or this line throws after the earlier
            // labels are already set.
            view.Country = customer.CountryOfResidence.Name;
            view.Phone = customer.Phone;
            view.Fax = customer.Fax;
        }
    }
}
