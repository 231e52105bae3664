// Stand-in for NAnt's NAnt.Core.PropertyDictionary (the NAnt host is not served by any registry).
using System;
using System.Collections.Generic;

namespace NAnt.Core {
    /// <summary>The project's named string properties; an unknown name reads as null.</summary>
    [Serializable]
    public class PropertyDictionary {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public string this[string name] {
            get {
                string value;
                return _values.TryGetValue(name, out value) ? value : null;
            }
            set { _values[name] = value; }
        }

        public bool Contains(string name) {
            return _values.ContainsKey(name);
        }
    }
}
