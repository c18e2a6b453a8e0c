namespace LanvaNo.ViewModel
{
    /// <summary>The view models that the main window takes from the composition root.</summary>
    public partial interface IViewModelFactory
    {
        /// <summary>The one mail view model (a factory that makes none gives null).</summary>
        Mail.MailVM MailVM => null;

        /// <summary>The project tab's view model (a factory that makes none gives null).</summary>
        Project.ProjectVM ProjectVM => null;
    }
}
