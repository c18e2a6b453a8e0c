namespace LanvaNo
{
    /// <summary>The texts of message.resx (the storage page's database file dialog), by key.</summary>
    internal static class message
    {
        private static readonly System.Resources.ResourceManager resourceManager =
            new System.Resources.ResourceManager("LanvaNo.Properties.message", typeof(message).Assembly);

        internal static string LanvaNo_Type_Option_StorageOption_OpenNdbFileSaveDialog_Filter
            => resourceManager.GetString(nameof(LanvaNo_Type_Option_StorageOption_OpenNdbFileSaveDialog_Filter));

        internal static string LanvaNo_Type_Option_StorageOption_OpenNdbFileSaveDialog_DefaultExt
            => resourceManager.GetString(nameof(LanvaNo_Type_Option_StorageOption_OpenNdbFileSaveDialog_DefaultExt));
    }
}
