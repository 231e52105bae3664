/*
 * NUnit tests for Country.FindByName: a known name gives the matching Country, and an unknown name
 * gives the non-null NON_EXISTANT value.
 */
using NUnit.Framework;

namespace BRADADEX.ValueObject.Test
{
    [TestFixture]
    public class CountryTest
    {
        [Test]
        public void ShouldBeAbleToFindCountryByName()
        {
            Country found = Country.FindByName("Canada");
            Assert.AreEqual(Country.CANADA, found);
        }
        [Test]
        public void ShouldGetNonExistantCountryWhenSearchingForNonExistantCountry()
        {
            Country found = Country.FindByName("Blah");
            // A null result fails here on its own, before the equality check.
            Assert.IsNotNull(found);
            Assert.AreEqual(Country.NON_EXISTANT, found);
        }
    }
}
