/*
 * Shows a window modelessly while blocking its owner, then awaits until that window closes.
 * Afterwards the owner is unblocked and reactivated if it is still open and visible.
 */
using Jaldevo.App.Windows;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;


namespace LanvaNo.Windows.Mail
{
    internal static class MailAuthorizationWindow
    {
        internal static async Task ShowOwnedAuthorizationAsync(this BaseWindow window)
        {
            TaskCompletionSource<bool> closed = null;
            BaseWindow authorizationWindow = null;
            EventHandler handler = null;

            try
            {
                // Continuations run asynchronously, so the code after the await does not run
                // inline inside the Closed event raise.
                closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                authorizationWindow = (BaseWindow)window.Owner;
                handler = (sender, args) => closed.TrySetResult(true);

                window.Closed += handler;

                authorizationWindow.IsBlocked = true;

                window.Show();

                await closed.Task;
            }
            finally
            {
                // Detaching in finally keeps the handler from staying attached to the window, even
                // when Show or the awaited task throws.
                window.Closed -= handler;
                if (authorizationWindow != null)
                {
                    // The owner may have been closed or hidden while the window was open; only
                    // then is it left untouched.
                    if (authorizationWindow.IsClosed == false && authorizationWindow.IsVisible)
                    {
                        authorizationWindow.IsBlocked = false;
                        authorizationWindow.Activate();
                    }
                }

            }
        }
    }
}
