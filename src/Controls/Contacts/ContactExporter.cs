/*
 * Exports a group's contacts to the file at the given path. It writes them to a temporary file
 * next to the target and moves that file into place only if no contact fails. Export loads the
 * contacts through the repository view model and streams them through a translation-specific
 * exporter, counting successes and collecting failures. It reports every error, cancellation
 * included, in ErrorMessage instead of throwing. Cancel sets a flag that is checked between steps,
 * and any temporary file left behind is deleted in the finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanvaNo.Types.Contacts;

namespace LanvaNo.Controls.Contacts
{
    public class ContactExporter
    {
        private readonly IManagerProvider factory;
        private readonly int? groupId;
        private readonly ContactTranslationType translationType;
        private readonly string path;
        /// <summary>
        /// Marked volatile so that a Cancel call from another thread is seen by the checks in a
        /// running Export.
        /// </summary>
        private volatile bool isCancel;

        public int TotalContactCount { get; private set; }
        public int SuccessCount { get; private set; }
        public int FailedCount { get; private set; }
        public List<Contact> FailedContacts { get; }
        public string ErrorMessage { get; private set; }

        public bool HasSuccess => SuccessCount > 0;

        public ContactExporter(IManagerProvider factory, int? groupId, ContactTranslationType translationType, string path)
        {
            FailedContacts = new List<Contact>();

            this.factory = factory;
            this.groupId = groupId;
            this.translationType = translationType;
            this.path = path;
        }

        public void Cancel()
            => isCancel = true;

        public async Task Export()
        {
            string sourcePath = null;

            try
            {
                try
                {
                    CheckPath();
                    CheckCancel();

                    var contacts = await GetContacts();

                    TotalContactCount = contacts.Count;
                    var successCount = 0;
                    CheckCancel();

                    // The temporary file sits in the target's own directory, so File.Replace and
                    // File.Move act within one volume. For example, "out\list.csv" gives "<full
                    // path of out>\<32 hex digits>.csv".
                    sourcePath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), $"{Guid.NewGuid().ToString("N")}.csv");

                    foreach (var (success, contact) in ExportContacts(sourcePath, contacts))
                    {
                        // Checked after each yielded result, so cancelling stops the export
                        // partway through the contacts.
                        CheckCancel();

                        if (success)
                            successCount++;
                        else
                        {
                            FailedContacts.Add(contact);
                            FailedCount++;
                        }
                    }

                    // A single failure leaves SuccessCount at 0 and the target unchanged. The
                    // finally block then deletes the partial temporary file.
                    if (FailedCount > 0)
                        return;

                    CheckCancel();

                    MoveFile(sourcePath);
                    // Cleared so that the finally block does not delete the file that was just
                    // moved.
                    sourcePath = null;
                    SuccessCount = successCount;
                }
                catch (Exception ex)
                {
                    // Covers a missing path, an empty contact list and cancellation alike, so
                    // callers read this property rather than catching.
                    ErrorMessage = ex.Message;
                }
            }
            finally
            {
                if (sourcePath != null)
                {
                    try
                    {
                        File.Delete(sourcePath);
                    }
                    catch (Exception ex)
                    {
                        // Keeps the first error, since a failed delete must not hide the cause of
                        // the export failure.
                        if (ErrorMessage == null)
                            ErrorMessage = ex.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply the results without the factory's exporter.
        /// </summary>
        protected virtual IEnumerable<ValueTuple<bool, Contact>> ExportContacts(string targetPath, List<Contact> contacts)
        {
            return factory.CreateExporter(translationType)
                .Export(targetPath, contacts);
        }

        private void CheckPath()
        {
            if (string.IsNullOrEmpty(path))
                throw new Exception(nameof(path));
        }

        private async Task<List<Contact>> GetContacts()
        {
            var contacts = await factory.CreateContactRepositoryViewModel()
                .GetContacts(groupId);

            if (contacts.Count() == 0)
                throw new Exception("로드된 개인주소록이 없습니다.");

            return contacts;
        }

        private void CheckCancel()
        {
            if (isCancel)
                throw new Exception("Export canceled!");
        }

        private void MoveFile(string sourcePath)
        {
            // A null backup name makes File.Replace overwrite the existing target without keeping
            // a copy.
            if (File.Exists(path))
                File.Replace(sourcePath, path, null);
            else
                File.Move(sourcePath, path);
        }
    }
}
