/*
 * Turns a domain customer into a lookup entry, with its Id as a string for the key and its
 * Mnemonic as the label.
 */
using BRADADEX.DTO;

namespace BRADADEX.Task.Converters
{
    public sealed class CustomerToLookupConverter : ObjectToLookupConverter<BRADADEX.Domain.ICustomer>
    {
        public override ILookupDTO ConvertFrom(BRADADEX.Domain.ICustomer customer)
        {
            return new SimpleLookupDTO(customer.Id.ToString(), customer.Mnemonic);
        }
    }
}
