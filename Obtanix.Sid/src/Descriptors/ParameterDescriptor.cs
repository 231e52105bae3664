namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// One data item (or array, or bit of a BitVector) of a SID: its name, where it is reached,
    /// its type, access, security levels, initial value and limits. The DataItem Address
    /// attribute is the XCP address: it is kept in CommunicationProperties.XcpAddress unless a
    /// CommunicationProperties element already gives one.
    /// </summary>
    [Serializable]
    public class ParameterDescriptor : IParameterDescriptor
    {
        private readonly ParameterName _name;
        private readonly CommunicationProperties _communicationProperties;
        private readonly AccessType _access;
        private readonly bool _isHidden;
        private readonly IDataTypeDescriptor _dataTypeDescriptor;
        private readonly int _readSecurityLevel;
        private readonly int _writeSecurityLevel;
        private readonly TextValue _initialValue;
        private readonly RangeLimitDescriptor _minimum;
        private readonly RangeLimitDescriptor _maximum;
        private readonly ExpressionDescriptor _expressionDescriptor;
        private readonly string _units;
        private readonly string _description;
        private readonly uint _nonVolatileGroupId;

        public ParameterDescriptor(string name, CommunicationProperties communicationProperties, uint? address, AccessType access, bool isHidden, IDataTypeDescriptor dataTypeDescriptor, int readSecurityLevel, int writeSecurityLevel, TextValue initialValue, RangeLimitDescriptor minimum, RangeLimitDescriptor maximum, ExpressionDescriptor expressionDescriptor, string units, string description, uint nonVolatileGroupId)
        {
            _name = new ParameterName(name);
            if (address.HasValue && (communicationProperties == null || !communicationProperties.XcpAddress.HasValue))
            {
                communicationProperties = new CommunicationProperties(communicationProperties == null ? null : communicationProperties.Handle, address);
            }

            _communicationProperties = communicationProperties;
            _access = access;
            _isHidden = isHidden;
            _dataTypeDescriptor = dataTypeDescriptor;
            _readSecurityLevel = readSecurityLevel;
            _writeSecurityLevel = writeSecurityLevel;
            _initialValue = initialValue;
            _minimum = minimum;
            _maximum = maximum;
            _expressionDescriptor = expressionDescriptor;
            _units = units;
            _description = description;
            _nonVolatileGroupId = nonVolatileGroupId;
        }

        public ParameterName Name
        {
            get { return _name; }
        }

        public CommunicationProperties CommunicationProperties
        {
            get { return _communicationProperties; }
        }

        public uint? Address
        {
            get { return _communicationProperties == null ? null : _communicationProperties.XcpAddress; }
        }

        public AccessType Access
        {
            get { return _access; }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
        }

        public IDataTypeDescriptor DataTypeDescriptor
        {
            get { return _dataTypeDescriptor; }
        }

        public int ReadSecurityLevel
        {
            get { return _readSecurityLevel; }
        }

        public int WriteSecurityLevel
        {
            get { return _writeSecurityLevel; }
        }

        public TextValue InitialValue
        {
            get { return _initialValue; }
        }

        public RangeLimitDescriptor Minimum
        {
            get { return _minimum; }
        }

        public RangeLimitDescriptor Maximum
        {
            get { return _maximum; }
        }

        public ExpressionDescriptor ExpressionDescriptor
        {
            get { return _expressionDescriptor; }
        }

        public string Units
        {
            get { return _units; }
        }

        public string Description
        {
            get { return _description; }
        }

        public uint NonVolatileGroupId
        {
            get { return _nonVolatileGroupId; }
        }

        /// <summary>
        /// A setting is a value the tool may write and keep in a settings file.
        /// </summary>
        public bool IsSetting
        {
            get { return _access == AccessType.ReadWrite; }
        }

        /// <summary>
        /// A derived item is worked out from other parameters by its expression.
        /// </summary>
        public bool IsDerived
        {
            get { return _expressionDescriptor != null; }
        }

        /// <summary>
        /// A settings file can be made without reading the device only when an initial value is
        /// known.
        /// </summary>
        public bool AllowSettingsCreationFromDefaultValues
        {
            get { return _initialValue != null; }
        }

        /// <summary>
        /// Parameter range limits and expression inputs must name parameters of the document.
        /// </summary>
        internal bool ValidateDependencies(IDictionary parameterDescriptors)
        {
            return (_minimum == null || _minimum.ValidateDependencies(parameterDescriptors))
                && (_maximum == null || _maximum.ValidateDependencies(parameterDescriptors))
                && (_expressionDescriptor == null || _expressionDescriptor.ValidateDependencies(parameterDescriptors));
        }

        /// <summary>
        /// Reports this parameter as changed when the other one of the same name differs in any
        /// of the kinds compared here; a null other is a data type change.
        /// </summary>
        public void Compare(ParameterDescriptor other, ISidDifferencesCallback sidDifferencesCallback)
        {
            var differences = new List<ParameterDifferenceType>();
            if (other == null || !Equals(_dataTypeDescriptor, other._dataTypeDescriptor))
            {
                differences.Add(ParameterDifferenceType.DataType);
            }

            if (other != null)
            {
                if (_access != other._access || _isHidden != other._isHidden)
                {
                    differences.Add(ParameterDifferenceType.Access);
                }

                if (!Equals(_initialValue, other._initialValue))
                {
                    differences.Add(ParameterDifferenceType.InitialValue);
                }

                if (!Equals(_minimum, other._minimum) || !Equals(_maximum, other._maximum))
                {
                    differences.Add(ParameterDifferenceType.Range);
                }

                if (_units != other._units)
                {
                    differences.Add(ParameterDifferenceType.Units);
                }

                if (_readSecurityLevel != other._readSecurityLevel || _writeSecurityLevel != other._writeSecurityLevel)
                {
                    differences.Add(ParameterDifferenceType.SecurityLevel);
                }

                if (!Equals(_communicationProperties, other._communicationProperties))
                {
                    differences.Add(ParameterDifferenceType.Address);
                }

                if (_nonVolatileGroupId != other._nonVolatileGroupId)
                {
                    differences.Add(ParameterDifferenceType.NonVolatileGroup);
                }
            }

            if (differences.Count > 0)
            {
                sidDifferencesCallback.ParameterChanged(this, other, differences);
            }
        }

        public override string ToString()
        {
            return _name.ToString();
        }
    }
}
