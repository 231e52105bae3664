/*
 * Two tests share one check against flags set by the SetUp and TearDown hooks, confirming that
 * setup runs before a test and teardown runs only after it.
 */
using NUnit.Framework;

namespace NUnit.Phone.Test
{
    [TestFixture]
    public static class SimpleTest
    {
        /// <summary>
        /// These flags are static and never reset, so they carry over from one test to the next.
        /// </summary>
        private static bool setUpCalled;
        private static bool tearDownCalled;
        private static bool firstTestCalled;

        [SetUp]
        public static void SetUp()
        {
            setUpCalled = true;
        }

        [TearDown]
        public static void TearDown()
        {
            tearDownCalled = true;
        }

        [Test]
        public static void Test1()
        {
            Test();
        }

        [Test]
        public static void Test2()
        {
            Test();
        }

        private static void Test()
        {
            // Whichever test runs first sees SetUp done but no TearDown yet; any later test also
            // sees the earlier test's TearDown.
            if (!firstTestCalled)
            {
                Assert.IsTrue(setUpCalled);
                Assert.IsFalse(tearDownCalled);
                firstTestCalled = true;
            }
            else
            {
                Assert.IsTrue(setUpCalled);
                Assert.IsTrue(tearDownCalled);
            }
        }
    }
}
