// Stand-in for the Dynamics CRM 4.0 SDK (Microsoft.Crm.Sdk), which no registry serves.
// The typed attribute values a record holds. Each wraps one plain value; the in-memory service
// compares that plain value with a query's condition values.
using System;

namespace Microsoft.Crm.Sdk
{
    internal interface IWrappedValue
    {
        object PlainValue { get; }
    }

    public class CrmNumber : IWrappedValue
    {
        public CrmNumber(int value) { Value = value; }
        public int Value { get; set; }
        object IWrappedValue.PlainValue { get { return Value; } }
    }

    public class CrmFloat : IWrappedValue
    {
        public CrmFloat(double value) { Value = value; }
        public double Value { get; set; }
        object IWrappedValue.PlainValue { get { return Value; } }
    }

    public class CrmDouble : IWrappedValue
    {
        public CrmDouble(double value) { Value = value; }
        public double Value { get; set; }
        object IWrappedValue.PlainValue { get { return Value; } }
    }

    public class CrmDecimal : IWrappedValue
    {
        public CrmDecimal(decimal value) { Value = value; }
        public decimal Value { get; set; }
        object IWrappedValue.PlainValue { get { return Value; } }
    }

    public class CrmMoney : IWrappedValue
    {
        public CrmMoney(decimal value) { Value = value; }
        public decimal Value { get; set; }
        object IWrappedValue.PlainValue { get { return Value; } }
    }

    public class CrmBoolean : IWrappedValue
    {
        public CrmBoolean(bool value) { Value = value; }
        public bool Value { get; set; }
        object IWrappedValue.PlainValue { get { return Value; } }
    }

    /// <summary>
    /// An option value; name is its label.
    /// </summary>
    public class Picklist : IWrappedValue
    {
        public Picklist(int value) { Value = value; }
        public int Value { get; set; }
        public string name;
        object IWrappedValue.PlainValue { get { return Value; } }
    }

    /// <summary>
    /// A status code; name is its label.
    /// </summary>
    public class Status : IWrappedValue
    {
        public Status(int value) { Value = value; }
        public int Value { get; set; }
        public string name;
        object IWrappedValue.PlainValue { get { return Value; } }
    }

    /// <summary>
    /// The primary key of a record.
    /// </summary>
    public class Key : IWrappedValue
    {
        public Key(Guid value) { Value = value; }
        public Guid Value { get; set; }
        object IWrappedValue.PlainValue { get { return Value; } }
    }

    /// <summary>
    /// A reference to a record of the entity named by type.
    /// </summary>
    public class Lookup : IWrappedValue
    {
        public Lookup(string type, Guid value) { this.type = type; Value = value; }
        public Guid Value { get; set; }
        public string type;
        object IWrappedValue.PlainValue { get { return Value; } }
    }

    /// <summary>
    /// A point in time, kept as UTC; UserTime is that time in the user's (here: this machine's)
    /// time zone.
    /// </summary>
    public class CrmDateTime : IWrappedValue
    {
        private DateTime universalTime;

        public static CrmDateTime FromUniversal(DateTime value)
        {
            return new CrmDateTime { universalTime = DateTime.SpecifyKind(value, DateTimeKind.Utc) };
        }

        public DateTime UserTime { get { return universalTime.ToLocalTime(); } }
        public DateTime UniversalTime { get { return universalTime; } }
        object IWrappedValue.PlainValue { get { return universalTime; } }
    }
}
