/*
 * Serves customer data to callers as DTOs. A customer mapper supplies domain customers, which
 * become either a lookup collection for the full list or a detail DTO for a single customer. The
 * mapper comes from the constructor, or is a new CustomerMapper when none is given.
 */
using BRADADEX.DTO;
using BRADADEX.DataAccess.Mappers;
using BRADADEX.Task.Converters;

namespace BRADADEX.Task
{
    public class CustomerTask : ICustomerTask
    {
        private readonly ICustomerMapper customerMapper;

        public CustomerTask() : this(new BRADADEX.DataAccess.Mappers.CustomerMapper())
        {
        }
        
        public CustomerTask(ICustomerMapper customerMapper)
        {
            this.customerMapper = customerMapper;
        }

        public ILookupCollection GetCustomerList()
        {
            // Each customer from the mapper becomes an Id/Mnemonic pair through the converter, and
            // the pairs are wrapped in a LookupCollection.
            return new LookupCollection(
                new CustomerToLookupConverter().ConvertAllFrom(customerMapper.GetAllCustomers())
            );
        }

        public CustomerDTO GetDetailsForCustomer(int customerId)
        {
            var customer = customerMapper.FindById(customerId);
            // Copies the customer's fields in the order the constructor takes them; the Id is not
            // passed on.
            return new CustomerDTO(
                customer.Mnemonic,
                customer.CompanyName,
                customer.ContactName,
                customer.ContactTitle,
                customer.Address,
                customer.City,
                customer.Region,
                customer.PostalCode,
                customer.Country,
                customer.Phone,
                customer.Fax
            );

        }
    }
}
