// Stand-in for the Dynamics CRM 4.0 SDK (Microsoft.Crm.Sdk), which no registry serves.
// A named, typed attribute, the form in which an attribute is added to a record.
namespace Microsoft.Crm.Sdk
{
    public abstract class Property
    {
        protected Property(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    public class StringProperty : Property
    {
        public StringProperty(string name, string value) : base(name, value) { }
    }

    public class CrmBooleanProperty : Property
    {
        public CrmBooleanProperty(string name, CrmBoolean value) : base(name, value) { }
    }

    public class PicklistProperty : Property
    {
        public PicklistProperty(string name, Picklist value) : base(name, value) { }
    }

    public class CrmFloatProperty : Property
    {
        public CrmFloatProperty(string name, CrmFloat value) : base(name, value) { }
    }

    public class CrmDecimalProperty : Property
    {
        public CrmDecimalProperty(string name, CrmDecimal value) : base(name, value) { }
    }

    public class CrmMoneyProperty : Property
    {
        public CrmMoneyProperty(string name, CrmMoney value) : base(name, value) { }
    }

    public class CrmNumberProperty : Property
    {
        public CrmNumberProperty(string name, CrmNumber value) : base(name, value) { }
    }

    public class CrmDateTimeProperty : Property
    {
        public CrmDateTimeProperty(string name, CrmDateTime value) : base(name, value) { }
    }

    public class LookupProperty : Property
    {
        public LookupProperty(string name, Lookup value) : base(name, value) { }
    }
}
