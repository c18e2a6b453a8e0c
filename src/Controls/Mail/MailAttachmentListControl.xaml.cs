/*
 * Shows a mail message's attachments in a DevExpress grid and handles opening, opening with a
 * chosen program, saving and removing them, through menu items, a right click and the keyboard.
 * Opening needs a file on disk: GetFilePath either returns the attachment's existing LocalPath or
 * writes its data to a temporary file, raising OnGetTempFilePath first so a subscriber can change
 * the path and provide the data. Removing deletes the grid row and raises RemoveClick so the owner
 * can update its own state.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq.Expressions;
using LanvaNo.Types.Project;
using LanvaNo.Types.Mail;
using System.Collections.ObjectModel;

namespace LanvaNo.Controls.Mail
{
    public partial class MailAttachmentListControl : UserControl
    {
        public ObservableCollection<MailAttachment> Attachments
        {
            get { return (ObservableCollection<MailAttachment>)GetValue(AttachmentsProperty); }
            set { SetValue(AttachmentsProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so it stays null until a binding or the caller sets it.
        /// </summary>
        public static readonly DependencyProperty AttachmentsProperty =
            DependencyProperty.Register(nameof(Attachments), typeof(ObservableCollection<MailAttachment>), typeof(MailAttachmentListControl));

		public double TableMaxHeight
        {
            get { return (double)GetValue(TableMaxHeightProperty); }
            set { SetValue(TableMaxHeightProperty, value); }
        }

        /// <summary>
        /// Defaults to 50.0 when not set.
        /// </summary>
        public static readonly DependencyProperty TableMaxHeightProperty =
            DependencyProperty.Register(nameof(TableMaxHeight), typeof(double), typeof(MailAttachmentListControl), new UIPropertyMetadata(50.0));

		public bool AllowEdit
        {
            get { return (bool)GetValue(AllowEditProperty); }
            set { SetValue(AllowEditProperty, value); }
        }

        /// <summary>
        /// Defaults to true; GcGrid_PreviewKeyDown reads it to decide whether the Delete key raises
        /// RemoveClick.
        /// </summary>
        public static readonly DependencyProperty AllowEditProperty =
            DependencyProperty.Register(nameof(AllowEdit), typeof(bool), typeof(MailAttachmentListControl), new UIPropertyMetadata(true));

        public MailAttachment SelectedAttachment
        {
            get { return (MailAttachment)GetValue(SelectedAttachmentProperty); }
            set { SetValue(SelectedAttachmentProperty, value); }
        }

        public static readonly DependencyProperty SelectedAttachmentProperty =
            DependencyProperty.Register(nameof(SelectedAttachment), typeof(MailAttachment), typeof(MailAttachmentListControl));

        public event EventHandler<MailAttachment> RemoveClick;
        public event EventHandler<MailAttachmentGetTempFilePathEventArgs> OnGetTempFilePath;

        public MailAttachmentListControl()
        {
            InitializeComponent();
        }

        #region TableView - events

        private void BiOpen_ItemClick(object sender, ItemClickEventArgs e)
        {
            OpenSelectedAttachment();
        }

        private void OpenSelectedAttachment()
        {
            if (SelectedAttachment != null)
            {
                PlatformTools.OpenFile(GetFilePath(SelectedAttachment), "");
            }
        }

        private void BiOpenWith_ItemClick(object sender, ItemClickEventArgs e)
        {
            var attachment = SelectedAttachment;
            if (attachment != null)
            {
                var filePath = GetFilePath(SelectedAttachment);
                // Asks the shell's "Open with" dialog to choose the program, passing the resolved
                // file path as the argument.
                PlatformTools.OpenFile("rundll32.exe", $"shell32.dll,OpenAs_RunDLL {filePath}");
            }
        }

        private void BiRemove_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Takes the attachment and row handle from the card the menu item belongs to, not from
            // SelectedAttachment, so it acts on the card whose menu was opened.
            if (e.Item.DataContext is CardData cardData && cardData.Row is MailAttachment attachment)
            {
                (gcGrid.View as GridViewBase)?.DeleteRow(cardData.RowHandle.Value);
                // Raised after the row has already left the grid, so the handler sees the grid
                // without it.
                RemoveClick?.Invoke(this, attachment);
            }
        }

        private void CardContentControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A right click on a card opens the card's drop-down menu, giving the same menu items
            // as its button.
            if (e.ChangedButton == MouseButton.Right)
            {
                if (sender is ContentControl contentControl && contentControl.Content is DevExpress.Xpf.Core.DropDownButton dropDownButton)
                {
                    dropDownButton.IsPopupOpen = true;
                }
            }
        }

        private void BiSaveAs_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.Item.DataContext is CardData cardData && cardData.Row is MailAttachment attachment)
            {
                var filter = attachment.Filter;

                using (var sfd = new System.Windows.Forms.SaveFileDialog())
                {
                    sfd.FileName = attachment.Name;
                    sfd.Filter = filter;
                    sfd.Title = attachment.Title;
                    // FilterIndex is 1-based, so a non-empty filter such as "A|*.a|B|*.b" starts
                    // on its second pair, "B|*.b"; with no filter the index falls back to 1.
                    sfd.FilterIndex = !string.IsNullOrEmpty(filter) ? 2 : 1;

                    if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        PlatformTools.WriteFile(attachment, sfd.FileName);
                    }
                }
            }
        }

        #endregion

        private void GcGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (SelectedAttachment != null)
            {
                if (e.Key == Key.Delete)
                {
                    // Unlike the remove menu item, this path does not delete the grid row; it only
                    // raises RemoveClick, and when editing is off Delete does nothing.
                    if (AllowEdit)
                    {
                        RemoveClick?.Invoke(sender, SelectedAttachment);
                        return;
                    }
                }
                if (e.Key == Key.Space)
                {
                    OpenSelectedAttachment();
                }
            }
        }

        private string GetFilePath(MailAttachment attachment)
        {
            // A set LocalPath is used only if the file still exists; otherwise an exception is
            // thrown and no temporary copy is made.
            if (attachment.LocalPath != null)
            {
                if (File.Exists(attachment.LocalPath))
                {
                    return attachment.LocalPath;
                }

                throw new JaldevoException(Properties.Resources.Файл_не_найден, attachment.LocalPath);
            }

            // Path.GetFileName drops any folder part of the name, so the default path always lies
            // directly in the temp directory.
            var args = new MailAttachmentGetTempFilePathEventArgs(attachment, Path.Combine(PlatformTools.GetTempDir(), Path.GetFileName(attachment.Name)));
            OnGetTempFilePath?.Invoke(this, args);

            // Runs after the event because a handler may have replaced FilePath with a path in a
            // folder that does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(args.FilePath));

            // Writes the data on every call, replacing any earlier copy at the same path.
            PlatformTools.WriteFile(args.FileData, args.FilePath);
            return args.FilePath;
        }
    }
}
