// Stand-in for the Dynamics CRM 4.0 SDK (Microsoft.Crm.Sdk), which no registry serves.
// A record of a named entity whose attributes are held by name in its property collection.
using System.Collections.Generic;

namespace Microsoft.Crm.Sdk
{
    public class BusinessEntity
    {
    }

    public class DynamicEntity : BusinessEntity
    {
        private readonly PropertyCollection properties = new PropertyCollection();

        public DynamicEntity()
        {
        }

        public DynamicEntity(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The entity's logical name, e.g. "account".
        /// </summary>
        public string Name { get; set; }

        public PropertyCollection Properties
        {
            get { return properties; }
        }
    }

    /// <summary>
    /// The attributes of a record: the indexer reads and writes an attribute's value by name,
    /// Add stores a typed property under its own name.
    /// </summary>
    public class PropertyCollection
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string name]
        {
            get { return values[name]; }
            set { values[name] = value; }
        }

        public bool Contains(string name)
        {
            return values.ContainsKey(name);
        }

        public void Add(Property property)
        {
            values.Add(property.Name, property.Value);
        }
    }

    public class BusinessEntityCollection
    {
        private readonly List<BusinessEntity> businessEntities = new List<BusinessEntity>();

        public List<BusinessEntity> BusinessEntities
        {
            get { return businessEntities; }
        }
    }
}
