/*
 * Holds the contact that the detail control shows, makes it the data context, and copies its
 * remark into the remark editor each time it is set.
 */
using LanvaNo.Types.Contacts;

namespace LanvaNo.Controls.Contacts
{
    public partial class ContactDetailControl
    {
        private Contact contact;

        /// <summary>The contact shown; the control shows its remark.</summary>
        public Contact Contact
        {
            get => contact;
            set
            {
                contact = value;
                DataContext = value;
                // A null contact clears the remark editor.
                teRemark.EditValue = value?.Remark;
            }
        }
    }
}
