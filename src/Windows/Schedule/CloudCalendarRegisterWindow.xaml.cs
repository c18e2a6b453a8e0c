using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using Microsoft.Web.WebView2.Core;
using Jaldevo.App.Windows;
using LanvaNo.Types.Schedule;
using LanvaNo.ViewModel.Schedule;

namespace LanvaNo.Windows.Schedule
{
	/// <summary>
	/// 클라우드 달력 등록 창
	/// </summary>
	public partial class CloudCalendarRegisterWindow : BaseWindow
	{
		/// <summary>
		/// 클라우드 달력 등록 뷰모델
		/// </summary>
		private readonly ScheduleGroupRegisterVM viewModel;

		/// <summary>
		/// 취소 토큰
		/// </summary>
		private readonly CancellationTokenSource authorizationCancellation = new();
		
		/// <summary>
		/// 웹 브라우저 로딩 여부
		/// </summary>
		private bool isLoadedWebBrowser = false;

		/// <summary>
		/// 생성자
		/// </summary>
		public CloudCalendarRegisterWindow()
		{
			this.InitializeComponent();

			// The view model is created by the XAML DataContext, so it is only available after
			// InitializeComponent.
			this.viewModel = (ScheduleGroupRegisterVM)this.DataContext;
		}

		/// <summary>
		/// 창 로딩 이벤트
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void BaseWindow_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!this.isLoadedWebBrowser)
				{
					try
					{
						// The browser core must be ready before the Google tab is used; if it
						// fails the flag stays false and the error is shown through
						// ExceptionDispatchBehavior.
						await this.oauthWebBrowser.EnsureCoreWebView2Async();

						this.isLoadedWebBrowser = true;
					}
					catch
					{
						this.isLoadedWebBrowser = false;

						throw;
					}
				}
			}
			catch (Exception exception)
			{
				this.ExceptionDispatchBehavior(exception);
			}
		}
		
		/// <summary>
		/// 창 크기 변경 이벤트
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BaseWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.InvalidateVisual();
		}
		
		/// <summary>
		/// Google 버튼 클릭 이벤트
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Gmail_Click(object sender, RoutedEventArgs e)
		{
			// MoveToGmail catches only cancellation, so any other sign-in or save error is shown
			// here through ExceptionDispatchBehavior.
			try
			{
				await this.MoveToGmail();
			}
			catch (Exception exception)
			{
				this.ExceptionDispatchBehavior(exception);
			}
		}
		
		/// <summary>
		/// Gmail 과의 연결 화면으로 이동
		/// </summary>
		/// <returns></returns>
		private async Task MoveToGmail()
		{
			try
			{
				// 탭 변경
				TabControl.ChangeSelectedItem(this.TiOauth);

				// 계정 인증
				await this.viewModel.TreyNewLoginHostAccount(ScheduleGroupType.Gmail, null, null, this.authorizationCancellation.Token);

				await this.CompleteRegistration();
			}
			catch (OperationCanceledException)
			{
				// Cancellation comes only from the Closed handler, so a cancel seen here means the
				// window is already closing and calling Close again is skipped; any other
				// cancellation from sign-in closes the dialog.
				if (!this.authorizationCancellation.IsCancellationRequested)
				{
					// 취소 요청에 의한 예외가 아닐시에만 닫기
					this.Close();
				}
			}
		}

		/// <summary>
		/// Outlook 버튼 클릭 이벤트
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Outlook_Click(object sender, RoutedEventArgs e)
		{
			this.MoveToOutlook();
		}

		/// <summary>
		/// Outlook 과의 연결 화면으로 이동
		/// </summary>
		private void MoveToOutlook()
		{
			// 탭 변경
			TabControl.ChangeSelectedItem(this.TiOutlook);

			// Email Focus
			this.teOutlookEmail.Text = null;
			this.FocusToEditor(this.teOutlookEmail);
		}

		/// <summary>
		/// Outlook 계정 연결 버튼
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void BtnOutlookOk_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The login message is shown while signing in; CompleteRegistration then switches
				// it to the save message.
				this.loadingDecorator.SplashScreenDataContext = Constant.Login.LoginMessage;
				this.loadingDecorator.IsSplashScreenShown = true;

				try
				{
					// Outlook passes the email only, with no password and no cancellation token,
					// so closing the window does not stop this call.
					await this.viewModel.TreyNewLoginHostAccount(ScheduleGroupType.OutLook, this.teOutlookEmail.GetValue<string>(), null);

					await this.CompleteRegistration();
				}
				finally
				{
					if (this.loadingDecorator.IsSplashScreenShown == true)
					{
						this.loadingDecorator.IsSplashScreenShown = false;
					}
				}
			}
			catch (Exception exception)
			{
				this.ExceptionDispatchBehavior(exception);
			}
		}

		/// <summary>
		/// iCloud 버튼 클릭 이벤트
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ICloud_Click(object sender, RoutedEventArgs e)
		{
			this.MoveToICloud();
		}

		/// <summary>
		/// iCloud 계정 연결 버튼
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void BtnICloudOk_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.loadingDecorator.SplashScreenDataContext = Constant.Login.LoginMessage;
				this.loadingDecorator.IsSplashScreenShown = true;

				try
				{
					await this.viewModel.TreyNewLoginHostAccount(ScheduleGroupType.ICloud, this.teICloudEmail.GetValue<string>(), this.teICloudPassword.GetValue<string>());

					await this.CompleteRegistration();
				}
				finally
				{
					if (this.loadingDecorator.IsSplashScreenShown == true)
					{
						this.loadingDecorator.IsSplashScreenShown = false;
					}
				}
			}
			catch (Exception exception)
			{
				this.ExceptionDispatchBehavior(exception);
			}
		}

		/// <summary>
		/// iCloud 앱 비밀번호 도움말
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ICloudHelp_Click(object sender, RoutedEventArgs e)
		{
			// Opens the help page explaining how to create an iCloud app password, which the
			// password field expects.
			ProcessManager.OpenURL("https://support.apple.com/ko-kr/102654");
		}

		/// <summary>
		/// iCloud 와의 연결 화면으로 이동
		/// </summary>
		private void MoveToICloud()
		{
			// 탭 변경
			TabControl.ChangeSelectedItem(this.TiICloud);

			// Email Focus
			this.teICloudEmail.Text = null;
			this.FocusToEditor(this.teICloudEmail);
		}

		/// <summary>
		/// 계정 연결 완료
		/// </summary>
		private async Task CompleteRegistration()
		{
			this.loadingDecorator.SplashScreenDataContext = Constant.Schedule.GroupRegisterCompleteMessage;
			this.loadingDecorator.IsSplashScreenShown = true;

			try
			{
				// 탭 변경
				TabControl.ChangeSelectedItem(this.TiLoading);

				// 저장
				if (await this.viewModel.NewLoginHostAccountSave())
				{
					// 닫기
					this.DialogResult = true;
				}
				else
				{
					// The tabs are hidden before the message box so the empty loading tab is not
					// shown behind it; setting DialogResult to false then closes the window.
					TabControl.Visibility = Visibility.Hidden;

					MessageBox.Show(this, Application.Current.TryFindResource(CommonValueKeyIndex.Common.Warning) as string);
					// The indicator is cleared before DialogResult so the Closing handler goes
					// through CloseWindow on the failure path.
					this.loadingDecorator.IsSplashScreenShown = false;

					this.DialogResult = false;
				}
			}
			finally
			{
				// Runs even when the save throws, so the indicator never stays up over a failed
				// save; the caller's own finally only clears it if it is still set.
				this.loadingDecorator.IsSplashScreenShown = false;
			}
		}

		/// <summary>
		/// Editor Key Down 이벤트
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Editor_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				if (sender is ComboBoxEdit combobox)
				{
					if (combobox.IsPopupOpen)
					{
						combobox.ClosePopup();
						// Return only closes an open combo popup and is not passed on, so it does
						// not also move focus.
						e.SetIsHandledTrue();
					}
				}
				else
				{
					// Return in the Outlook email field jumps straight to its OK button, since
					// that tab has no other editor.
					if (sender == this.teOutlookEmail)
					{
						this.btnOutlookOk.Focus();
					}
					else
					{
						// 다음 UIElement 이동
						this.FocusToNext(sender);
					}

					e.SetIsHandledTrue();
				}
			}
		}

		/// <summary>
		/// 편집기 포커싱
		/// </summary>
		/// <param name="editor">포커스 이동할 편집기</param>
		private void FocusToEditor(BaseEdit editor)
		{
			// Focus is deferred to Loaded priority so the editor on the newly selected tab is laid
			// out before it takes focus.
			this.Dispatcher.InvokeAsync(() => editor.Focus(), System.Windows.Threading.DispatcherPriority.Loaded);
		}

		/// <summary>
		/// 다음 UIElement 이동
		/// </summary>
		/// <param name="element"></param>
		private void FocusToNext(object element)
		{
			if (element is BaseEdit editor)
			{
				editor.MoveFocus(new(FocusNavigationDirection.Next));
			}
		}

		/// <summary>
		/// 콤보 박스 팝업 종료
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ComboBoxEdit_PopupClosed(object sender, DevExpress.Xpf.Editors.ClosePopupEventArgs e)
		{
			// Focus 변경
			this.FocusToNext(sender);

			e.SetIsHandledTrue();
		}
		
		/// <summary>
		/// 창 닫힘 이벤트
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BaseWindow_Closed(object sender, EventArgs e)
		{
			// Cancelling here ends a pending Google sign-in, which then lands in the
			// OperationCanceledException handler of MoveToGmail with the token already cancelled.
			this.authorizationCancellation.Cancel();
			this.oauthWebBrowser.Dispose();
		}

		/// <summary>
		/// 창 닫기 이벤트
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BaseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// While the busy indicator is shown, the close goes ahead without asking CloseWindow,
			// so a DialogResult set during save is never vetoed by a confirmation.
			if (this.loadingDecorator.IsSplashScreenShown is not true)
			{
				if (this.CloseWindow(this) is not true)
				{
					e.SetIsCancelTrue();
				}
			}
		}
	}
}
