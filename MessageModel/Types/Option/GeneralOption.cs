namespace LanvaNo.Types.Option
{
    /// <summary>The general display page: the theme.</summary>
    public class GeneralOption
    {
        public bool IsDarkTheme { get; set; }
    }
}
