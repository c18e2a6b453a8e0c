/*
 * Routes a project screen's actions to two child views, using pscSearch while the view model has a
 * selected menu and picItem otherwise. It holds a SignInVM dependency property and passes
 * new-project events from a handler on to its own subscribers.
 */
using System;
using System.Collections.Generic;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Project;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Project;

public partial class ProjectControl : UserControl
{
	public static readonly DependencyProperty SignInVMProperty =
		DependencyProperty.Register(nameof(SignInVM), typeof(SignInVM), typeof(ProjectControl));

	/// <summary>
	/// A DataContext that is not a ProjectVM makes this cast throw; a null DataContext gives null.
	/// </summary>
	private ProjectVM ViewModel => (ProjectVM)DataContext;
	
	public List<ProjectMessageVM> SelectedItems
	{
		get
		{
			// A null view model also falls through to picItem.
			if (ViewModel?.SelectedMenu is not null)
			{
				return pscSearch.SelectedItems;
			}
			return picItem.SelectedItems;
		}
	}
	
	public SignInVM? SignInVM
	{
		get => (SignInVM?)GetValue(SignInVMProperty);
		set => SetValue(SignInVMProperty, value);
	}
	
	public event EventHandler<ProjectItemVM> NewProjectCreated;
	
	public ProjectControl()
	{
		InitializeComponent();
	}

	public void ResetTab()
	{
		picItem.ResetTab();
	}
	
	public void HandleBackButton()
	{
		picItem.HandleBackButton();
		// Both views get the back press, whichever is shown.
		pscSearch.HandleBackButton();
	}
	
	public void CancelEditMode()
	{
		picItem.CancelEditMode();
	}

	private void PscSearch_NewProjectCreated(object sender, ProjectItemVM projectItemVM)
	{
		// Without subscribers nothing is raised; the original sender is forwarded unchanged.
		if (NewProjectCreated is null)
		{
			return;
		}

		NewProjectCreated(sender, projectItemVM);
	}
	
	public async Task SearchProjectCommentWithMail(string mailGuid, string mailSubject)
	{
		// The search view finds no comments by their mail: only a shown project does.
		if (ViewModel?.SelectedMenu is null && ViewModel?.ProjectItemVM is not null)
		{
			await picItem.SearchProjectCommentWithMail(mailGuid, mailSubject);
		}
	}
	
	public void RefreshSelectedMessage()
	{
		picItem.RefreshSelectedMessage();
	}
}
