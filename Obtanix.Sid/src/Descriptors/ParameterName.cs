namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// The key of every named SID item. The escaped form separates namespaces with a single dot;
    /// a dot inside a name is doubled ("Motor.Max..Speed" is "Max.Speed" in namespace "Motor").
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ParameterNameConverter))]
    public class ParameterName
    {
        private readonly string _escapedName;

        public ParameterName(string escapedName)
        {
            _escapedName = escapedName;
        }

        public string EscapedName
        {
            get { return _escapedName; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as ParameterName;
            return other != null && String.Equals(_escapedName, other._escapedName, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return _escapedName == null ? 0 : _escapedName.GetHashCode();
        }

        public override string ToString()
        {
            return _escapedName;
        }
    }
}
