/*
 * Each test ends in a different non-passing outcome: an uncaught exception reported as an error, a
 * failed assertion and an inconclusive result.
 */
using System;
using NUnit.Framework;

namespace NUnit.Phone.Test
{
    [TestFixture]
    public static class DemoTest
    {
        [Test]
        public static void GenerateError()
        {
            throw new ArgumentException("The argument 'text' should start with 'NUnit.Phone'");
        }

        [Test]
        public static void GenerateFailed()
        {
            // The two strings differ, so this assertion always fails.
            Assert.AreEqual("NUnit.Phone", "NUnit.Phone.Gui");
        }

        [Test]
        public static void GenerateInconclusive()
        {
            Assert.Inconclusive();
        }
    }
}
