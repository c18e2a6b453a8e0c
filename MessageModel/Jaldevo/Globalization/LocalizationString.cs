namespace Jaldevo.Globalization
{
    /// <summary>The program's fixed messages.</summary>
    public static class LocalizationString
    {
        public const string MsgSuccessfullyConnected = "Successfully connected.";
    }
}
