using BRADADEX.DTO;

namespace BRADADEX.Task
{
    /// <summary>
    /// Offers a lookup list of all customers and one customer's details by id.
    /// </summary>
    public interface ICustomerTask
    {
        ILookupCollection GetCustomerList();
        CustomerDTO GetDetailsForCustomer(int customerId);
    }
}
