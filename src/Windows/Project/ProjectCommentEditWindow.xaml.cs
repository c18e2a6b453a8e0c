/*
 * A WPF dialog for writing a new project comment or editing an existing one: it edits the HTML
 * comment text, its attachments and the mails linked to it. The editor control cecComment holds
 * the live HTML, which is copied into Comment only on save. Links are tracked three ways:
 * RelatedMessageList is what the window shows, and addRelatedMessageList and
 * removeRelatedMessageList are the link changes sent on save. Saving creates or updates the
 * comment against the message when projectMessageVM is set, otherwise against the item. Closing
 * without saving is held back and asks for confirmation when HasChangesAsync finds changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Jaldevo.App.Windows;
using LanvaNo.Utility;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;
using Jaldevo.Types;
using LanvaNo.ViewModel;
using LanvaNo.Windows.Mail;

namespace LanvaNo.Windows.Project
{
    /// <summary>
    /// Interaction logic for ProjectCommentEditWindow.xaml
    /// </summary>
    public partial class ProjectCommentEditWindow
    {
        /// <summary>
        /// Item the comment belongs to; it also scopes the mention list and the mail picker.
        /// </summary>
        private readonly ProjectItemVM projectItemVM;
        /// <summary>
        /// When not null, saving goes through the message-scoped API calls instead of the
        /// item-scoped ones.
        /// </summary>
        private readonly ProjectMessageVM projectMessageVM;
        /// <summary>
        /// Chooses create over update in both save paths.
        /// </summary>
        private readonly bool isNew;
        /// <summary>
        /// Links to create on save. AppendNewRelatedMails and RemoveRelatedMail keep a
        /// ProjectMessageId in at most one of the two pending lists, and at most once in each.
        /// </summary>
        private List<ProjectCommentMessageRelation> addRelatedMessageList;
        /// <summary>
        /// Links to drop on save; sent only on update, since a new comment has nothing to unlink.
        /// </summary>
        private List<ProjectCommentMessageRelation> removeRelatedMessageList;

        public ProjectCommentVM CommentVM
        {
            get { return (ProjectCommentVM)GetValue(CommentVMProperty); }
            set { SetValue(CommentVMProperty, value); }
        }

        public ProjectComment Comment
        {
            get { return (ProjectComment)GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }

        /// <summary>
        /// Mails shown in the window, kept apart from CommentVM.RelatedMessageList, whose new items
        /// are mirrored in by RelatedMessageList_CollectionChanged.
        /// </summary>
        public ObservableCollection<ProjectMessageVM> RelatedMessageList
        {
            get { return (ObservableCollection<ProjectMessageVM>)GetValue(RelatedMessageListProperty); }
            set { SetValue(RelatedMessageListProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty CommentVMProperty =
            DependencyProperty.Register(nameof(CommentVM), typeof(ProjectCommentVM), typeof(ProjectCommentEditWindow));

        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register(nameof(Comment), typeof(ProjectComment), typeof(ProjectCommentEditWindow));

        public static readonly DependencyProperty RelatedMessageListProperty =
            DependencyProperty.Register(nameof(RelatedMessageList), typeof(ObservableCollection<ProjectMessageVM>), typeof(ProjectCommentEditWindow));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(ProjectCommentEditWindow), new PropertyMetadata(false));

        /// <summary>
        /// The comment starts with empty text, and every passed mail is queued as a link to add.
        /// </summary>
        public static ProjectCommentEditWindow LoadNewComment(WindowPosition windowPosition, ProjectItemVM projectItemVM, ProjectMessageVM targetProjectMessageVM = null, params ProjectMessageVM[] relatedMessages)
        {
            var comment = new ProjectComment()
            {
                ProjectItemId = projectItemVM.Model.ProjectItemId,
                CommentText = string.Empty
            };

            if (relatedMessages.Any())
            {
                comment.HasRelatedMessages = true;
                // Only the first related mail's title goes into the starting text (HTML-encoded)
                // followed by " - ". All of the mails are still linked below.
                comment.CommentText = $@"{System.Net.WebUtility.HtmlEncode(relatedMessages.First().Title)} - ";
            }

            var vm = new ProjectCommentVM(projectItemVM.ProjectVM, projectItemVM, comment);

            var projectCommentEditWindow = new ProjectCommentEditWindow(windowPosition, vm, targetProjectMessageVM);
            // Passing the same mail twice queues it once, because the second pass finds its
            // ProjectMessageId already in addRelatedMessageList.
            projectCommentEditWindow.AppendNewRelatedMails(relatedMessages.ToList());
            return projectCommentEditWindow;
        }

        public static ProjectCommentEditWindow Load(WindowPosition windowPosition, ProjectCommentVM commentVM, ProjectMessageVM projectMessageVM = null)
        {
            return new ProjectCommentEditWindow(windowPosition, commentVM, projectMessageVM);
        }

        /// <summary>
        /// Unhooking the handler stops the view model's collection from calling into this window
        /// after it has closed.
        /// </summary>
        private void BwComment_Closed(object sender, EventArgs e)
        {
            isClosed = true;
            CommentVM.RelatedMessageList.CollectionChanged -= RelatedMessageList_CollectionChanged;
        }

        /// <summary>
        /// Handles only added items, so removals from the view model's list leave the window's list
        /// as it is. Mirrored mails are shown but not queued in addRelatedMessageList, so saving
        /// does not link them. Display duplicates are matched by MessageId, but the removed list is
        /// matched by ProjectMessageId.
        /// </summary>
        private void RelatedMessageList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    var messageVM = item as ProjectMessageVM;
                    if (messageVM == null) continue;

                    //신규로 추가된 항목인지 아닌지 검사
                    if (!RelatedMessageList.Any(x => x.Model.MessageId == messageVM.Model.MessageId))
                    {
                        //한번이라도 추가된 항목인지 아닌지 검사 - 보통 추가 후에 삭제를 한 상태
                        var removeRelatedMessage = removeRelatedMessageList.Any(x => x.ProjectMessageId == messageVM.Model.ProjectMessageId);

                        //한번도 추가하지 않은 관련메일은 항목에 추가해야 함
                        if (!removeRelatedMessage)
                            RelatedMessageList.Add(messageVM);
                    }
                }
            }
        }

        private void MalcAttachment_RemoveClick(object sender, MailAttachment attachment)
        {
            Comment.Attachments.Remove(attachment);
        }

        private async void PrmlcRelatedMail_MailItemOpen(object sender, ProjectMessageVM projectMessageVM)
        {
            await MailWindowExtensions.OpenNewWindow(this, projectMessageVM);
        }

        /// <summary>
        /// The editor text is read before the splash is shown. An empty comment is told to the
        /// user and nothing is saved; the finally hides the splash again.
        /// </summary>
        private async void SbSave_Click(object sender, RoutedEventArgs e)
        {
            // The editor's HTML is copied into Comment only at this point; until then
            // Comment.CommentText keeps the text it was opened with.
            Comment.CommentText = await cecComment.GetHtmlContent();

            manualLoadingDecorator.IsSplashScreenShown = true;
            try
            {
                // A comment with at least one attachment may be saved with no text.
                if (!Comment.Attachments.Any() && string.IsNullOrEmpty(Comment.PlainText))
                {
                    new InputInvalidException(Resource.Msg_Project_Comment_No_Text).MsgBox();
                    return;
                }

                if (projectMessageVM != null)
                    await SaveMessageRelationsAsync();
                else
                    await SaveItemRelationsAsync();

                // Setting this closes the dialog, and BwComment_Closing skips its prompt because
                // it is true. If a save call throws, it is never set and the window stays open.
                DialogResult = true;
            }
            finally
            {
                manualLoadingDecorator.IsSplashScreenShown = false;
            }
        }

        private void SbCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void BwComment_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape is left to the editor while it has keyboard focus. Otherwise the window
                // is closed, which still runs the unsaved-change check in BwComment_Closing.
                if (cecComment.IsLoaded && !cecComment.IsKeyboardFocusWithin)
                    DialogResult = false;
            }
        }

        private async void BwComment_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Read-only windows and successful saves close with no check.
            if (IsReadOnly) return;
            if (DialogResult == true) return;

            // Cancel must be set before the first await, because WPF reads it as soon as the
            // handler returns. The real close is queued afterwards.
            e.Cancel = true;

            // ForceClose is posted at Background priority rather than called inline, so it runs
            // after this Closing handler has returned.
            if (await HasChangesAsync())
            {
                if (MessageUtils.Confirm(this, "Changes have not been saved. Close anyway?"))
                    Dispatcher.BeginInvoke(new Action(() => ForceClose()), DispatcherPriority.Background);
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() => ForceClose()), DispatcherPriority.Background);
            }
        }

        private void PrmlcRelatedMail_AddButtonClick(object sender, EventArgs e)
        {
            var projectMessageSelectWindow = new ProjectMailSelectWindow(this.ToWindowPosition(WindowStartupLocation.CenterOwner), projectItemVM);

            if (projectMessageSelectWindow.ShowDialog() == true)
                AppendNewRelatedMails(projectMessageSelectWindow.SelectedItems.ToList());
        }

        /// <summary>
        /// A pending removal is dropped first, so removing and then re-adding a mail leaves it out
        /// of removeRelatedMessageList. For example, a linked mail A that is removed and added back
        /// ends up in addRelatedMessageList and on display. Mails already queued or already shown
        /// are skipped.
        /// </summary>
        private void AppendNewRelatedMails(List<ProjectMessageVM> messages)
        {
            foreach (var message in messages)
            {
                var relatedMessage = new ProjectCommentMessageRelation(message.Model);

                RemoveRelation(removeRelatedMessageList, relatedMessage);

                if (addRelatedMessageList.Any(x => x.ProjectMessageId == relatedMessage.ProjectMessageId)
                    || RelatedMessageList.Any(x => x.Model.ProjectMessageId == relatedMessage.ProjectMessageId))
                    continue;

                addRelatedMessageList.Add(relatedMessage);
                RelatedMessageList.Add(message);
            }
        }

        private void PrmlcRelatedMail_RemoveButtonClick(object sender, ProjectMessageVM projectMessageVM)
        {
            RemoveRelatedMail(projectMessageVM);
        }

        /// <summary>
        /// RelatedMessageList.Remove matches by the item's Equals, while the pending lists are
        /// matched by ProjectMessageId. A mail that was only queued for adding is taken out of the
        /// add list and still recorded as a removal.
        /// </summary>
        private void RemoveRelatedMail(ProjectMessageVM projectMessageVM)
        {
            var relatedMessage = new ProjectCommentMessageRelation(projectMessageVM.Model);

            RemoveRelation(addRelatedMessageList, relatedMessage);
            RelatedMessageList.Remove(projectMessageVM);

            if (!removeRelatedMessageList.Any(x => x.ProjectMessageId == relatedMessage.ProjectMessageId))
                removeRelatedMessageList.Add(relatedMessage);
        }

        /// <summary>
        /// Removes only the first match by ProjectMessageId, which is enough because the pending
        /// lists hold no duplicate IDs. It does nothing when there is no match.
        /// </summary>
        private void RemoveRelation(List<ProjectCommentMessageRelation> list, ProjectCommentMessageRelation item)
        {
            int index = list.FindIndex(x => x.ProjectMessageId == item.ProjectMessageId);
            if (index >= 0)
            {
                list.RemoveAt(index);
            }
        }

        private void PrmlcRelatedMail_MoreButtonClick(object sender, EventArgs e)
        {
            // The list window gets the same collection instance, and its removals come back
            // through RelatedMailListWindow_RemoveButtonClick, so the pending lists stay in step.
            var sw = new ProjectRelatedMailListWindow(this.ToWindowPosition(WindowStartupLocation.CenterOwner), RelatedMessageList, !IsReadOnly);
            sw.RemoveButtonClick += RelatedMailListWindow_RemoveButtonClick;
            sw.ShowDialog();
        }

        private void RelatedMailListWindow_RemoveButtonClick(object sender, ProjectMessageVM projectMessageVM)
        {
            RemoveRelatedMail(projectMessageVM);
        }

        private void BwComment_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            WhenWindowSizeChanged();
        }

        bool isLoaded = false;
        /// <summary>
        /// Set once the Closed event has run.
        /// </summary>
        bool isClosed = false;

        private void MalcAttachment_DragOver(object sender, DragEventArgs e)
        {
            // Only file drops highlight the attachment border and offer a copy effect; other data
            // leaves the effect unchanged.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                bAttachmentBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0xD0, 0xD0, 0xD0));
                e.Effects = DragDropEffects.Copy;
            }
        }

        private void MalcAttachment_DragLeave(object sender, DragEventArgs e)
        {
            bAttachmentBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Waits until the editor is ready, then loads the stored HTML, using empty text when there
        /// is no comment or no text.
        /// </summary>
        private async void CecComment_EditorLoaded(object sender, EventArgs e)
        {
            await cecComment.WaitAsync();
            await cecComment.SetHtmlContent(Comment?.CommentText ?? string.Empty);

            if (IsReadOnly)
            {
                // Read-only mode disables the editor and skips loading mention members and setting
                // focus.
                await cecComment.SetDisable();
                return;
            }

            var mentionMembers = await ProjectAPIHelper.GetMentionMembersAsync(projectItemVM);
            // The member lookup is awaited, so the window may have been unloaded by the time it
            // returns. In that case the editor is not touched again.
            if (!IsLoaded) return;

            await cecComment.SetMentionMembers(mentionMembers);
            await cecComment.FocusToEditor();
        }

        /// <summary>
        /// Only ever turns read-only on, never back off.
        /// </summary>
        private void ApplyReadOnlyState()
        {
            if (!CommentVM.IsEditable)
                IsReadOnly = true;
        }

        private async Task SaveMessageRelationsAsync()
        {
            if (isNew)
                await ProjectAPIHelper.CreateProjectCommentAsync(projectMessageVM, Comment, addRelatedMessageList);
            else
                await ProjectAPIHelper.UpdateProjectCommentAsync(projectMessageVM, Comment, addRelatedMessageList, removeRelatedMessageList);
        }

        private async Task SaveItemRelationsAsync()
        {
            if (isNew)
                await ProjectAPIHelper.CreateProjectCommentAsync(projectItemVM, Comment, addRelatedMessageList);
            else
                await ProjectAPIHelper.UpdateProjectCommentAsync(projectItemVM, Comment, addRelatedMessageList, removeRelatedMessageList);
        }

        /// <summary>
        /// Compares the HTML the comment was opened with against the editor's current HTML. Any
        /// pending link change also counts as a change. SequenceEqual is order-sensitive, so
        /// reordering the same attachments is reported as a change.
        /// </summary>
        private async Task<bool> HasChangesAsync()
        {
            var original = CommentVM.Model;
            var originalText = original.CommentText;
            var currentText = await cecComment.GetHtmlContent();

            return originalText != currentText
                || addRelatedMessageList.Any()
                || removeRelatedMessageList.Any()
                || !original.Attachments.SequenceEqual(Comment.Attachments);
        }
    }
}
