namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A device function that a tool can run (Function, LegacyFunction1/2/3, MomentaryFunction).
    /// </summary>
    public interface IFunctionDescriptor
    {
        ParameterName Name { get; }
    }
}
