/*
 * Reads the root attributes of a SID file into a summary: specification, schema location,
 * application identifier and optional address, description, spec version, handle size and byte
 * order. The constructor matches attributes by exact qualified name in one pass, then validates in
 * a fixed order and fills in defaults. After construction, specification, schema, identifier and
 * description are therefore never null. Only the compatibility flag can change later, and Equals
 * and GetHashCode use every field except that flag.
 */
namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Xml;

    /*
    <xs:attribute name="Specification"                   type="xs:string" use="required"/>
    <xs:attribute name="IdentifierAddress"               type="xs:unsignedInt" use="optional"/>
    <xs:attribute name="HandleSize"                      type="HandleSizeType"/>
    <xs:attribute name="IsMostSignificantByteFirst"      type="xs:boolean"/>
    <xs:attribute name="StrictSpecificationCompatibility" type="xs:boolean" use="optional" default="false"/>
    <xs:attribute name="Identifier"                      type="ApplicationIdentifier" use="required"/>
    <xs:attribute name="ApplicationDescription"          type="xs:string" use="optional"/>
    */

    public class SidAttributesDescriptor
    {
        private readonly string _specification;               // Sid.Specification
        private readonly string _schema;
        private readonly string _appDescription;
        private readonly ApplicationIdentifier _identifier;
        /// <summary>
        /// Null when the file gives no IdentifierAddress.
        /// </summary>
        private readonly uint? _identifierAddress;
        /// <summary>
        /// Stays 32 unless a HandleSize attribute says otherwise.
        /// </summary>
        private readonly int _handleSize = 32;
        /// <summary>
        /// Left at 0 when no Version attribute is present.
        /// </summary>
        private readonly int _sidSpecVersion;
        /// <summary>
        /// True when the attribute is absent.
        /// </summary>
        private readonly bool _isMostSignificantByteFirst = true;
        private bool _strictSpecificationCompatibility;


        public SidAttributesDescriptor(XmlNode sidAttributeNode)
        {
            // Attribute names not matched below are ignored with no trace message.
            foreach (XmlNode sidAttributeNodeAttr in sidAttributeNode.Attributes)
            {
                if (sidAttributeNodeAttr.Name.Equals("Specification"))
                {
                    _specification = sidAttributeNodeAttr.Value;
                }
                else if (sidAttributeNodeAttr.Name.Equals("xsi:noNamespaceSchemaLocation"))
                {
                    _schema = sidAttributeNodeAttr.Value;
                }
                else if (sidAttributeNodeAttr.Name.Equals("Identifier"))
                {
                    _identifier = ApplicationIdentifier.CreateFromSidFile(sidAttributeNodeAttr.Value, ".sid");
                }
                else if (sidAttributeNodeAttr.Name.Equals("IdentifierAddress"))
                {
                    // XmlConvert throws FormatException for non-numeric text and OverflowException
                    // above UInt32.MaxValue; neither is caught here.
                    _identifierAddress = XmlConvert.ToUInt32(sidAttributeNodeAttr.Value);
                }
                else if (sidAttributeNodeAttr.Name.Equals("ApplicationDescription"))
                {
                    _appDescription = sidAttributeNodeAttr.Value;
                }
                else if (sidAttributeNodeAttr.Name.Equals("Version"))
                {
                    _sidSpecVersion = XmlConvert.ToInt32(sidAttributeNodeAttr.Value);
                }
                else if (sidAttributeNodeAttr.Name.Equals("HandleSize"))
                {
                    // Only the exact text "32bit" gives 32. Any other value, including a different
                    // letter case, gives 40.
                    if (sidAttributeNodeAttr.Value.Equals("32bit"))
                    {
                        _handleSize = 32;
                    }
                    else
                    {
                        _handleSize = 40;
                    }
                }
                else if (sidAttributeNodeAttr.Name.Equals("IsMostSignificantByteFirst"))
                {
                    _isMostSignificantByteFirst = XmlConvert.ToBoolean(sidAttributeNodeAttr.Value);
                }
                else if (sidAttributeNodeAttr.Name.Equals("StrictSpecificationCompatibility"))
                {
                    _strictSpecificationCompatibility = XmlConvert.ToBoolean(sidAttributeNodeAttr.Value);
                }
                else if (sidAttributeNodeAttr.Name.Equals("NullTerminateMaxLengthStrings"))
                {
                    // Obsolete - does not need to be retained or validated
                    // Now specified in StringDataItemType
                }
            }

            // The checks run in this order, so a file lacking several attributes reports the
            // schema first.
            if (string.IsNullOrEmpty(_schema))
            {
                throw new XmlException("Invalid SID file. Unsupported schema version.");
            }

            // An identifier equal to a default-constructed ApplicationIdentifier counts as
            // missing.
            if (_identifier == null || (_identifier.Equals(new ApplicationIdentifier())))
            {
                throw new XmlException("Missing SID Identifier in SID file.");
            }

            if (string.IsNullOrEmpty(_specification))
            {
               throw new XmlException("Invalid SID file; missing specification.");
            }

            // An empty or absent description falls back to the identifier's text.
            if (string.IsNullOrEmpty(_appDescription))
            {
                _appDescription = _identifier.ToString();
            }
        }

        public string Specification
        {
            get
            {
                return _specification;
            }
        }

        public string Schema
        {
            get
            {
                return _schema;
            }
        }

        public string ApplicationDescription
        {
            get
            {
                return _appDescription;
            }
        }

        public ApplicationIdentifier Identifier
        {
            get
            {
                return _identifier;
            }
        }

        public uint? IdentifierAddress
        {
            get
            {
                return _identifierAddress;
            }
        }

        public int HandleSize
        {
            get
            {
                return _handleSize;
            }
        }

        public int SidSpecVersion
        {
            get { return _sidSpecVersion; }
        }

        public bool IsMostSignificantByteFirst
        {
            get { return _isMostSignificantByteFirst; }
        }


        public bool StrictSpecificationCompatibility
        {
            get
            {
                return _strictSpecificationCompatibility;
            }

            // This setter does not affect Equals or GetHashCode, so changing the flag leaves the
            // object's equality and hash unchanged.
            set
            {
                _strictSpecificationCompatibility = value;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as SidAttributesDescriptor;

            // The constructor guarantees that the string and identifier fields are non-null, so
            // these calls are made on set values. The address is a nullable, so two absent
            // addresses compare equal.
            if (other != null
                && (_specification.Equals(other._specification))
                && (_schema.Equals(other._schema))
                && (_appDescription.Equals(other._appDescription))
                && _identifier.Equals(other._identifier)
                && _identifierAddress.Equals(other._identifierAddress)
                && (_handleSize == other._handleSize)
                && (_sidSpecVersion == other._sidSpecVersion)
                && (_isMostSignificantByteFirst == other._isMostSignificantByteFirst))
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // XORs the same fields Equals compares; an absent address hashes to 0.
            return _specification.GetHashCode() ^
                   _schema.GetHashCode() ^ 
                   _appDescription.GetHashCode() ^
                   _identifier.GetHashCode() ^
                   _identifierAddress.GetHashCode() ^
                   _handleSize.GetHashCode() ^
                   _sidSpecVersion.GetHashCode() ^
                   _isMostSignificantByteFirst.GetHashCode();
        }
    }
}
