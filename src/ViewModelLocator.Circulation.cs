using LanvaNo.ViewModel.Project;
using MessageLauncher;

/// <summary>The projects' view model, which the circulation's information card copies mails into.</summary>
public partial class ViewModelLocator
{
    public ProjectVM PortalProject => ViewModelFactory.GetInstance().ProjectVM;
}
