/*
 * Supplies the main window's lazily built tab contents, its taskbar overlay and its program-update
 * flow. Taskbar handlers watch the mail and project view models and recompute one overlay icon
 * from their HasNew flags and the visible mode of mailControl. The update path sorts and downloads
 * updaterDownloadedFiles on a long-running task, then hands the first .exe among them to the
 * updater and shuts the application down. Init and Finalize methods come in pairs that add and
 * remove the same event handlers.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Office;
using Microsoft.Win32;
using Jaldevo.App.Web.Helper;
using Jaldevo.App.Web.ViewModels.Navigation;
using Jaldevo.App.Web.ViewModels;
using Jaldevo.App.Windows;
using Jaldevo.App.Windows.Log;
using Jaldevo.App.Widgets;
using Jaldevo.Core;
using LanvaNo.Controls.Mail;
using LanvaNo.Controls.Schedule;
using LanvaNo.Controls.Vessel;
using LanvaNo.Mviewmnet.Message;
using LanvaNo.Mviewmnet;
using LanvaNo.MviewmnetProjectMessage;
using LanvaNo.MviewmnetProjectMessage.Message;
using LanvaNo.MviewmnetProjectMessage.Project;
using LanvaNo.Windows.Update;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using Point = System.Drawing.Point;


namespace LanvaNo.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// With ensureInstance false, this returns null until a schedule control exists; it also
        /// returns null if the tab holds content of another type.
        /// </summary>
        private ScheduleManagerControl GetScheduleControl(bool ensureInstance = true)
        {
            if (this.TiSchedule.Content == null && ensureInstance)
            {
                // Creation goes through the window's Dispatcher, so the control is built on the UI
                // thread.
                this.Dispatcher.InvokeWDoNothing(() =>
                {
                    var control = new ScheduleManagerControl();
                    control.SetDataContext(this.mailControl);
                    this.TiSchedule.Content = control;
                });
            }

            return this.TiSchedule.Content as ScheduleManagerControl;
        }

        private void StopStatisticsTimer()
        {
            // The as-cast turns a null timer or one of another type into a no-op.
            var timer = statisticsTimer as System.Windows.Threading.DispatcherTimer;
            if (timer == null)
            {
                return;
            }

            timer.Stop();
        }



        #region taskbar

        /// <summary>
        /// FinalizeTaskBar removes these same handlers; without it the view models keep referencing
        /// this window.
        /// </summary>
        private void InitializeTaskBar()
        {
            this.MailVM.PropertyChanged += OnMailVMPropertyChanged;
            this.ProjectVM.PropertyChanged += OnProjectVMPropertyChanged;
        }

        private void FinalizeTaskBar()
        {
            this.MailVM.PropertyChanged -= OnMailVMPropertyChanged;
            this.ProjectVM.PropertyChanged -= OnProjectVMPropertyChanged;
        }

        private void OnMailVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MviewmMailnetViewModelBase.IsEditMode))
            {
                this.UpdateTaskBarOverlay();
            }
        }

        private void OnProjectVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MviewmProjectMessengerViewModelBase.EnableAlarm))
            {
                this.UpdateTaskBarOverlay();
            }
        }

        /// <summary>
        /// The flag is cleared only for the section now visible; other modes leave both flags and
        /// just refresh the overlay.
        /// </summary>
        private void UpdateHasNewFlagsByMailControlVisibleMode()
        {
            if (mailControl.VisibleMode == VisibleMode.Mail)
            {
                this.MailVM.HasNew = false;
            }
            else if (mailControl.VisibleMode == VisibleMode.Project)
            {
                this.ProjectVM.HasNew = false;
            }

            this.UpdateTaskBarOverlay();
        }

        /// <summary>
        /// Mail wins over project: with both HasNew true and the project view visible, the mail
        /// image is shown; with the mail view visible, only a new project flag shows its image.
        /// </summary>
        private void UpdateTaskBarOverlay()
        {
            if (this.MailVM.HasNew && mailControl.VisibleMode != VisibleMode.Mail)
            {
                this.TaskBarItemMain.Overlay = this.Resources["MailImage"] as ImageSource;
            }
            else if (this.ProjectVM.HasNew && mailControl.VisibleMode != VisibleMode.Project)
            {
                this.TaskBarItemMain.Overlay = this.Resources["ProjectImage"] as ImageSource;
            }
            else
            {
                this.TaskBarItemMain.Overlay = null;
            }
        }

        #endregion


        #region update
        private void InitUpdater()
        {
            // Only a boxed bool true subscribes the handlers; a missing value or a string such as
            // "true" leaves them unattached.
            var _mockUpdate = Utility.GetSettingConfigValue("MockUpdate");

            if (_mockUpdate is bool && (bool)_mockUpdate)
            {
                this.MediatorClient.OnCommunicatorErrorByThread += McsCommunicatorManager_OnCommunicatorErrorByThread;
                updater.Occured += UpdateListener_Occured;
            }
        }

        private void FinalizeUpdater()
        {
            // Removing a handler that was never added has no effect, so this runs safely whichever
            // way the setting went.
            this.MediatorClient.OnCommunicatorErrorByThread -= McsCommunicatorManager_OnCommunicatorErrorByThread;
            updater.Occured -= UpdateListener_Occured;
        }


        private async void McsCommunicatorManager_OnCommunicatorErrorByThread(object sender, (int ErrorCode, string ErrorMessage) e)
        {
            // Only error code 2 raises the popup; every other code is ignored here.
            if (e.ErrorCode == 2)
            {
                await this.ShowErrorMessagePopup("브리지 서버에 연결할 수 없습니다.");
            }
        }


        private async void UpdateListener_Occured(object sender, EventArgs e)
        {
            // The window is put back in the taskbar before the update starts.
            this.ShowInTaskbar = true;

            await UpdateAsync();
        }

        private async void SbUpdate_Click(object sender, RoutedEventArgs e)
        {
            await UpdateAsync();
        }

        /// <summary>
        /// 파일 다운 배열에 담아서 다운로드하기.
        /// 만약 실패할 시 pass
        /// </summary>
        async Task<bool> DownloadUpdateFiles()
        {
            try
            {
                // The list is replaced by a copy ordered by the key UpdateInfo.FileNameCamparer
                // gives each file name, so downloads follow that key and UpdateProgram later reads
                // this sorted list.
                updaterDownloadedFiles = updaterDownloadedFiles.OrderBy(file => UpdateInfo.FileNameCamparer(Path.GetFileName(file.LocalFilePath))).ToList();
                // Any exception from DownloadFilesSync surfaces at the await and is turned into
                // false.
                await Task.Factory.StartNew(() => updater.DownloadFilesSync(updaterDownloadedFiles), TaskCreationOptions.LongRunning);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 메시지 패치 파일 존재 여부 확인
        /// 업데이트 해야할 buildversion 값 보다 낮은 값이 존재 할 경우 업그레이드를 지원안함
        /// </summary>
        bool CheckBlockedVersion()
        {
            var blockedVersion = updater.GetBlockedVersion();
            // A blank blocked version blocks nothing; otherwise any current version at or below it
            // is blocked.
            if (string.IsNullOrWhiteSpace(blockedVersion) == false && ApplicationInformation.Instance.Version <= blockedVersion)
            {
                // Shutdown sits in finally, so it is requested whether the popup is confirmed,
                // dismissed or throws, and true is still returned afterwards.
                try
                {
                    var text = string.Format(Properties.Resources.POPUP_CONTENT_OLD_VERSION_2, "https://www.vendor.example/\ud55c\uAD6D\uC5B4");

                    // The notice page opens only when the popup returns a non-null result.
                    if (this.ShowConfirmMessagePopup(Properties.Resources.POPUP_TITLE_OLD_VERSION, text, Properties.Resources.POPUP_BUTTON_OPEN_NOTICE) != null)
                    {
                        OpenUrlsUsingPath("https://www.vendor.example/\ud55c\uAD6D\uC5B4/channel/vir_Board.php?bcode=notice&SPage=1&Seq=1150");
                    }
                }
                finally
                {
                    //종료
                    System.Windows.Application.Current.Shutdown();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// 파일 다운로드 하고, 업데이트 창 호출 함.
        /// </summary>
        void UpdateProgram()
        {
            // The busy message is not hidden here, so it stays up if the update procedure returns
            // false.
            this.BusyIndicator.ShowBusyMessage();

            try
            {
                // ToLower makes the match case-insensitive, so "Setup.EXE" counts; the first match
                // in the sorted list is used.
                var updateBinary = updaterDownloadedFiles.FirstOrDefault(file => Path.GetExtension(file.LocalFilePath).ToLower() == ".exe");

                // Without an update binary the application shuts down at once; with one, it shuts
                // down only when ExecuteUpdateProcedure returns true.
                if (updateBinary != null)
                {
                    // The window's startup location is passed to the updater as an int.
                    if (updater.ExecuteUpdateProcedure(updateBinary, this.WindowStartupLocation.ToInt32()) == true)
                    {
                        //업그레이드 프로그램 실행
                        //종료처리(단순 수행)
                        Bootstrapper.ShutdownNotSave();
                    }
                }
                else
                {
                    //종료처리(단순 수행)
                    Bootstrapper.ShutdownNotSave();
                }
            }
            catch (Exception e)
            {
                // Failures from the lookup or from launching the updater are logged and reported
                // instead of propagating.
                Logger.Error(Properties.Resources.LOG_FAIL_UPDATE_EXECUTE, e, string.Empty, Jaldevo.App.Windows.Log.Logger.AppEvents.AccessProgram);
                this.ShowErrorMessagePopup(Properties.Resources.POPUP_CONTENT_FAIL_UPDATE_EXECUTE);
            }
        }

        #endregion

        #region scheduleManager
        /// <summary>
        /// Same lazy pattern as the schedule tab, except the vessel view model is attached before
        /// the data context is set from mailControl.
        /// </summary>
        private VesselControl GetVesselControl(bool ensureInstance = true)
        {
            if (this.TiVesselManager.Content == null && ensureInstance)
            {
                this.Dispatcher.InvokeWDoNothing(() =>
                {
                    var control = new VesselControl();
                    control.VesselViewModel = this.EnsureVesselViewModel();
                    control.SetDataContext(this.mailControl);
                    this.TiVesselManager.Content = control;
                });
            }

            return this.TiVesselManager.Content as VesselControl;
        }
        #endregion
    }
}
