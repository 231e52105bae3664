namespace NUnit.Phone.Core.Impl
{
    /// <summary>
    /// A test that represents a test assembly
    /// </summary>
    public class TestAssembly : AbstractTest
    {
        /// <summary>
        /// Creates a TestAssembly
        /// </summary>
        internal TestAssembly(string name, string description)
            : base(TestType.Assembly, name, description)
        { }
    }
}
