/*
 * Holds the string constants that the address book's page and the program must both use: the
 * parameter that carries a method name, the method names, the progress and refresh messages, and
 * the account id prefixes. Only these strings link the two sides. If a value changes on one side
 * and not the other, the call stops matching, and no compile error reports it.
 */
namespace Jaldevo.Core
{
    /// <summary>The names that the address book's page and the program share: request parameters, methods and messages.</summary>
    public static class Definition
    {
        /// <summary>
        /// This is the name of the request parameter that holds one of the AppAddressBook_ method
        /// names below.
        /// </summary>
        public const string ApiParam_Method = "method";

        /// <summary>
        /// These are method names sent under ApiParam_Method. Each value must stay the same on both
        /// sides, because a request is matched by the exact string.
        /// </summary>
        public const string AppAddressBook_CancelImport = "CancelImport";
        public const string AppAddressBook_CancelExport = "CancelExport";
        public const string AppAddressBook_CancelSelection = "CancelSelection";
        public const string AppAddressBook_OpenHelp = "OpenHelp";
        public const string AppAddressBook_EditContact = "EditContact";
        public const string AppAddressBook_AddContact = "AddContact";
        public const string AppAddressBook_SendEmail = "SendEmail";
        public const string AppAddressBook_Circulation = "Circulation";
        public const string AppAddressBook_ImportContacts = "ImportContacts";
        public const string AppAddressBook_ImportFromAccount = "ImportFromAccount";
        public const string AppAddressBook_GetMailAccounts = "GetMailAccounts";
        public const string AppAddressBook_ExportContacts = "ExportContacts";
        public const string AppAddressBook_SubmitContacts = "SubmitContacts";
        public const string AppAddressBook_SubmitGroup = "SubmitGroup";

        /// <summary>
        /// These are the progress messages for import and export, one Started and one Completed
        /// message each. The constant names differ from their values, so search by the value when
        /// tracing a message through the page.
        /// </summary>
        public const string AppAddressBook_Import_Start = "ContactImportStarted";
        public const string AppAddressBook_Import_Complete = "ContactImportCompleted";
        public const string AppAddressBook_Export_Start = "ContactExportStarted";
        public const string AppAddressBook_Export_Complete = "ContactExportCompleted";
        /// <summary>
        /// This message asks for the contact tree to be rebuilt.
        /// </summary>
        public const string Message_RefreshContactTree = "RefreshContactTree";

        /// <summary>
        /// These prefixes tell personal account ids apart from public ones.
        /// </summary>
        public const string PersonalAccountIdPrefix = "personal";
        public const string PublicAccountIdPrefix = "public";

        /// <summary>The address book's help page, which ships beside the program's pages.</summary>
        public const string AddressBookHelpUri = "html/help/address-book.html";
    }
}
