/*
 * Imports contacts from the file at a given path into the contact store, reading rows in batches
 * of 18 and counting each row as a success, a failure or a duplicate. Import gets rows through
 * CollectRows and checks each one against a set of known Pids. That set grows as contacts are
 * inserted, and rows not found in it or in the store are inserted. Cancel sets a flag that Import
 * checks before each batch and each row. Errors, cancellation included, end the run and are stored
 * in ErrorMessage instead of being thrown, so the counters keep the values they had reached.
 */
namespace LanvaNo.Controls.Contacts
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using LanvaNo.Api.Contacts.Manager;
    using LanvaNo.Types.Contacts;

    public class ContactImporter
    {
        private readonly int? groupId;
        private readonly ContactTranslationType translationType;
        private readonly string path;
        /// <summary>
        /// Volatile because Cancel may be called from another thread while Import is running.
        /// </summary>
        private volatile bool isCancel;

        public int TotalContactCount { get; private set; }
        public int SuccessCount { get; private set; }
        public int FailedCount { get; private set; }
        public int DuplicatedCount { get; private set; }
        public string ErrorMessage { get; private set; }

        public ContactImporter(int? groupId, ContactTranslationType translationType, string path)
        {
            this.groupId = groupId;
            this.translationType = translationType;
            this.path = path;
        }

        public void Cancel()
        {
            this.isCancel = true;
        }

        public async Task Import()
        {
            var contactManager = new AppContactManager();

            void ValidatePath()
            {
                if (string.IsNullOrEmpty(this.path))
                {
                    throw new JaldevoException("文件不存在");
                }
            }

            void ValidateNotCancelled()
            {
                if (this.isCancel)
                {
                    throw new JaldevoException("导入已取消");
                }
            }

            async Task ImportBatchWithEmailsAsync(List<(bool, Contact)> batch, HashSet<string> defaultEmails)
            {
                foreach (var (valid, contact) in batch)
                {
                    ValidateNotCancelled();

                    // Counted before the row is classified, so for every handled row
                    // TotalContactCount equals SuccessCount plus FailedCount plus DuplicatedCount.
                    this.TotalContactCount++;
                    if (!valid)
                    {
                        this.FailedCount++;
                        continue;
                    }

                    // The set is checked first, so Pids that are already known or were inserted
                    // earlier in this run skip the store lookup.
                    var status = defaultEmails.Contains(contact.Pid) || await contactManager.ExistsUserAsync(contact.Pid, 0);

                    if (status)
                    {
                        this.DuplicatedCount++;
                        continue;
                    }

                    // IsValidContact returns true when Pid or Name is empty, and such rows are
                    // counted as failed.
                    if (IsValidContact(contact))
                    {
                        this.FailedCount++;
                        continue;
                    }

                    await contactManager.InsertOrUpdateOrgUserAsync(contact, this.groupId, false);

                    // Recording the Pid makes any later row in the file with the same Pid count as
                    // a duplicate.
                    defaultEmails.Add(contact.Pid);
                    this.SuccessCount++;
                }
            }

            List<(bool, Contact)> batch;
            Exception exception;

            try
            {
                ValidatePath();
                ValidateNotCancelled();

                var defaultEmails = await contactManager.GetDefaultEmailAsync();

                using (var rows = ContactHelper.GetContacts(ContactHelper.GetContactHeaderByType(this.translationType, CultureInfo.CurrentCulture), this.path).GetEnumerator())
                {
                    while (true)
                    {
                        (batch, exception) = CollectRows(rows);

                        if (batch.Count > 0)
                        {
                            // Once cancelled, a read error from this batch is thrown in place of
                            // the cancellation error.
                            if (this.isCancel && exception != null)
                            {
                                throw exception;
                            }

                            ValidateNotCancelled();

                            // Rows read before a read error are still imported here, and the error
                            // is rethrown just below.
                            await ImportBatchWithEmailsAsync(batch, defaultEmails);
                        }

                        if (exception != null)
                        {
                            throw exception;
                        }

                        // A short batch means the rows have run out. For example, 40 rows give
                        // batches of 18, 18 and 4, and the loop stops after the 4. With 36 rows,
                        // the loop ends on an empty third batch.
                        if (batch.Count < 18)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrorMessage = ex.GetMessage();
            }
        }

        /// <summary>
        /// Reads up to 18 rows. If the enumerator throws, it returns the rows gathered so far
        /// together with the exception, so those rows are not lost.
        /// </summary>
        private static (List<(bool, Contact)>, Exception) CollectRows(IEnumerator<(bool, Contact, int)> rows)
        {
            var batch = new List<(bool, Contact)>();

            try
            {
                while (batch.Count < 18 && rows.MoveNext())
                {
                    batch.Add((rows.Current.Item1, rows.Current.Item2));
                }

                return (batch, null);
            }
            catch (Exception ex)
            {
                return (batch, ex);
            }
        }

        private static bool IsValidContact(Contact contact)
        {
            if (string.IsNullOrEmpty(contact.Pid))
            {
                return true;
            }

            return string.IsNullOrEmpty(contact.Name);
        }
    }
}
