using System.Collections.Generic;
using BRADADEX.Domain;

namespace BRADADEX.DataAccess.Mappers
{
    public interface ICustomerMapper
    {
        /// <summary>
        /// Returns every customer in the Customers table.
        /// </summary>
        IList<ICustomer> GetAllCustomers();
        /// <summary>
        /// Returns the customer with the given id, or null when there is none.
        /// </summary>
        ICustomer FindById(int customerId);
    }
}
