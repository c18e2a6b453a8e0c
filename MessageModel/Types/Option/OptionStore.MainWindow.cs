namespace LanvaNo.Types.Option
{
    public static partial class OptionStore
    {
        /// <summary>Raised after a page's options are saved (the page's name, its options).</summary>
        public static event System.Action<string, object> Saved;
    }
}
