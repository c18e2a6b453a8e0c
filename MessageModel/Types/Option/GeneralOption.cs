namespace LanvaNo.Types.Option
{
    /// <summary>The general display page: the theme and whether closing keeps the program in the tray.</summary>
    public class GeneralOption
    {
        public bool IsDarkTheme { get; set; }

        public bool TrayMode { get; set; }
    }
}
