/*
 * Plain property-only classes carry contact, group, search, edit, email, import/export and account
 * data. They have no methods and no validation, and one list initializer is their only defaulting.
 * Every other reference and nullable member starts out null.
 */
using System;
using System.Collections.Generic;
using LanvaNo.Types.Contacts;

namespace LanvaNo.Web.Apps.Contacts
{
    #region Internal data transfer classes

    internal class ContactStatusMessageObj
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Id is nullable, so a group item can exist without an id, while Count is a plain int that
    /// defaults to zero.
    /// </summary>
    internal class GroupItemObj
    {
        public int? Id { get; set; }
        public string GroupName { get; set; }
        public int Count { get; set; }
    }

    internal class GroupRequestObj
    {
        public int? GroupId { get; set; }
        public string GroupName { get; set; }
    }

    internal class FilterItemObj
    {
        public string Type { get; set; }
        public string Keyword { get; set; }
    }

    /// <summary>
    /// Filters has no initializer, so it stays null until assigned. Skip and Fetch are nullable and
    /// may be left unset.
    /// </summary>
    internal class ContactSearchRequestObj
    {
        public int? GroupId { get; set; }
        public List<FilterItemObj> Filters { get; set; }
        public string OrderBy { get; set; }
        public string OrderDir { get; set; }
        public int? Skip { get; set; }
        public int? Fetch { get; set; }
    }

    internal class ContactsResultObj
    {
        /// <summary>
        /// Total is stored separately from Items, so it need not equal Items.Count.
        /// </summary>
        public int Total { get; set; }
        /// <summary>
        /// Items starts as an empty list, so a result with no matches holds an empty list rather
        /// than null, unless a caller assigns null.
        /// </summary>
        public List<Contact> Items { get; set; } = new List<Contact>();
    }

    internal class ContactSaveRequestObj
    {
        public Contact Contact { get; set; }
        public int? GroupId { get; set; }
    }

    internal class ContactEditRequestObj
    {
        public int? contactId { get; set; }
        public int? folderId { get; set; }
        public string Action { get; set; }
    }

    internal class ContactIdsRequestObj
    {
        public List<int> contactIds { get; set; }
        public int? folderId { get; set; }
    }

    internal class EmailRequestObj
    {
        public string Email { get; set; }
    }

    internal class ExistsResultObj
    {
        public bool Exists { get; set; }
    }

    internal class ImportExportRequestObj
    {
        public string translationType { get; set; }
        public string accountName { get; set; }
        public int? folderId { get; set; }
    }

    internal class AccountItemObj
    {
        public string AccountId { get; set; }
        public string Name { get; set; }
    }

    #endregion
}
