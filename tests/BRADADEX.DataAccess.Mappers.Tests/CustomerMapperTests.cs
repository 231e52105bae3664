using System.Collections.Generic;
using System.Linq;
using BRADADEX.DataAccess.Mappers;
using BRADADEX.Domain;
using BRADADEX.ValueObject;
using NUnit.Framework;

namespace BRADADEX.DataAccess.Mappers.Tests
{
    /// <summary>
    /// The mapper against the database created from BRADADEX.DataAccess's BRADADEX.sql (see README).
    /// </summary>
    [TestFixture]
    public class CustomerMapperTests
    {
        private readonly ICustomerMapper mapper = new CustomerMapper();

        [Test]
        public void GetAllCustomersReadsTheSeededCustomersInIdOrder()
        {
            IList<ICustomer> customers = mapper.GetAllCustomers();

            // A subset rather than an equal list, so rows added beyond the seeded customers do not
            // fail the test.
            CollectionAssert.IsSubsetOf(new[] { "ALFKI", "ANATR", "AROUT", "BOTTM", "GREAL" }, customers.Select(c => c.Mnemonic).ToList());
            CollectionAssert.IsOrdered(customers.Select(c => c.Id).ToList());
        }

        [Test]
        public void FindByIdReadsThatCustomerWithCountryAndNullColumns()
        {
            // The id is read from the list rather than written in, so the test holds whatever ids
            // the database assigned.
            int id = mapper.GetAllCustomers().First(c => c.Mnemonic == "GREAL").Id;

            ICustomer customer = mapper.FindById(id);

            Assert.AreEqual(id, customer.Id);
            Assert.AreEqual("Great Lakes Food Market", customer.CompanyName);
            Assert.AreEqual("OR", customer.Region);
            Assert.AreSame(Country.USA, customer.Country);
            Assert.IsNull(customer.Fax);
        }

        [Test]
        public void FindByIdOfAnUnknownIdGivesNull()
        {
            // Relies on -1 being the id of no row.
            Assert.IsNull(mapper.FindById(-1));
        }
    }
}
