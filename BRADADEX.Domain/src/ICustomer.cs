using BRADADEX.ValueObject;

namespace BRADADEX.Domain
{
    /// <summary>
    /// A customer as the mappers read it: the database id, the mnemonic and the contact details.
    /// </summary>
    public interface ICustomer
    {
        int Id { get; }
        string Mnemonic { get; }
        string CompanyName { get; }
        string ContactName { get; }
        string ContactTitle { get; }
        string Address { get; }
        string City { get; }
        string Region { get; }
        string PostalCode { get; }
        Country Country { get; }
        string Phone { get; }
        string Fax { get; }
    }
}
