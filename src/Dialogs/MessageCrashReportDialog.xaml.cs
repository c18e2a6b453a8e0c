/*
 * Shows a modal crash-report window for one exception and lets the user send it or export it to a
 * text file. ShowReport must be called first. It fills the read-only fields from the exception and
 * the application, writes the stack trace to a temporary file, and remembers the active window
 * before the dialog opens. After the dialog renders, that remembered window is captured and
 * previewed. Send and Export both build the report from the current fields through BuildReport.
 * Only a send that does not throw deletes the temporary stack file and closes the dialog with a
 * true result.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Jaldevo.App.Dialogs;
using Jaldevo.App.Windows;
using LanvaNo.Core;
using LanvaNo.ViewModel.Mail;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace LanvaNo.Dialogs
{
    public partial class MessageCrashReportDialog : BaseWindow
    {
        #region PRIVATED VARIABLES
        /// <summary>
        /// Set only in ShowReport, so BuildReport and WriteExceptionStackFile depend on ShowReport
        /// having run first.
        /// </summary>
        Exception exception;
        DateTime reportTime;
        string attachFilePath;
        string exceptionStackFilePath;
        /// <summary>
        /// Null when no other window was active, in which case CaptureScreen takes no screenshot.
        /// </summary>
        Window activeWindow;
        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Stays null until CaptureScreen finishes, and BuildReport attaches nothing while it is
        /// null.
        /// </summary>
        public byte[] ScreenShot { get; private set; }
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageCrashReportDialog"/> class.
        /// </summary>
        public MessageCrashReportDialog() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs once the dialog has rendered, so the capture uses the window that ShowReport picked
        /// before the dialog appeared.
        /// </summary>
        private async void WCrashReport_ContentRendered(object sender, EventArgs e)
        {
            await CaptureScreen();
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Returns the ShowDialog result: true after a successful send, false from Cancel.
        /// </summary>
        public bool? ShowReport(Exception exception, string attachFilePath = null)
        {
            this.exception = exception;
            this.reportTime = DateTime.Now;

            this.teMessage.SetValue(exception?.Message);
            this.teAppName.SetValue(MessageUtils.GetApplicationName());
            this.teVersion.SetValue(MessageUtils.GetVersion());
            // Formats as day.month.year with 24-hour time.
            this.teTime.SetValue(String.Format("{0:dd.MM.yyyy HH:mm:ss}", reportTime, reportTime));
            this.teEmailAddress.SetValue(GetEmailAddress());
            this.teExceptionType.SetValue(exception?.GetType()?.Name);
            this.teExceptionMessage.SetValue(exception?.Message);
            this.teExceptionSource.SetValue(exception?.Source?.Trim());
            this.teStackTrace.SetValue(exception?.StackTrace);
            this.beAttachFile.SetValue(attachFilePath);

            this.attachFilePath = attachFilePath;

            // Kept so that a successful send can delete the file. It is null if writing failed.
            exceptionStackFilePath = WriteExceptionStackFile();

            this.activeWindow = Application.Current.Windows.OfType<Window>().Where(w => !(w is MessageCrashReportDialog))
                                      .FirstOrDefault(item => item.IsActive);

            return this.ShowDialog();
        }

        /// <summary>
        /// Any failure while looking up the default mail account is swallowed and yields null,
        /// which leaves the address field empty for the user to type.
        /// </summary>
        private string GetEmailAddress()
        {
            try
            {
                var account = MessageClientVM.GetDefaultMailAccount(this).FirstOrDefault();

                return account?.AccountEmailAddress.Address;
            }
            catch
            {
                return null;
            }
        }

        private string WriteExceptionStackFile()
        {
            try
            {
                // The fixed file name means each report overwrites the previous stack file in the
                // temporary folder.
                string exceptionStackFilePath = Path.Combine(quUtils.AppGetTemporaryFolder(), "CrashStack.txt");

                // A null exception throws here and is caught, so the method returns null.
                File.WriteAllText(exceptionStackFilePath, this.exception.StackTrace);

                return exceptionStackFilePath;
            }
            catch
            {
                return null;
            }
        }

        private void DeleteExceptionStackFile()
        {
            try
            {
                // Skips deletion when no file was written, and any error during deletion is
                // ignored.
                bool success = !String.IsNullOrEmpty(exceptionStackFilePath) && File.Exists(exceptionStackFilePath);
                if (success)
                {
                    File.Delete(exceptionStackFilePath);
                }
            }
            catch
            {
            }
        }

        private async void Send_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;

            // The splash-screen flag also works as a busy guard: clicks made while a send is
            // running do nothing.
            if (this.ldLoading.GetValue<bool?>(LoadingDecorator.IsSplashScreenShownProperty) != true)
            {
                this.ldLoading.SetValue(LoadingDecorator.IsSplashScreenShownProperty, true);

                try
                {
                    await this.BuildReport().SendAsync();

                    // Reached only when SendAsync completes without throwing. On failure the stack
                    // file stays on disk.
                    DeleteExceptionStackFile();

                    success = true;
                }
                catch (Exception ex)
                {
                    ErrorLog.Logger.Error(ex, "crash report fail");
                }
                finally
                {
                    // Hides the loading overlay whether or not sending threw.
                    this.ldLoading.SetValue(LoadingDecorator.IsSplashScreenShownProperty, false);
                }

                // The window may have closed during the await, so the alert and result are applied
                // only while it is still loaded.
                if (this.IsLoaded)
                {
                    if (success == true)
                    {
                        Alert.MessageAlert.ShowMessage("Message_CrashReportSendSuccess".T(), this, MessageDialogType.Success);
                        // Setting DialogResult closes the modal dialog, so ShowReport returns
                        // true.
                        this.DialogResult = true;
                    }
                    else
                    {
                        Alert.MessageAlert.ShowMessage("Message_CrashReportSendFail".T(), this, MessageDialogType.Error);
                    }
                }
            }
        }

        private CrashReport BuildReport()
        {
            CrashReport reportMessage = new CrashReport
            {
                CrashException = exception,
                CrashReportTime = reportTime,
                UserMailAddress = teEmailAddress.GetValue<string>(),
                UserDescription = teUserDescription.GetValue<string>()
            };

            // The screenshot is attached only when one was captured and the checkbox is checked.
            if (this.ScreenShot != null)
            {
                if (cbSendScreenShot.GetValue<bool?>() == true)
                {
                    reportMessage.AddAttachment(MessageContainer.REPORTSCREENSHOT, this.ScreenShot);
                }
            }

            // File.Exists is false for a null or empty path, so a cleared attachment is skipped.
            // The file is read fully into memory at build time.
            if (File.Exists(attachFilePath))
            {
                reportMessage.AddAttachment(Path.GetFileName(attachFilePath), File.ReadAllBytes(attachFilePath));
            }

            return reportMessage;
        }

        private async Task CaptureScreen()
        {
            if (this.activeWindow != null)
            {
                var image = await ScreenUtil.TakeWindowScreenshotAsync(this.activeWindow, true);

                this.ScreenShot = image;

                var bitmap = new BitmapImage();

                using (MemoryStream stream = new MemoryStream(this.ScreenShot))
                {
                    bitmap.BeginInit();
                    // OnLoad decodes the bytes during EndInit, so the stream can be disposed right
                    // after.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                }

                this.imgScreenShot.Source = bitmap;
            }
        }

        private void BtnAttachFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();

            // Choosing a file replaces the previous one, so at most one user file goes with the
            // report.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.attachFilePath = openFileDialog.FileName;
                this.beAttachFile.SetValue(this.attachFilePath);
            }
        }

        private void BtnAttachFileClear_Click(object sender, RoutedEventArgs e)
        {
            // An empty path makes BuildReport skip the attachment.
            this.attachFilePath = string.Empty;
            this.beAttachFile.SetValue(string.Empty);
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // Builds the same report a send would, including attachments, but writes only its text
            // content.
            string content = this.BuildReport().GetContent();
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            string filename = Path.Combine(folderPath, "CrashReport.txt");

            // Writes to CrashReport.txt in Documents, overwriting any earlier export.
            File.WriteAllText(filename, content);

            // The "/select," argument followed by the quoted path makes Explorer open the folder
            // with the file highlighted.
            Process.Start(new ProcessStartInfo("explorer.exe", string.Join(" ", "/select,", "\"" + filename + "\"")) { UseShellExecute = true });
        }

        private void WCrashReport_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.CloseWindow();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false and leaves the temporary stack file in place.
            this.DialogResult = false;
        }
        #endregion
    }
}
