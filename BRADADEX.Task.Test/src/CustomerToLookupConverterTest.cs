/*
 * Checks that the customer lookup converter maps a customer's integer Id to the lookup's string
 * Value and its Mnemonic to Text, both singly and over a list. Each test stubs both properties on
 * a fresh mock customer and then calls the converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NUnit.Framework;
using NMock2;

using BRADADEX.Task.Converters;
using BRADADEX.Domain;
using BRADADEX.DTO;

namespace BRADADEX.Task.Test
{
    [TestFixture]
    public class CustomerToLookupConverterTest
    {
        /// <summary>
        /// Recreated before each test, so stubs never leak from one test into the next.
        /// </summary>
        private Mockery mockery;
        [SetUp]
        public void Setup()
        {
            mockery = new Mockery();
        }

        [TearDown]
        public void TearDown()
        {
            // Stubs register no expectations, so this check passes unless a test adds
            // expectations.
            mockery.VerifyAllExpectationsHaveBeenMet();
        }

        [Test]
        public void ShouldConvertCustomerToLookupDTO()
        {
            ICustomer customerToConvert = mockery.NewMock<ICustomer>();

            Stub.On(customerToConvert).GetProperty("Id").Will(Return.Value(1));
            Stub.On(customerToConvert).GetProperty("Mnemonic").Will(Return.Value("KLMNOP"));

            IObjectToLookupConverter<ICustomer> converter = new CustomerToLookupConverter();

            ILookupDTO dto = converter.ConvertFrom(customerToConvert);
            
            // The stubbed Id 1 comes back as the string "1", so Value is the Id converted to text.
            Assert.AreEqual("1", dto.Value);
            Assert.AreEqual("KLMNOP", dto.Text);
        }

        [Test]
        public void ShouldBeAbleToConvertListOfObjectsToDTOS()
        {
            ICustomer customerToConvert = mockery.NewMock<ICustomer>();
            Stub.On(customerToConvert).GetProperty("Id").Will(Return.Value(1));
            Stub.On(customerToConvert).GetProperty("Mnemonic").Will(Return.Value("KLMNOP"));
            IList<ICustomer> customersToConvert = new List<ICustomer>();
            customersToConvert.Add(customerToConvert);

            IObjectToLookupConverter<ICustomer> converter = new CustomerToLookupConverter();

            IList<ILookupDTO> dtos = converter.ConvertAllFrom(customersToConvert);

            // One customer yields one DTO; field values are checked through a second single
            // conversion, not through dtos[0].
            Assert.AreEqual(1, dtos.Count);

            ILookupDTO lookupDTO = converter.ConvertFrom(customerToConvert);

            Assert.AreEqual("1", lookupDTO.Value);
            Assert.AreEqual("KLMNOP", lookupDTO.Text);
        }
    }
}
