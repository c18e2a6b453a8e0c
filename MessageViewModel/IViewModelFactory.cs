namespace LanvaNo.ViewModel
{
    /// <summary>
    /// What the view models take from the program's composition root.
    /// </summary>
    public interface IViewModelFactory
    {
        AuthManager AuthManager { get; }
        SignInVM SignInVM { get; }
    }
}
