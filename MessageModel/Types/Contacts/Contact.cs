namespace LanvaNo.Types.Contacts
{
    /// <summary>
    /// An entry of the address book. Pid is its e-mail address, which identifies it; Id is 0 until
    /// the contact centre keeps it.
    /// </summary>
    public class Contact
    {
        public int Id { get; set; }

        public string Pid { get; set; }

        public string Name { get; set; }

        public string Company { get; set; }

        public string Phone { get; set; }

        public string Remark { get; set; }
    }
}
