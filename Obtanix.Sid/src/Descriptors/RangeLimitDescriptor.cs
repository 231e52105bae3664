/*
 * Describes one end of a value range: an inclusive flag plus either a constant TextValue or the
 * name of a parameter that supplies the bound. Parse reads it from a SID range-limit element and
 * uses the item's data type to build and check the constant. IsConstant tells the two kinds apart
 * by whether a parameter name is set. The type uses custom serialization and defines value
 * equality over all three fields.
 */
namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.ComponentModel;
    using System.Collections;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.Xml;
    using Obtanix.Utility;

    [Serializable]
    [TypeConverter(typeof(RangeLimitDescriptorConverter))]
    public class RangeLimitDescriptor : ISerializable
    {
        private bool _inclusive;
        private TextValue _value;
        private ParameterName _parameterName;

        public static RangeLimitDescriptor Parse(XmlNode rangeLimitNode, string dataItemName, IDataTypeDescriptor dataTypeDescriptor)
        {
            // Limits are inclusive unless an Inclusive attribute says otherwise.
            bool inclusive = true;

            // With no attributes the whole InnerText is the constant, so both "<Max>10</Max>" and
            // "<Max><Constant>10</Constant></Max>" yield an inclusive 10. CreateValue may throw if
            // the text is not valid for the data type.
            if (rangeLimitNode.Attributes.Count < 1)
            {
                return new RangeLimitDescriptor(inclusive, dataTypeDescriptor.CreateValue(rangeLimitNode.InnerText));
            }

            // Once attributes are present, the value must come from a child element.
            if (!rangeLimitNode.HasChildNodes)
            {
                throw new XmlException(
                    string.Format(
                    "Invalid Range Limit Node in Data Item ({0}) in SID file.",
                    dataItemName));
            }

            foreach (XmlNode rangeLimitNodeAttr in rangeLimitNode.Attributes)
            {
                if (rangeLimitNodeAttr.Name.Equals("Inclusive"))
                {
                    inclusive = XmlConvert.ToBoolean(rangeLimitNodeAttr.Value);
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                        "Unexpected range attribute ({0}) in Data Item ({1}) in SID file.",
                        rangeLimitNodeAttr.Name,
                        dataItemName),
                    "SID Parser");
                }
            }


            // Only the first child is examined. A Constant child gives a constant limit, a
            // ParameterValue child is rejected, and any other name raises XmlException.
            if (rangeLimitNode.ChildNodes[0].Name.Equals("Constant"))
            {
                return new RangeLimitDescriptor(inclusive, dataTypeDescriptor.CreateValue(rangeLimitNode.ChildNodes[0].InnerText));
            }
            else if (rangeLimitNode.ChildNodes[0].Name.Equals("ParameterValue"))
            {
                throw new InvalidOperationException("Parameter based range limits are not supported");
            }
            else
            {
                throw new XmlException(
                    string.Format("Unexpected range type node ({0}) in Data Item ({1}) in SID file.",
                    rangeLimitNode.ChildNodes[0].Name,
                    dataItemName
                    ));
            }
        }

        public RangeLimitDescriptor(bool inclusive, TextValue value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            _inclusive = inclusive;
            _value = value;
        }

        public RangeLimitDescriptor(bool inclusive, ParameterName parameterName)
        {
            // Rejects both a null name and a name whose escaped form is empty.
            if ((parameterName == null) || string.IsNullOrEmpty(parameterName.EscapedName))
            {
                throw new ArgumentNullException("parameterName");
            }

            _inclusive = inclusive;
            _parameterName = parameterName;
        }

        /// <summary>
        /// No argument checks here; when a parameter name is given, the limit counts as
        /// non-constant even if a value is also set.
        /// </summary>
        public RangeLimitDescriptor(bool inclusive, TextValue value, ParameterName parameterName)
        {
            _value = value;
            _inclusive = inclusive;
            _parameterName = parameterName;
        }

        
        protected RangeLimitDescriptor(SerializationInfo info, StreamingContext context)
        {
            _parameterName = (ParameterName)info.GetValue("_parameterName", typeof(ParameterName));

            // A stored TextValue is read directly; otherwise the entry is read as a string and
            // wrapped, so either stored form loads.
            if (info.CanGetValue("_value", typeof(TextValue)))
            {
                _value = (TextValue)info.GetValue("_value", typeof(TextValue));
            }
            else
            {
                _value = new TextValue(info.GetString("_value"));
            }

            _inclusive = info.GetBoolean("_inclusive");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_parameterName", _parameterName);
            info.AddValue("_value", _value);
            info.AddValue("_inclusive", _inclusive);
        }


        public TextValue ConstantValue
        {
            get { return _value; }
        }

        [Browsable(false)]
        public ParameterName ParameterName
        {
            get { return _parameterName; }
        }

        public bool Inclusive
        {
            get { return _inclusive; }
        }

        [Browsable(false)]
        public bool IsConstant
        {
            get { return (_parameterName == null); }
        }

        /// <summary>
        /// Constants always pass; a parameter limit passes only when its name is a key in
        /// parameterDescriptors.
        /// </summary>
        internal bool ValidateDependencies(IDictionary parameterDescriptors)
        {
            if (this.IsConstant)
            {
                return true;
            }

            return parameterDescriptors.Contains(_parameterName);
        }

        public override bool Equals(object obj)
        {
            var other = obj as RangeLimitDescriptor;

            if (other == null)
            {
                return false;
            }

            // object.Equals treats two nulls as equal, so two parameter limits without constants
            // compare on the flag and the name alone.
            return _inclusive == other._inclusive &&
                object.Equals(_value, other._value) &&
                object.Equals(_parameterName, other._parameterName);
        }

        public override int GetHashCode()
        {
            // XORs the same three fields Equals compares, counting null as 0, so equal limits hash
            // alike.
            return _inclusive.GetHashCode() ^ (_value == null ? 0 : _value.GetHashCode()) ^ (_parameterName == null ? 0 : _parameterName.GetHashCode());
        }

    }
   }
