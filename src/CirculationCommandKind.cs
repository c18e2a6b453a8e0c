namespace LanvaNo
{
    /// <summary>
    /// What a tab's command works on: the main window's tab changes and links (None, Default, Link,
    /// Project), the options' database choice (Card), the circulation tree's reload (Reload).
    /// </summary>
    public enum CirculationCommandKind
    {
        None,
        Default,
        Link,
        Project,
        Card,
        Reload
    }
}
