/*
 * One entry of the address editor, built either from a single address, with or without its
 * contact, or from a group with its members' addresses. Two entries are equal when both are groups
 * with the same id, or both are not groups and their first address matches ignoring case; the
 * contact is not compared, so a contact entry equals a typed entry with the same address.
 */
using LanvaNo.Types.Contacts;
using LanvaNo.Types.Mail;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// One entry of the address editor: a contact, a contact group (its members' addresses), or
    /// a typed address that is in no contact.
    /// </summary>
    public class AddressEditItem
    {
        public AddressEditItem(MailAddress address, Contact contact = null)
        {
            MailAddress = new List<MailAddress> { address };
            Contact = contact;
        }

        public AddressEditItem(ContactGroup group, IEnumerable<MailAddress> members)
        {
            ContactGroup = group;
            // The members are copied into a list here; later changes to the source do not show.
            MailAddress = members.ToList();
        }

        public List<MailAddress> MailAddress { get; }

        public Contact Contact { get; }

        public ContactGroup ContactGroup { get; }

        public bool IsContactGroup => ContactGroup != null;

        /// <summary>A typed address that belongs to no contact.</summary>
        public bool IsEmail => Contact == null && ContactGroup == null;

        public bool IsEnabled { get; private set; } = true;

        public int UsageCount { get; set; }

        /// <summary>
        /// A non-group entry always holds one address from its constructor, so First finds one.
        /// </summary>
        public string ContactInfoString => IsContactGroup ? ContactGroup.Name : MailAddress.First().AddressFull();

        public void MakeEnabled(bool enabled) => IsEnabled = enabled;

        public override bool Equals(object obj) => obj is AddressEditItem other && IsContactGroup == other.IsContactGroup
            && (IsContactGroup ? ContactGroup.Id == other.ContactGroup.Id : string.Equals(Key, other.Key, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Hashes the same parts Equals compares, with the same case rule, so equal entries hash
        /// alike.
        /// </summary>
        public override int GetHashCode() => IsContactGroup ? ContactGroup.Id : StringComparer.OrdinalIgnoreCase.GetHashCode(Key ?? "");

        /// <summary>
        /// Null when the entry holds no address, as an empty group can.
        /// </summary>
        private string Key => MailAddress.FirstOrDefault()?.Email;

        public override string ToString() => ContactInfoString;
    }
}
