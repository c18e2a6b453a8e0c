using MessageLauncher;
using LanvaNo.ViewModel.Mail;
using System;
using System.Windows;
using System.Windows.Input;

namespace LanvaNo.Windows.Mail
{
    /// <summary>The helpers that the built pieces of MailWindowExtensions call.</summary>
    public static partial class MailWindowExtensions
    {
        /// <summary>The program's mail view model.</summary>
        static MailVM MailVM => ViewModelFactory.GetInstance().MailVM;

        /// <summary>Opens the child window over this one.</summary>
        static void Adapt(this Window owner, Window child) => child.Owner = owner;

        extension(MailMessageVM message)
        {
            /// <summary>The program's mail view model, which holds the message's account.</summary>
            public MailVM MailVM => ViewModelFactory.GetInstance().MailVM;
        }
    }

    /// <summary>A wait shown while a longer job runs: the busy cursor, until disposed.</summary>
    static class Context
    {
        public static IDisposable StartNew(Window owner, string text)
        {
            var previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            return new Restorer(() => Mouse.OverrideCursor = previous);
        }

        private sealed class Restorer : IDisposable
        {
            private readonly Action restore;

            public Restorer(Action restore) => this.restore = restore;

            public void Dispose() => restore();
        }
    }
}
