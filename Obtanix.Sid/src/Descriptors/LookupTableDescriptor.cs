namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A curve made of two arrays of the document: the input break points and the output values.
    /// The number of points in use may come from a parameter (NumberInputParamRef).
    /// </summary>
    [Serializable]
    public class LookupTableDescriptor : IParameterDescriptor
    {
        private readonly ParameterName _name;
        private readonly ParameterDescriptor _input;
        private readonly ParameterDescriptor _output;
        private readonly ParameterName _numberInputParamRef;

        public LookupTableDescriptor(string name, ParameterDescriptor input, ParameterDescriptor output, ParameterName numberInputParamRef)
        {
            _name = new ParameterName(name);
            _input = input;
            _output = output;
            _numberInputParamRef = numberInputParamRef;
        }

        public ParameterName Name
        {
            get { return _name; }
        }

        public ParameterDescriptor Input
        {
            get { return _input; }
        }

        public ParameterDescriptor Output
        {
            get { return _output; }
        }

        public ParameterName NumberInputParamRef
        {
            get { return _numberInputParamRef; }
        }

        /// <summary>
        /// A table counts as a setting when either of its two arrays is one.
        /// </summary>
        public bool IsSetting
        {
            get { return _input.IsSetting || _output.IsSetting; }
        }

        public bool AllowSettingsCreationFromDefaultValues
        {
            // Unlike IsSetting, both arrays must allow it.
            get { return _input.AllowSettingsCreationFromDefaultValues && _output.AllowSettingsCreationFromDefaultValues; }
        }

        /// <summary>
        /// The parameter that gives the number of points, when named, must exist.
        /// </summary>
        internal bool HasValidDependencies(IDictionary parameterDescriptors)
        {
            // A table without a count parameter has a fixed number of points, so there is nothing
            // to check.
            return _numberInputParamRef == null || parameterDescriptors.Contains(_numberInputParamRef);
        }

        public void Compare(LookupTableDescriptor other, ISidDifferencesCallback sidDifferencesCallback)
        {
            // A missing counterpart, a changed element type in either array, or a changed count
            // parameter are all reported as a single DataType difference. The names and addresses
            // of the arrays are not compared here.
            if (other == null
                || !Equals(other._input.DataTypeDescriptor, _input.DataTypeDescriptor)
                || !Equals(other._output.DataTypeDescriptor, _output.DataTypeDescriptor)
                || !Equals(other._numberInputParamRef, _numberInputParamRef))
            {
                sidDifferencesCallback.ParameterChanged(this, other, new List<ParameterDifferenceType> { ParameterDifferenceType.DataType });
            }
        }

        public override string ToString()
        {
            return _name.ToString();
        }
    }
}
