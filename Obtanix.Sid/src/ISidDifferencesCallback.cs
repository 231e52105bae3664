using System.Collections.Generic;

namespace Obtanix.Sid
{
    /// <summary>
    /// Told of each difference SidDocument.Compare finds between a reference and another document.
    /// </summary>
    public interface ISidDifferencesCallback
    {
        void ParameterRemoved(IParameterDescriptor referenceParameterDescriptor);

        void ParameterAdded(IParameterDescriptor otherParameterDescriptor);

        void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceType> differences);
    }
}
