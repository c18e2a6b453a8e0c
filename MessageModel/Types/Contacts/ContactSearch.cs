using System.Collections.Generic;

namespace LanvaNo.Types.Contacts
{
    /// <summary>What a contact filter looks in: every field, or one of them.</summary>
    public enum ContactFilterType
    {
        All,
        Name,
        Email,
        Company,
        Phone,
    }

    /// <summary>A keyword that a listed contact must hold (ignoring case) in the filter's field.</summary>
    public class ContactFilter
    {
        public ContactFilterType Type { get; set; }

        public string Keyword { get; set; }
    }

    /// <summary>
    /// How the address book is searched: the filters a contact must meet, all of them, and the
    /// field (a Contact property's name) and direction ("desc" or else ascending) it is sorted by.
    /// </summary>
    public class ContactSearchOption
    {
        public string OrderBy { get; set; }

        public string OrderDir { get; set; }

        public List<ContactFilter> Filters { get; } = new List<ContactFilter>();
    }

    /// <summary>A page of the contacts found, and how many were found in all.</summary>
    public class ContactSearchResult
    {
        public int Total { get; set; }

        public List<Contact> Items { get; set; } = new List<Contact>();
    }
}
