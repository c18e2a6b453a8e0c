namespace LanvaNo.Types.Contacts
{
    /// <summary>
    /// A contact's postal address, read part by part; a part that was not given reads as null.
    /// </summary>
    public class ContactAddress
    {
        private readonly string street;
        private readonly string city;
        private readonly string state;
        private readonly string zip;
        private readonly string country;

        public ContactAddress(string street, string city, string state, string zip, string country)
        {
            this.street = street;
            this.city = city;
            this.state = state;
            this.zip = zip;
            this.country = country;
        }

        public string Street() => street;

        public string City() => city;

        public string State() => state;

        public string Zip() => zip;

        public string Country() => country;
    }
}
