namespace Jaldevo.Core
{
    /// <summary>The texts of the address book's file dialogs.</summary>
    public static class DictionaryResource
    {
        public const string OnClickToSelectAddressBookFile = "Select the address book file";
        public const string CsvSelectionFilter = "Comma-separated values (*.csv)|*.csv";
    }
}
