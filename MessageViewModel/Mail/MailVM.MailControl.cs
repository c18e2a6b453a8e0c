using System;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The steps of selecting a folder that the mail tab acts on.</summary>
    public static class FolderSelectStep
    {
        /// <summary>The folder is shown; its SelectMessageIdAfterLoadMessages is to be selected.</summary>
        public const string SelectMessage = "SelectMessage";
    }

    /// <summary>The members that the mail tab (MailControl) calls.</summary>
    public partial class MailVM
    {
        /// <summary>A step of selecting a folder (FolderSelectStep); the sender is the folder.</summary>
        public event EventHandler<string> FolderSelectStepChanged;

        /// <summary>Asks the mail tab to focus a folder in its tree.</summary>
        public event EventHandler<MailFolderVM> FolderFocusRequested;

        public void RaiseFolderSelectStep(MailFolderVM folderVM, string step) => FolderSelectStepChanged?.Invoke(folderVM, step);

        public void RequestFolderFocus(MailFolderVM folderVM) => FolderFocusRequested?.Invoke(this, folderVM);
    }

    public partial class MailFolderVM
    {
        /// <summary>The message to select once the folder's messages are listed.</summary>
        public string SelectMessageIdAfterLoadMessages { get; set; }
    }
}
