using System;
using System.Collections.Generic;

namespace LanvaNo.Types.Contacts
{
    /// <summary>The layout of a contacts CSV file: the program's own, or the one Apple's Contacts writes.</summary>
    public enum ContactTranslationType
    {
        Standard,
        FromApple,
    }

    /// <summary>A change of the address book.</summary>
    public class ContactChangedEventArgs : EventArgs
    {
    }

    /// <summary>Contacts were added or changed; ShouldFocus asks the page to show the last of them.</summary>
    public class ContactsChangedEventArgs : ContactChangedEventArgs
    {
        public ContactsChangedEventArgs(List<Contact> contacts, bool shouldFocus)
        {
            Contacts = contacts;
            ShouldFocus = shouldFocus;
        }

        public List<Contact> Contacts { get; }

        public bool ShouldFocus { get; }
    }

    /// <summary>A change of the personal address book as a whole (a reload, or groups and members).</summary>
    public class AllPersonalContactsFolder : ContactChangedEventArgs
    {
    }

    /// <summary>A change of one personal group.</summary>
    public class PersonalContactsFolder : ContactChangedEventArgs
    {
        public PersonalContactsFolder(int groupId)
        {
            GroupId = groupId;
        }

        public int GroupId { get; }
    }

    /// <summary>Contacts were deleted from the personal address book.</summary>
    public class AllPersonalContactsPersonalOnlyFolder : ContactChangedEventArgs
    {
    }
}
