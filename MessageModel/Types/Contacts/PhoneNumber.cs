namespace LanvaNo.Types.Contacts
{
    /// <summary>
    /// One phone number of a contact, with the label it is filed under (for example "Mobile").
    /// </summary>
    public class PhoneNumber
    {
        public string Label { get; set; }

        public string Number { get; set; }
    }
}
