using System.Collections.Generic;

namespace LanvaNo.Types.Contacts
{
    /// <summary>A group of the address book and the ids of its member contacts.</summary>
    public class ContactGroup
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string GroupName => Name;

        public List<int> ContactIds { get; set; } = new List<int>();
    }
}
