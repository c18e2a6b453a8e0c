/*
 * Window showing the signed-in user's details, bound to the SignInVM the caller supplies. Sign-out
 * is handed back to the owner through the dialog result, while the account button asks the API
 * service for an address and opens it in the default browser.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using DevExpress.Xpf.Grid;
using Jaldevo.App.Windows;
using Jaldevo.App.Service;
using LanvaNo.ViewModel;

namespace LanvaNo.Windows
{
	/// <summary>
	/// UserInformationWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class UserInformationWindow : BaseWindow
	{
		private SignInVM ViewModel => (SignInVM)DataContext;

		public UserInformationWindow(SignInVM signInVM, WindowPosition windowPosition)
		{
			this.InitializeComponent();
			this.SetWindowPosition(windowPosition);

			this.DataContext = signInVM;
        }
		private void SbSignOut_Click(object sender, RoutedEventArgs e)
		{
			// The owner signs out when the dialog answers true.
			DialogResult = true;
		}

		private async void BtnMyAccount_Click(object sender, RoutedEventArgs e)
        {
            string result = await ApiService.Instance.GetMemberInfo();
            // Anything that is not an absolute http or https URI, such as an empty result or a
            // file path, is ignored.
            if (Uri.TryCreate(result, UriKind.Absolute, out Uri accountUri)
                && (accountUri.Scheme == Uri.UriSchemeHttps || accountUri.Scheme == Uri.UriSchemeHttp))
            {
                Process.Start(new ProcessStartInfo(accountUri.AbsoluteUri) { UseShellExecute = true });
            }
        }
    }
}
