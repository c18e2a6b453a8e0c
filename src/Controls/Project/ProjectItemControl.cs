/*
 * Handles a project item view's UI events: mention completion and sending in the simple-comment
 * editor, comment searches after the mail filter is cleared, applying mail labels and copying
 * selected messages to a new project. The focus handler keeps mentionProjectId so that member
 * lists arriving late cannot land on the wrong project. The label and copy handlers both act on
 * pmlcList's selected messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Xpf.Bars;
using LanvaNo.Models.Project;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Mail;
using LanvaNo.Windows.Project;

namespace LanvaNo.Controls.Project;

public partial class ProjectItemControl : UserControl
{
    private async void GteSimpleComment_OnGotFocus(object sender, RoutedEventArgs e)
    {
        if (gteSimpleComment.EditCore is TextBox textBox)
        {
            cmpSimpleComment.TargetTextBox = textBox;
        }
        else
        {
            ErrorLogger.Write(StringResourceLoader.GetString(6149), StringResourceLoader.GetString(6603), StringResourceLoader.GetString(6416));
        }

        var itemVM = ProjectItem;
        if (itemVM is null)
        {
            return;
        }

        // Switching projects clears the old mentions first, so the previous project's members are
        // not offered while the new list loads.
        if (mentionProjectId != itemVM.Project.ProjectID)
        {
            mentionProjectId = itemVM.Project.ProjectID;
            cmpSimpleComment.Clear();
            cmpSimpleComment.Members = new List<MentionMember>();
        }

        var members = await itemVM.GetMentionMembersAsync();
        // Focus may have moved to another project during the await, so members are applied only if
        // they still belong to the current project.
        if (mentionProjectId == itemVM.Project.ProjectID)
        {
            cmpSimpleComment.Members = members;
        }
    }

    private async void SimpleCommentTextBox_OnPreviewKeyDown(object sender, KeyEventArgs keyArgs)
    {
        // The mention completer sees keys first, so a key it consumes, such as Enter, never sends
        // the comment.
        if (cmpSimpleComment.HandleKey(keyArgs.Key)) {
            keyArgs.Handled = true;
            return;
        }

        // Shift+Enter is left to the text box. Plain Enter is marked handled before sending, so no
        // newline is inserted.
        if (keyArgs.Key != Key.Enter || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
        {
            return;
        }

        keyArgs.Handled = true;
        await OnSend();
    }
    
    private async void OnSearchCommentWithMail(object sender, JaldevoEvent<ProjectItemVM> args)
    {
        if (isSearchingCommentWithMail)
        {
            return;
        }

        ProjectSearch?.Filter.SetMail(null, null);
        await SearchCommentsAsync();

        if (sbComment.IsChecked is not true)
        {
            return;
        }

        if (ProjectSearch?.IsSearching is not false)
        {
            return;
        }

        // Comments are fetched only when the item reports some but none are loaded, for example
        // CommentCount 3 with an empty Comments list.
        if (ProjectItem.CommentCount <= 0 || ProjectItem.Comments.Any())
        {
            return;
        }

        await ProjectItem.LoadCommentsAsync();
    }
    
    private async void SimpleCommentEditButton_OnItemClick(object obj, ItemClickEventArgs clickArgs)
    {
        if (clickArgs.Item is not BarButtonItem buttonItem) 
        {
            return;
        }
        
        // Only menu items whose Tag carries a MailLabel apply a label. Other items are ignored.
        if (buttonItem.Tag is not MailLabel label)
        {
            return;
        }
        
        await Window.GetWindow(this).ApplyLabel(pmlcList.GetSelectedMessages(), label);
    }
    
    private async void OnRefresh(object sender, JaldevoEvent<ProjectMessageVM> args)
    {
        if (Project is null)
        {
            return;
        }

        await Dispatcher.CurrentDispatcher.Invoke(LoadItemsAsync);
    }

    private async void CopyToNewProjectButton_OnItemClick(object sender, ItemClickEventArgs e)
    {
        var orderbyMessages = await Project.GetMessagesAsync(pmlcList.GetSelectedMessages());
        if (orderbyMessages.Any() == false)
        {
            throw new NullReferenceException(ExceptionMessageFactory.Get(StringResourceLoader.GetString(6704)));
        }

        var copyWindow = new ProjectMessageCopyWindow(
            Project,
            Project.ProjectContext,
            orderbyMessages.AsReadOnly(),
            new WindowPlacement(Window.GetWindow(this), WindowStartupLocation.CenterOwner));

        // After an accepted copy, a warning is shown if fewer messages were fetched than selected,
        // for example 4 of 5.
        if (copyWindow.ShowDialog() is true && orderbyMessages.Count() != pmlcList.GetSelectedMessages().Count)
        {
            Window.GetWindow(this).WarningFlyout(ExceptionMessageFactory.Get(StringResourceLoader.GetString(6675)));
        }
    }
}
#pragma warning restore IDE0060
