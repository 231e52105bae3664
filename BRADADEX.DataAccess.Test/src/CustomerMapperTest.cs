/*
 * Sets up a fresh NMock2 mockery and a new CustomerMapper before each test, and after each test
 * checks that every expectation registered on the mockery was met.
 */
using BRADADEX.Domain;
using BRADADEX.DataAccess.Mappers;
using NMock2;
using NUnit.Framework;

namespace BRADADEX.DataAccess.Test
{
  [TestFixture]
  public class CustomerMapperTest : DataAccessTest
  {
    private Mockery mockery;
    private ICustomerMapper customerMapper;

    [SetUp]
    public void Setup()
    {
      mockery = new Mockery();
      customerMapper = new CustomerMapper();
    }

    [TearDown]
    public void TearDown()
    {
      mockery.VerifyAllExpectationsHaveBeenMet();
    }
  }
}
