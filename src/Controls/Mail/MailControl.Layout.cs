using LanvaNo.Controls.BackgroundTask;
using LanvaNo.Controls.Circulation;
using LanvaNo.Extensions;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// The mail tab's elements (the control has no XAML): on the left the toolbar (compose, new
    /// circulation, the background tasks), the account tree and the circulation tree in the rows
    /// that LoadGridLength sizes; on the right the mail list with the message view. The project
    /// tree's row stays empty: the project tree is in the projects tab.
    /// </summary>
    public partial class MailControl
    {
        internal MailControl ucControl;
        internal ColumnDefinition MailColumnDefinition0;
        internal RowDefinition FirstTreeRowDefinition;
        internal RowDefinition SecondTreeRowDefinition;
        internal RowDefinition ThirdTreeRowDefinition;
        internal BackgroundTaskMinimizedControl mtmcBackgroundTask;
        internal MailAccountTreeControl mailAccountTreeControl;
        internal CirculationTreeControl circulationTreeControl;
        internal MailListAndViewerControl mvcMailListAndViewerControl;
        internal MailFilterListEdit SearchBox;

        private void InitializeComponent()
        {
            ucControl = this;
            mtmcBackgroundTask = new BackgroundTaskMinimizedControl();
            var compose = new Button { Content = "Compose", Margin = new Thickness(4) };
            compose.Click += ComposeButton_Click;
            var newCirculation = new Button { Content = "New circulation", Margin = new Thickness(4) };
            newCirculation.Click += NewCirculationButton_Click;
            var rules = new Button { Content = "Rules", Margin = new Thickness(4) };
            rules.Click += RuleManager_Click;
            var labels = new Button { Content = "Labels", Margin = new Thickness(4) };
            labels.Click += Labels_Click;
            var toolBar = new StackPanel { Orientation = Orientation.Horizontal };
            toolBar.Children.Add(compose);
            toolBar.Children.Add(newCirculation);
            toolBar.Children.Add(rules);
            toolBar.Children.Add(labels);
            toolBar.Children.Add(mtmcBackgroundTask);

            mailAccountTreeControl = new MailAccountTreeControl();
            circulationTreeControl = new CirculationTreeControl();
            circulationTreeControl.SetBinding(DataContextProperty, new Binding { Source = this, Path = new PropertyPath(CirculationVMProperty) });

            FirstTreeRowDefinition = new RowDefinition();
            SecondTreeRowDefinition = new RowDefinition { Height = new GridLength(0) };
            ThirdTreeRowDefinition = new RowDefinition();
            var trees = new Grid();
            trees.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            trees.RowDefinitions.Add(FirstTreeRowDefinition);
            trees.RowDefinitions.Add(SecondTreeRowDefinition);
            trees.RowDefinitions.Add(ThirdTreeRowDefinition);
            Grid.SetRow(mailAccountTreeControl, 1);
            Grid.SetRow(circulationTreeControl, 3);
            trees.Children.Add(toolBar);
            trees.Children.Add(mailAccountTreeControl);
            trees.Children.Add(circulationTreeControl);

            mvcMailListAndViewerControl = new MailListAndViewerControl();
            Grid.SetColumn(mvcMailListAndViewerControl, 1);
            SearchBox = mvcMailListAndViewerControl.mfleFilter;
            mvcMailListAndViewerControl.CopyToNewProjectButtonItemClick += MvcMailListAndViewerControl_CopyToNewProjectButtonItemClick;
            mvcMailListAndViewerControl.CopyToProjectButtonItemClick += MvcMailListAndViewerControl_CopyToProjectButtonItemClick;
            mvcMailListAndViewerControl.CreateRuleButtonItemClick += MvcMailListAndViewerControl_CreateRuleButtonItemClick;

            MailColumnDefinition0 = new ColumnDefinition { Width = new GridLength(260) };
            var grid = new Grid();
            grid.ColumnDefinitions.Add(MailColumnDefinition0);
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.Children.Add(trees);
            grid.Children.Add(mvcMailListAndViewerControl);
            Content = grid;

            DataContextChanged += UcControl_DataContextChanged;
            PreviewKeyDown += UcControl_PreviewKeyDown;
        }

        /// <summary>Opens the compose window from the default account (the message, when given, is not used by any caller yet); without an account the user is told so.</summary>
        internal async void CommandCreateMail(Window owner, MessageBaseVM messageVM)
        {
            if (!await MailUtil.CanSendMailwithSyncDelete(owner))
                return;
            var accounts = viewModel.MailAccounts.ToList();
            var window = await MailSendWindow.OpenAsync(accounts, accounts.FirstOrDefault(x => x.IsDefault) ?? accounts.FirstOrDefault(), owner);
            window.Show();
        }

        public BackgroundTaskMinimizedControl GetBackgroundTaskMinimizedControl() => mtmcBackgroundTask;

        /// <summary>Stops the periodic receiving (on sign-out).</summary>
        public void StopMailTask() => mailAccountSynchronizeTimer?.Stop();

        /// <summary>Keeps the grid lengths that LoadGridLength reads (on closing).</summary>
        public void SaveLayout()
        {
            this.FirstTreeRowDefinition.SaveGridLength(StringResourceLoader.GetString(61635));
            this.MailColumnDefinition0.SaveGridLength(StringResourceLoader.GetString(61626));
            this.SecondTreeRowDefinition.SaveGridLength(StringResourceLoader.GetString(61584));
            this.ThirdTreeRowDefinition.SaveGridLength(StringResourceLoader.GetString(61516));
        }

        /// <summary>The main window's second step of loading the mail tab: the first account's Inbox is focused.</summary>
        public Task SecondaryMailControlLoad()
        {
            FocusToFirstAccountInbox();
            return Task.CompletedTask;
        }

        /// <summary>Shows the account's message (a card's mail) in the list of its folder, the Inbox unless given.</summary>
        public async void OpenMail(string accountSid, string messageId, MailFolderType folderType = MailFolderType.Inbox)
        {
            var folderVM = viewModel.MailAccounts.FirstOrDefault(x => x.Sid == accountSid)?.GetFolder(folderType);
            if (folderVM != null)
                await SelectFolderMessage(folderVM, messageId);
        }

        /// <summary>Empties the message view.</summary>
        private void EmptyControl() => mvcMailListAndViewerControl.mivcViewer.MailMessageVM = null;

        /// <summary>Receives the accounts' mail through the background tasks, 10 s after start, then every five minutes.</summary>
        private void InitializeMailAccountSynchronizeTimer()
        {
            mailAccountSynchronizeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
            mailAccountSynchronizeTimer.Tick += MailAccountSynchronizeTimer_Tick;
            mailAccountSynchronizeTimer.Start();
        }

        private async void MailAccountSynchronizeTimer_Tick(object sender, EventArgs e)
        {
            mailAccountSynchronizeTimer.Interval = TimeSpan.FromMinutes(5);
            if (viewModel is not null && viewModel.MailAccounts.Count > 0)
                await mtmcBackgroundTask.RunReceiveMail(viewModel.MailAccounts.ToList());
        }
    }

    public static class TreeViewUtil
    {
        /// <summary>Selects the folder in the tree, then has the mail tab select the message once the folder's list holds it.</summary>
        public static async Task SelectFolderAndMessage(MailControl control, MailAccountTreeControl tree, MailFolderVM folderVM, string messageId)
        {
            folderVM.SelectMessageIdAfterLoadMessages = messageId;
            await tree.SelectAccountFolder(folderVM);
            ((MailVM)control.DataContext).RaiseFolderSelectStep(folderVM, FolderSelectStep.SelectMessage);
        }
    }
}
