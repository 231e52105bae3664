using System.Collections;

namespace Obtanix.Sid
{
    /// <summary>
    /// The root attributes and descriptor collections of a parsed SID.
    /// </summary>
    public interface ISidDocument
    {
        string Specification { get; }

        ApplicationIdentifier Identifier { get; }

        string SidSchema { get; }

        IDictionary ParameterDescriptors { get; }

        IDictionary ArrayDescriptors { get; }
    }
}
