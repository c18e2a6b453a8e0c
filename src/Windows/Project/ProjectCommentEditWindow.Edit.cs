/*
 * Starts the comment editor on copies of the comment and its related-mail list, so changes stay
 * local until they are applied. The constructor also links the attachment and related-mail
 * controls to those copies. ForceClose closes the window while skipping the unsaved-changes check,
 * and the attach button adds picked files to the copy.
 */
using Jaldevo.App.Windows;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;
using LanvaNo.ViewModel.Project.CommentBrowserVM;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace LanvaNo.Windows.Project
{
    /// <summary>
    /// The comment editor's start: it edits a copy of the comment (Comment) with the comment's own
    /// files, and the comment's related mails; a comment its user may not change is only shown.
    /// </summary>
    public partial class ProjectCommentEditWindow
    {
        public ProjectCommentEditWindow(WindowPosition windowPosition, ProjectCommentVM commentVM, ProjectMessageVM projectMessageVM)
        {
            InitializeComponent();
            SetWindowPosition(windowPosition);

            CommentVM = commentVM;
            // Edits go to this clone, leaving commentVM.Model as it was.
            Comment = (ProjectComment)commentVM.Model.Clone();
            // A new collection over the same MailAttachment objects. Adding or removing files here
            // does not change the model's list, but the items themselves are shared.
            Comment.Attachments = new ObservableCollection<MailAttachment>(commentVM.Model.Attachments);
            projectItemVM = commentVM.ItemVM;
            this.projectMessageVM = projectMessageVM;
            isNew = commentVM.IsNew;
            addRelatedMessageList = new List<ProjectCommentMessageRelation>();
            removeRelatedMessageList = new List<ProjectCommentMessageRelation>();
            RelatedMessageList = new ObservableCollection<ProjectMessageVM>(commentVM.RelatedMessageList);
            commentVM.RelatedMessageList.CollectionChanged += RelatedMessageList_CollectionChanged;

            ApplyReadOnlyState();
            prmlcRelatedMail.MessageList = RelatedMessageList;
            prmlcRelatedMail.AllowEdit = malcAttachment.AllowEdit = !IsReadOnly;
            malcAttachment.Attachments = Comment.Attachments;
        }

        /// <summary>Closes without asking about unsaved changes again.</summary>
        private void ForceClose()
        {
            // Unhooking the handler before Close is what skips the prompt. The window is closing
            // anyway, so the handler is never hooked back.
            Closing -= BwComment_Closing;
            Close();
        }

        private void SbAddAttachment_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true };
            // ShowDialog gives false on cancel and null if the dialog gives no result; both leave
            // the attachments unchanged.
            if (dialog.ShowDialog(this) != true) return;
            // Each picked file goes into the copy's collection, which malcAttachment shows
            // directly, so the new file appears in the list at once.
            foreach (var path in dialog.FileNames)
                Comment.Attachments.Add(CommentBrowserVM.ReadAttachment(path));
        }
    }
}
