using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// A named item whose value a tool can read or write: a data item, array, lookup table, logic
    /// manager or structure item.
    /// </summary>
    public interface IParameterDescriptor
    {
        ParameterName Name { get; }
    }
}
