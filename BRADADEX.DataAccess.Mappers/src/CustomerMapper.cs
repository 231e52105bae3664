using System;
using System.Collections.Generic;
using System.Data;
using BRADADEX.Domain;
using BRADADEX.ValueObject;

namespace BRADADEX.DataAccess.Mappers
{
    /// <summary>
    /// Reads customers from the Customers table through the database gateway.
    /// </summary>
    public class CustomerMapper : ICustomerMapper
    {
        private const string SELECT_ALL_CUSTOMERS = "SELECT * FROM Customers ORDER BY CustomerId";
        private const string SELECT_CUSTOMER_BY_ID = "SELECT * FROM Customers WHERE CustomerId = @CustomerId";

        /// <summary>
        /// Each mapper builds its own gateway; nothing here passes one in or shares one.
        /// </summary>
        private readonly DatabaseGateway gateway = new DatabaseGateway();

        public IList<ICustomer> GetAllCustomers()
        {
            IList<ICustomer> customers = new List<ICustomer>();
            foreach (DataRow row in gateway.QueryForDataTable(SELECT_ALL_CUSTOMERS).Rows)
            {
                customers.Add(MapFrom(row));
            }
            return customers;
        }

        public ICustomer FindById(int customerId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@CustomerId", customerId);
            DataTable table = gateway.QueryForDataTable(SELECT_CUSTOMER_BY_ID, parameters);
            // No matching row gives null rather than an exception. If several rows match, only the
            // first is mapped.
            return table.Rows.Count == 0 ? null : MapFrom(table.Rows[0]);
        }

        private static ICustomer MapFrom(DataRow row)
        {
            // CustomerId goes through Convert.ToInt32, which throws on a NULL column. Country goes
            // through Convert.ToString, not TextOf, so a NULL there is not handed to FindByName as
            // null.
            return new Customer(
                Convert.ToInt32(row["CustomerId"]),
                TextOf(row, "Mnemonic"),
                TextOf(row, "CompanyName"),
                TextOf(row, "ContactName"),
                TextOf(row, "ContactTitle"),
                TextOf(row, "Address"),
                TextOf(row, "City"),
                TextOf(row, "Region"),
                TextOf(row, "PostalCode"),
                Country.FindByName(Convert.ToString(row["Country"])),
                TextOf(row, "Phone"),
                TextOf(row, "Fax"));
        }

        /// <summary>
        /// A NULL column reads as null.
        /// </summary>
        private static string TextOf(DataRow row, string columnName)
        {
            // "as" gives null both for DBNull and for a column whose value is not a string.
            return row[columnName] as string;
        }
    }
}
