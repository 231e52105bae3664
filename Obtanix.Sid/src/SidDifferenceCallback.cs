/*
 * Collects the kinds of difference reported for changed parameters during a SID comparison and
 * exposes them without duplicates.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.Sid
{
    internal class SidDifferenceCallback : ISidDifferencesCallback
    {
        private readonly List<ParameterDifferenceType> _differences = new List<ParameterDifferenceType>();

        public IEnumerable<ParameterDifferenceType> Differences
        {
            // Distinct runs on each enumeration and keeps the order in which values were first
            // seen.
            get { return _differences.Distinct(); }
        }

        #region ISidDifferencesCallback

        public void ParameterRemoved(IParameterDescriptor referenceParameterDescriptor)
        {
            // Added or removed parameters are not supported; a comparison that reports one ends in
            // NotSupportedException.
            throw new System.NotSupportedException();
        }

        public void ParameterAdded(IParameterDescriptor otherParameterDescriptor)
        {
            throw new System.NotSupportedException();
        }

        public void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceType> differences)
        {
            // Duplicates are kept here and removed only when Differences is read.
            _differences.AddRange(differences);
        }

        #endregion
    }
}
