/*
 * Window extension helpers that run mail move, copy, spam and label operations from a WPF window.
 * Move and copy open a folder picker through ShowMailFolderListWindow, which finds the account
 * through CheckAndGetOwnerAccountVM. The chosen MailFolderVM is then given a viewer built from the
 * MailVM. Label operations may first ask the user to confirm, then hand off to
 * Commands.MessageDataViewerService. Single-message overloads wrap the message in a one-item list
 * and forward it. GetMessagesWithThreadList widens a selection with matching messages from the
 * Sent and Trash folders of each message's owner account.
 */
using DevExpress.Mvvm;
using Microsoft.Identity.Client;
using LanvaNo.Controls.Mail;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using Jaldevo.Public.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using LanvaNo.ViewModel;
using LanvaNo.Types;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// 
    /// MAIL WINDOW'LAR ARACILIĞIYLA MAİL İŞLEMİ YAPMAK İÇİN 
    /// <br/>HELPER METOTLAR EKLENİYOR BU SINIF İÇERİSİNE.
    /// 
    /// </summary>
    public static partial class MailWindowExtensions
    {
        public static async Task MoveToFolderAsync(this Window window, MailVM mailVM, List<MailMessageVM> messages, bool withThreadMails = true)
        {
            // A null result means the user cancelled the picker, so nothing is moved.
            // Mixed-account selections throw inside the picker before any window opens.
            var parentAccountVM = window.ShowMailFolderListWindow(mailVM, messages);
            if (parentAccountVM == null)
                return;

            // Status messages are turned off for this move, and withThreadMails is forwarded
            // unchanged.
            await parentAccountVM.MoveToFolder(MessageDataViewerFactory.CreateWithMail(mailVM), messages, showStatusMessage: false, withThreadMails);
        }

        /// <summary>
        /// Convenience overload: the single message becomes a one-item list, and the same pattern
        /// repeats for spam and copy below.
        /// </summary>
        public static async Task MoveToFolderAsync(this Window window, MailVM mailVM, MailMessageVM message, bool withThreadMails = true)
        {
            await window.MoveToFolderAsync(mailVM, new List<MailMessageVM>() { message }, withThreadMails);
        }

        public static async Task MoveSpamMails(this Window window, MailVM mailVM, List<MailMessageVM> messages, bool withThreadMails = true)
        {
            // The null-conditional returns null when no account contains the first message. A null
            // spam folder from either path ends the method without moving anything.
            MailFolderVM spamFolder = CheckAndGetOwnerAccountVM(mailVM, messages)?.GetSpamFolder();

            if (spamFolder == null)
                return;

            await spamFolder.MoveToFolder(MessageDataViewerFactory.CreateWithMail(mailVM), messages, withThreadMails);
        }

        public static async Task MoveSpamMail(this Window window, MailVM mailVM, MailMessageVM message, bool withThreadMails = true)
        {
            await window.MoveSpamMails(mailVM, new List<MailMessageVM>() { message }, withThreadMails);
        }

        public static async Task CopyToFolderAsync(this Window window, MailVM mailVM, List<MailMessageVM> messages, bool withThreadMails = true)
        {
            // Uses the same picker as the move, and a cancelled dialog gives null here too.
            MailFolderVM folder = window.ShowMailFolderListWindow(mailVM, messages);
            if (folder == null)
                return;
            await folder.CopyToFolder(MessageDataViewerFactory.CreateWithMail(mailVM), messages, showStatusMessage: false, withThreadMails);
        }

        public static async Task CopyToFolderAsync(this Window window, MailVM mailVM, MailMessageVM message, bool withThreadMails = true)
        {
            await window.CopyToFolderAsync(mailVM, new List<MailMessageVM>() { message }, withThreadMails);
        }

        public static async Task ApplyNewLabel<T>(this Window window, List<T> targetMessages) where T : MessageBaseVM
        {
            PromtBox promt = new PromtBox("Label Kontrol",
                "Ata. Yeni bir etiket mi\noluşturmak istersin?", window,
                PromptBoxButtons.YesNoCancel, PromptBoxIcon.Question);

            // Any answer other than Yes, including Cancel, stops the method before the label form
            // opens.
            if (await promt.ShowInformationDialog() != PromptBoxResult.Yes)
                return;

            var labelForm = await ShowLabelFormAsync(window, targetMessages);
            MailLabel label;
            // The label is captured inside the condition only after the form reports Success. A
            // null form, a non-success result or a missing label all abort.
            if (labelForm is null || labelForm.GetNavigateResult() != NavigateResult.Success || (label = labelForm.GetLabel()) == null)
                return;
            
            await Commands.MessageDataViewerService.ApplyLabelAsync(window, targetMessages, label);
        }

        public static async Task ApplyLabel<T>(this Window window, List<T> targetMessages, MailLabel label) where T : MessageBaseVM
        {
            // Only the first MailMessageVM decides whether the warning appears. OfType drops other
            // message types; if none remain, mailVM stays null and the label is applied without a
            // prompt.
            MailMessageVM targetMailMessage = targetMessages.OfType<MailMessageVM>().FirstOrDefault();
            MailVM mailVM = targetMailMessage?.MailVM;

            // Example: option enabled, first message status 3, label status 8, so the confirmation
            // is shown. If the message already has status 8, no prompt appears.
            if (mailVM != null && mailVM.AutoCompleteOptions.ShowUnfinishedTaskWarning && targetMailMessage.AutoCompleteAsTaskStatus != 8 && label.AutoCompleteAsTaskStatus == 8)
            {
                string message = "Not. E-Postayı {Included?...içeren} bir görev olarak aldınız.\r\nBu etiketiyle görev otomatik olarak tamamlanacaktır. Devam etmek istiyor musunuz?";
                if (MessageBox.Show(window, message, "Jaldevo Mesaj", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
                {
                    return;
                }
            }

            await Commands.MessageDataViewerService.ApplyLabelAsync(window, targetMessages, label);
        }

        public static async Task RemoveFromAllLabels<T>(this Window window, List<T> targetMessages) where T : MessageBaseVM
        {
            // Unlike RemoveFromLabel, there is no confirmation or null check here; the service
            // call does all the work.
            await Commands.MessageDataViewerService.RemoveFromAllLabelsAsync(window, targetMessages);
        }

        public static async Task RemoveFromLabel<T>(this Window window, MailLabel label, List<T> targetMessages) where T : MessageBaseVM
        {
            // A null label is reported to the user and nothing is removed.
            if (label == null)
            {
                string message = $"Kaldırılacak etiket seçilmedi.";
                MessageBox.Show(window, message, "Jaldevo Mesaj", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            MailMessageVM targetMailMessage = targetMessages.OfType<MailMessageVM>().FirstOrDefault();
            MailVM mailVM = targetMailMessage?.MailVM;

            // Warns only when both the first mail message and the label carry status value 8, the
            // opposite message-side condition from ApplyLabel.
            if (mailVM != null && mailVM.AutoCompleteOptions.ShowUnfinishedTaskWarning && targetMailMessage.AutoCompleteAsTaskStatus == 8 && label.AutoCompleteAsTaskStatus == 8)
            {
                string message = "Not. E-Postayı {Included?...içeren} bir görev olarak aldınız.\r\nBu etiketin kaldırılması, görevin otomatik olarak tamamlanmamasını sağlayacaktır. Devam etmek istiyor musunuz?";
                if (MessageBox.Show(window, message, "Jaldevo Mesaj", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
                {
                    return;
                }
            }

            await Commands.MessageDataViewerService.RemoveFromLabelAsync(window, targetMessages, label);
        }

        /// <summary>
        /// Mesajların hesabına ait klasör listesi penceresi açılıyor. Pencere onaylanırsa
        /// <br/>seçilen klasörü, aksi halde null döndürüyor.
        /// </summary>
        private static MailFolderVM ShowMailFolderListWindow(this Window window, MailVM mailVM, List<MailMessageVM> messages)
        {
            // The account that contains the first message is preferred, and the first message's
            // owner account is the fallback. The list must be non-empty, because First() throws on
            // an empty list.
            MailAccountVM accountVM = CheckAndGetOwnerAccountVM(mailVM, messages);
            MailAccountVM firstOwnerAccountVM = messages.First().GetOwnerAccountVM();
            if (accountVM == null)
                accountVM = firstOwnerAccountVM;

            var folderListWindow = new MailFolderListWindow(accountVM);
            folderListWindow.Owner = window;
            // ShowDialog returns a nullable bool, so false and null (closed without confirming)
            // both give a null folder.
            if (folderListWindow.ShowDialog() != true)
                return null;

            return folderListWindow.SelectedFolderVM;
        }

        /// <summary>
        /// Seçilen tüm mesajların aynı mail hesabına ait olup olmadığı kontrol ediliyor.
        /// <br/>Değilse hata fırlatıyor, yoksa parent account varyable'ını döndürüyor.
        /// </summary>
        private static MailAccountVM CheckAndGetOwnerAccountVM(MailVM mailVM, List<MailMessageVM> messages)
        {
            var firstMessageItem = messages.FirstOrDefault();

            // Any message whose owner account differs from the first message's raises an
            // exception. Callers therefore only proceed with a selection from one account.
            if (messages.Any(x => x.GetOwnerAccountVM() != firstMessageItem.GetOwnerAccountVM()))

                throw new Exception("Hata. Seçile tüm mesajlar aynı mail hesabına ait değil.");

            // Returns null when no account in mailVM reports the first message as one of its
            // folder items.
            return mailVM.Accounts.FirstOrDefault(x => x.IsInFolder(firstMessageItem));
        }

        /// <summary>
        /// Aynı konuda olan bir çok maili dışarıda bırakmayacak bir şekilde,
        /// <br/>seçilen maillerin thread listesini de getiriyor.
        /// </summary>
        public static async Task<List<MailMessageVM>> GetMessagesWithThreadList(this Window window, List<MailMessageVM> messages, bool withThreadMails = true)
        {
            // Shortcut: the selection is returned as is when thread mails are not wanted. It is
            // also returned when it is a single message with no labels whose folder does not map
            // to Important. Example: one unlabeled inbox message returns a one-item list with no
            // searching.
            if (!withThreadMails || (messages.Count == 1 && messages.SelectMany(x => x.AllLabels).Count() == 0 && messages.FirstOrDefault().Folder.GetConnectedServiceFolderType() != MailFolderType.Important))
            {
                return messages;
            }

            // Starting from the original selection keeps it in the result, with found matches
            // appended after it.
            List<MailMessageVM> allMails = new List<MailMessageVM>();
            allMails.AddRange(messages);

            string loadingText = $"Bu E-Posta'lara Ait Tüm Bilgiler Hazırlanıyor";
            if (messages.Count > 1)
                loadingText = $"Bu {messages.Count} E-Postaya Ait Tüm Bilgiler Hazırlanıyor";
            // The using block disposes the object returned by Context.StartNew once all lookups
            // end, including when one throws.
            using (Context.StartNew(window, loadingText))
            {
                foreach (MailMessageVM message in messages)
                {
                    var folder = message.GetOwnerAccountVM().GetAllMailFolders().FirstOrDefault(mf => mf.FolderType == MailFolderType.Sent);
                    if (folder == null)
                        continue;
                    // Matches messages whose subject includes this message's subject and whose
                    // recipients include its email address.
                    MailMessageFilter filter = new MailMessageFilter();
                    filter.SubjectIncludes = message.Subject;
                    filter.ToIncludes = message.EmailAddress;
                    List<MailMessageVM> sents = await folder.GetBasicMailMessagesAsync(filter);
                    if (sents != null)
                    {
                        foreach (MailMessageVM sentMailItem in sents)
                        {
                            // Contains uses the list's equality check to drop duplicates across
                            // messages and folders, so a mail found by several searches is added
                            // once.
                            if (!allMails.Contains(sentMailItem))
                                allMails.Add(sentMailItem);
                        }
                    }

                    // The same subject-and-address search is repeated against the account's Trash
                    // folder.
                    folder = message.GetOwnerAccountVM().GetAllMailFolders().FirstOrDefault(mf => mf.FolderType == MailFolderType.Trash);
                    if (folder == null)
                        continue;
                    filter = new MailMessageFilter();
                    filter.SubjectIncludes = message.Subject;
                    filter.ToIncludes = message.EmailAddress;
                    List<MailMessageVM> deditItems = await folder.GetBasicMailMessagesAsync(filter);
                    if (deditItems != null)
                    {
                        foreach (MailMessageVM deletedMessage in deditItems)
                        {
                            if (!allMails.Contains(deletedMessage))
                                allMails.Add(deletedMessage);
                        }
                    }
                }
            }

            return allMails;
        }

        private static async Task<MailLabelEditWindow> ShowLabelFormAsync(Window window, IEnumerable<MessageBaseVM> messages)
        {
            // The label edit window is created with a null argument and shown modally. Its dialog
            // result is discarded and GetNavigateResult is read instead.
            var window2 = new MailLabelEditWindow(null);
            window.Adapt(window2);
            _ = window2.ShowDialog();
            // Only Cancel returns null; any other navigate result returns the window, and
            // ApplyNewLabel then also requires Success.
            if (window2.GetNavigateResult() == NavigateResult.Cancel)
                return null;

            return window2;
        }
    }
}
