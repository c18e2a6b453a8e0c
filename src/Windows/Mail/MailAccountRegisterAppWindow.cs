/*
 * Hosts web content in a window that stays hidden until the page reports its size, and carries out
 * window commands sent back from that page. ContentUrl builds the page address from a parameter
 * chosen by the current user's license check plus an optional mode. The first size change while
 * the first display is still pending calls DisplayWindow, which stops the initial-display timeout,
 * shows the window and completes FirstDisplay; closing the window cancels it instead.
 * RunWindowMethod runs the resize, message and close commands on the UI dispatcher at
 * ApplicationIdle priority.
 */
using DevExpress.Xpf.Core;
using Jaldevo.App.Dialogs;
using Jaldevo.App.Messages;
using Jaldevo.App.Web;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// Base class for the mail account registration windows
    /// </summary>
    public abstract partial class MailAccountRegisterAppWindow : ApiWindowBase
    {
        private class ResizeWindowRequestObj
        {
            public double Width { get; set; }
            public double Height { get; set; }
        }

        private class ShowMessageRequestObj
        {
            public string Message { get; set; }
            public MessageDialogType MessageType { get; set; }
        }

        /* windows metods & info */
        protected Task FirstDisplay => firstDisplay.Task;

        /* overloads */
        protected override string ContentUrl
        {
            get
            {
                // The first parameter's value is one of two resource strings, picked by whether
                // the current user's license passes the BoolChecker test.
                var pars = new Dictionary<string, string> { { StringResourceLoader.GetString(18698), BoolChecker.IsTrue(LicenseInfoProvider.GetLicense(CurrentUserProvider.GetCurrentUser())) ? StringResourceLoader.GetString(20214) : StringResourceLoader.GetString(20208) } };
                // The mode parameter is added only when mode is non-null, so the URL leaves it out
                // otherwise.
                if (mode != null)
                    pars.Add(StringResourceLoader.GetString(20203), mode);

                var pathParams = UrlBuilder.Build(ContextFactory.Create(), StringResourceLoader.GetString(20158), ControllerName.Of(this), pars);
                return UrlResolver.Resolve(StringResourceLoader.GetString(20085), pathParams);
            }
        }

        /* overrides */
        protected override void OnContentRendered(EventArgs e)
        {
            // The timeout only runs while the first display is still pending; once the window has
            // been shown, later renders do not restart it.
            if (!firstDisplay.Task.IsCompleted)
                initialDisplayTimeout.Start();
            base.OnContentRendered(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            initialDisplayTimeout.Stop();
            // Cancelling lets anything awaiting FirstDisplay finish when the window closes before
            // it was ever shown; TrySetCanceled has no effect if the task already completed.
            firstDisplay.TrySetCanceled();
            base.OnClosed(e);
        }

        /* window display metods */
        private void DisplayWindow()
        {
            // This guard makes the method act once, however many size changes arrive.
            if (firstDisplay.Task.IsCompleted)
                return;

            initialDisplayTimeout.Stop();
            // Forcing a layout pass before Show lets the window appear at its measured size.
            UpdateLayout();
            Show();
            firstDisplay.TrySetResult(true);
        }

        private void CenterWindow()
        {
            var window = Owner;
            if (window == null)
            {
                // Center screen
                var bounds = SystemParameters.WorkArea;
                // For example, a 1920-wide work area starting at 0 and an 800-wide window give
                // Left = 0 + (1920 - 800) / 2 = 560.
                Left = bounds.Left + (bounds.Width - ActualWidth) / 2;
                Top = bounds.Top + (bounds.Height - ActualHeight) / 2;
            }
            else
            {
                // Center parent window
                this.CenterToOwner();
            }
        }

        /* methods - http interface */
        protected Task<ApiResult> RunWindowMethod(ApiParams param)
        {
            var command = ParamReader.GetValue(ApiParamsReader.GetArgs(param), StringResourceLoader.GetString(20249));
            if (string.Equals(command, StringResourceLoader.GetString(20381)))
                return Task.FromResult(DispatcherInvoker.Invoke<ApiResult>(() => ResizeWindow(param), DispatcherPriority.ApplicationIdle));
            if (string.Equals(command, StringResourceLoader.GetString(19703)))
                return Task.FromResult(DispatcherInvoker.Invoke<ApiResult>(() => ShowMessage(param), DispatcherPriority.ApplicationIdle));
            if (string.Equals(command, StringResourceLoader.GetString(19683)))
                return Task.FromResult(DispatcherInvoker.Invoke<ApiResult>(CloseWindow, DispatcherPriority.ApplicationIdle));
            // A command matching none of the three names ends in the exception from
            // ExceptionFactory4.
            throw ExceptionFactory4.Create();
        }

        /* window methods - implementations */
        private ApiResult ResizeWindow(ApiParams param)
        {
            var size = RequestBinder.Bind<ResizeWindowRequestObj>(ApiParamsMapper.GetData(param));
            // The window grows by the gap between the requested and actual web view size, so its
            // frame is kept; for example, Width 600, web view 560 and requested 700 give 600 +
            // (700 - 560) = 740.
            Width = Width + (size.Width - WebView.ActualWidth);
            Height = Height + (size.Height - WebView.ActualHeight);

            // The flag lets WindowMinWidthChangedHandler re-center the window from now on.
            hasMeasuredContent = true;

            if (WebView.IsLoaded)
                CenterWindow();

            return ApiResultFactory.Success();
        }

        private ApiResult ShowMessage(ApiParams param)
        {
            var messageObj = RequestBinder.Bind<ShowMessageRequestObj>(ApiParamsMapper.GetData(param));

            // The window is re-centered before the modal message is shown over it.
            CenterWindow();
            MessageDisplay.ShowDialog(messageObj.Message, this, messageObj.MessageType);

            return ApiResultFactory.Success();
        }

        private ApiResult CloseWindow()
        {
            // Setting DialogResult to true closes the window and returns true from ShowDialog.
            DialogResult = true;
            return ApiResultFactory.Success();
        }

        /* event handlers */
        private void WindowLoadedHandler(object sender, EventArgs args) => CenterWindow();

        private void WindowMinWidthChangedHandler(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (hasMeasuredContent && WebView.IsLoaded)
                CenterWindow();
        }

        private void WindowSizeChangedHandler(object sender, SizeChangedEventArgs args)
        {
            // The size change that comes while FirstDisplay is still pending triggers the first
            // display.
            if (firstDisplay.Task.Status == TaskStatus.WaitingForActivation)
                DisplayWindow();
        }
    }
}
