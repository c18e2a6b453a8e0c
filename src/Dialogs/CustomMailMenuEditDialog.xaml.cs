/*
 * Edits a CustomMailMenu bound as the DataContext: a display name, a program path chosen with a
 * file picker, and arguments. OK closes the dialog only when the name is non-blank and the program
 * path names an existing file. The caller reads Result, which is the bound object.
 */
using System.IO;
using System.Windows;
using Jaldevo.App.Windows;
using LanvaNo.Types.Option;

namespace LanvaNo.Dialogs
{
    /// <summary>
    /// CustomMailMenuEditDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CustomMailMenuEditDialog : BaseWindow
    {
        public CustomMailMenu Result
        {
            get
            {
                return this.DataContext as CustomMailMenu;
            }
        }

        public CustomMailMenuEditDialog(Window owner, string title, CustomMailMenu menu = null)
        {
            this.InitializeComponent();

            this.Owner = owner;
            this.Title = title;
            // A new menu starts with Arguments set to "{0}"; an existing menu is edited in place.
            this.DataContext = menu != null ? menu : new CustomMailMenu() { Arguments = "{0}" };
        }

        /// <summary>
        /// Focus is set after the content renders, so the name box actually receives it.
        /// </summary>
        private void BaseWindow_ContentRendered(object sender, System.EventArgs e)
        {
            this.TeName.Focus();
        }

        private void BtnSelectProgramPath_Click(object sender, RoutedEventArgs e)
        {
            // Uses the WinForms file picker, which is disposed by the using block once the path is
            // copied into the bound object.
            using (var dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.Multiselect = false;
                dialog.Filter = Multilingual.GetMLACode("cm_All_Files");

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ((CustomMailMenu)this.DataContext).ProgramPath = dialog.FileName;
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // File.Exists returns false for a null, empty or missing path, so any of these blocks
            // OK.
            if (string.IsNullOrWhiteSpace(this.TeName.Text) == true || File.Exists(((CustomMailMenu)this.DataContext).ProgramPath) == false)
            {
                if (string.IsNullOrWhiteSpace(this.TeName.Text) == true)
                {
                    this.TeName.Focus();
                    this.TeName.ErrorText = Multilingual.GetMLACode("mc_Enter_assignment");
                }
                else
                {
                    this.TeName.ErrorText = null;
                }

                // The path is checked after the name, so when both are invalid the focus lands on
                // the path box.
                if (File.Exists(((CustomMailMenu)this.DataContext).ProgramPath) == false)
                {
                    this.BeProgramPath.Focus();
                    this.BeProgramPath.ErrorText = Multilingual.GetMLACode("mc_Enter_assignment");
                }
                else
                {
                    this.BeProgramPath.ErrorText = null;
                }
            }
            else
            {
                this.DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
