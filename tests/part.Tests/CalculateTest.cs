using NUnit.Framework;

namespace Part.Tests
{
    [TestFixture]
    public class CalculateTest
    {
        [Test]
        public void CircumferenceOfRadiusOne()
        {
            // 2π with radius 1 is 6.28318…; the tolerance of 0.0001 accepts 6.2832.
            Assert.AreEqual(6.2832, new Calculate().Circumference(1), 0.0001);
        }
    }
}
