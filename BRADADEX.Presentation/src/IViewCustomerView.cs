using BRADADEX.DTO;

namespace BRADADEX.Presentation
{
    /// <summary>
    /// The customer page as its presenter sees it: the list of customers to pick from and the
    /// detail fields of the picked one.
    /// </summary>
    public interface IViewCustomerView
    {
        ILookupList CustomerList { get; }
        string CompanyName { set; }
        string ContactName { set; }
        string ContactTitle { set; }
        string Address { set; }
        string City { set; }
        string Region { set; }
        string PostalCode { set; }
        string Country { set; }
        string Phone { set; }
        string Fax { set; }
    }
}
