using BRADADEX.ValueObject;

namespace BRADADEX.Domain
{
    /// <summary>
    /// Immutable: every value comes in through the constructor and is only read back. The text
    /// fields may hold null wherever the source column was NULL.
    /// </summary>
    public class Customer : ICustomer
    {
        private int id;
        private string mnemonic;
        private string companyName;
        private string contactName;
        private string contactTitle;
        private string address;
        private string city;
        private string region;
        private string postalCode;
        private Country country;
        private string phone;
        private string fax;

        /// <summary>
        /// Ten of these parameters are adjacent strings. A call that swaps two of them still
        /// compiles, so the order here and at each call site must be kept in step by hand.
        /// </summary>
        public Customer(int id, string mnemonic, string companyName, string contactName, string contactTitle, string address,
            string city, string region, string postalCode, Country country, string phone, string fax)
        {
            this.id = id;
            this.mnemonic = mnemonic;
            this.companyName = companyName;
            this.contactName = contactName;
            this.contactTitle = contactTitle;
            this.address = address;
            this.city = city;
            this.region = region;
            this.postalCode = postalCode;
            this.country = country;
            this.phone = phone;
            this.fax = fax;
        }

        public int Id
        {
            get { return id; }
        }

        public string Mnemonic
        {
            get { return mnemonic; }
        }

        public string CompanyName
        {
            get { return companyName; }
        }

        public string ContactName
        {
            get { return contactName; }
        }

        public string ContactTitle
        {
            get { return contactTitle; }
        }

        public string Address
        {
            get { return address; }
        }

        public string City
        {
            get { return city; }
        }

        public string Region
        {
            get { return region; }
        }

        public string PostalCode
        {
            get { return postalCode; }
        }

        public Country Country
        {
            get { return country; }
        }

        public string Phone
        {
            get { return phone; }
        }

        public string Fax
        {
            get { return fax; }
        }
    }
}
