namespace LanvaNo.Types.Contacts
{
    /// <summary>
    /// An entry of the address book. Its fields join as the contact screens that read them do.
    /// </summary>
    public class Contact
    {
    }
}
