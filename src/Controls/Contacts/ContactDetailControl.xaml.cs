using LanvaNo.Types.Contacts;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Contacts
{
    /// <summary>
    /// ContactDetailControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ContactDetailControl : UserControl
    {
        /// <summary>
        /// Builds the control from its XAML; the remarks field teRemark is declared there, not in
        /// this file.
        /// </summary>
        public ContactDetailControl()
        {
            InitializeComponent();
        }
    }

}
