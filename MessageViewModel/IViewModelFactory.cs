namespace LanvaNo.ViewModel
{
    /// <summary>
    /// What the view models take from the program's composition root.
    /// </summary>
    public partial interface IViewModelFactory
    {
        AuthManager AuthManager { get; }
        SignInVM SignInVM { get; }
    }
}
