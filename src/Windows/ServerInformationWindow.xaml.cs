/*
 * Code-behind for a window that edits server information and shows a communication log. Window and
 * button events go to the view model held in DataContext, which handles saving, checking, clearing
 * and the window lifecycle. A DevExpress grid lists CommunicatorLog entries. When the current row
 * changes, the request and response bytes are shown as UTF-8 previews in two editors, with any
 * error text placed before the response. Either full payload can be written to a temp file and
 * opened in Notepad.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Jaldevo.App.Windows;
using Jaldevo.App.Helpers;
using LanvaNo.ViewModel;

namespace LanvaNo.Windows
{
    public partial class ServerInformationWindow : BaseWindow
    {
        #region //Declare

        /// <summary>
        /// Casts DataContext on every access, so a DataContext of another type makes each use
        /// throw.
        /// </summary>
        private ServerInformationVM ViewModel { get => (ServerInformationVM)DataContext; }

        /// <summary>
        /// Caps previews in bytes, not characters.
        /// </summary>
        private const int MaxVisibleBytes = 2048;

        #endregion

        #region //Constructors

        public ServerInformationWindow()
        {
            InitializeComponent();

            this.Initialize();
        }

        #endregion

        #region //WindowEvents
        private void BaseWindow_ContentRendered(object sender, EventArgs e)
        {
            ViewModel.WindowContentRendered();
        }

        private void BaseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ViewModel.WindowClosing();
        }
        #endregion

        #region //Events

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Save runs before Close, so the view model has stored its data before the Closing
            // handler calls WindowClosing.
            ViewModel.Save();
            Close();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void BtnTest_Click(object sender, RoutedEventArgs e)
        {            
            try
            {
                // Disabling the button while Check is awaited blocks a second concurrent check.
                // The finally block re-enables it even if Check throws.
                btnTest.IsEnabled = false;
                await ViewModel.Check();
            }
            finally
            {
                btnTest.IsEnabled = true;
            }
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Clear();
        }

        private void GLog_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // IsChecked is nullable, so an unset checkbox also counts as off.
            if (cbeAutoScroll.IsChecked != true)
            {
                return;
            }

            if (gLog.VisibleRowCount <= 1)
            {
                return;
            }

            if (gLog.Columns.Any() == false)
            {
                return;
            }
            // Maps the last visible index to a row handle, because under sorting or grouping the
            // two can differ.
            int lastRowHandle = gLog.GetRowHandleByVisibleIndex(gLog.VisibleRowCount - 1);

            gvLog.FocusedRowHandle = lastRowHandle;

            gvLog.ScrollIntoView(lastRowHandle);

            // Clearing first leaves only the last row selected.
            gLog.SelectedItems.Clear();

            gLog.SelectItem(lastRowHandle);
        }

        private void GLog_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            string request = "";
            string response;

            // A null or non-log item clears both editors.
            if (e.NewItem is not CommunicatorLog log)
            { 
                response = "";
            }
            else
            {
                request =  BuildPreview(log.Request);
                response = BuildPreview(log.Response);
                
                if (log.Error.NotBlank())
                {
                    response = log.Error + "\r\n" + response;
                }
            }

            gteRequest.SetLoad(request);
            gteResponse.SetLoad(response);
        }

        private void GvLog_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            if (e.AppearanceDP == TextElement.BackgroundProperty && e.SelectionState != SelectionState.Selected)
            {
                // Only the background of unselected rows is changed, so the selection highlight
                // stays visible.
                bool error = ((gLog.GetCellValue(e.RowHandle, gcError) as string).NotBlank());
                
                if (error)
                {
                    e.ApplyBackgound(Brushes.Red);
                }
                else if ((gLog.GetCellValue(e.RowHandle, gcMethod) as string) == "GET")
                {
                    e.ApplyBackgound(Brushes.LightGray);
                }
                else
                {
                    // Rows that are neither errors nor GET keep their default foreground.
                    return;
                }

                e.ApplyForegound(0 == 0);
            }
        }

        private async void BtnShow_Click(object sender, RoutedEventArgs e)
        {
            if(gLog.CurrentItem is not CommunicatorLog log)
            {
                return;
            }

            // One handler serves both Show buttons, and comparing the sender picks the request or
            // the response payload.
            byte[] data = sender == BtnShowRequest ? log.Request : log.Response;

            if(data.IsNull())
            {
                MessageBoxService.Warning(this, "Gösterilecek bir data bulunamadı");
                return;
            }

            string batchFile = sender == BtnShowRequest ? "Request" : "Response";

            // The Guid keeps repeated opens from overwriting each other's files. The file is
            // written on the thread pool so the UI stays responsive.
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Format("archer_log_{0}_{1}", batchFile, Guid.NewGuid()));

            await Task.Run(() =>
            {
                File.WriteAllBytes(path, data);
            });

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("notepad.exe", path) { UseShellExecute = true });
        }
        #endregion

        #region Other
        /// <summary>
        /// For 5000 bytes this returns the header "------ 5000 Bytes ------" followed by the first
        /// 2048 bytes decoded. A multi-byte character cut at that boundary decodes as a replacement
        /// character.
        /// </summary>
        internal static string BuildPreview(byte[] data)
        {
            if(data == null)
            {
                return "";
            }

            if (data.Length <= MaxVisibleBytes)
            {
                return Encoding.UTF8.GetString(data);
            }
     
            byte[] visiblePart = data.Take(MaxVisibleBytes).ToArray();

            return $"------ {data.Length} Bytes ------\r\n" + Encoding.UTF8.GetString(visiblePart);
        }

        #endregion
    }
}
