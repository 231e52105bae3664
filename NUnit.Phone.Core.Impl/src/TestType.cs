namespace NUnit.Phone.Core.Impl
{
    /// <summary>
    /// The kind of node a test is in the test tree.
    /// </summary>
    public enum TestType
    {
        /// <summary>
        /// A test assembly.
        /// </summary>
        Assembly
    }
}
