/*
 * Supplies the per-source loading steps the mail browser runs when it refreshes a selected
 * message, and builds the information bar context from them. MessageRefreshData loads
 * pending-release counts and folder threads through its message view model. CirculationRefreshData
 * serves messages from a circulation member and forwards newly added items as
 * ThreadMessageCollectionChangedEventArgs until Dispose unsubscribes.
 * LoadInformationBarContextAsyncInternal chooses a context path from the refresh data's flags.
 * ShowInformationBarContextAsyncInternal loads the default message's details first, then its
 * categories and participants, and finally asks CirculationCategoryManager for the context.
 */
using Jaldevo.App.Controls;
using Jaldevo.App.Data;
using Jaldevo.App.Utilities;
using Jaldevo.App.ViewModel;
using Jaldevo.Circulation.Api.Categories;
using Jaldevo.Circulation.Commands.Categories;
using Jaldevo.Drawing;
using LanvaNo.Commands;
using LanvaNo.Helpers;
using LanvaNo.Messages;
using LanvaNo.Messages.Exceptions;
using LanvaNo.Messages.Folders;
using LanvaNo.Messages.Participants;
using LanvaNo.Messages.Recipients;
using LanvaNo.Messages.Recipients.Lists;
using LanvaNo.Repositories;
using LanvaNo.Upload;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Jaldevo.Text;
using Jaldevo.App.Web;
using Jaldevo.Types;

namespace LanvaNo.Controls.Mail
{
    public partial class MailMessageBrowserControl
    {
        public partial class MessageRefreshData : RefreshData
        {

            public override async Task LoadMessageDetails()
            {
                Task[] tasks = 

                    [messageVM.LoadPendingReleaseRecipientCountAsync()
                    ];

                await Task.WhenAll(tasks);
            }

            public override async Task<(SortedObservableCollection<MessageBaseVM> ThreadMessages, int InsertIndex)> LoadThreadMessages()
            {
                Task[] tasks =

                    [
                        messageVM.ShowFolderThreadsAsync()
                    ];

                await Task.WhenAll(tasks);
                
                // Read only after ShowFolderThreadsAsync has completed; ThreadIndex is cast to int
                // to fill the InsertIndex slot.
                return (messageVM.ThreadMessages2, (int)messageVM.ThreadIndex);
            }
        }

        public partial class CirculationRefreshData : RefreshData
        {
            public CirculationRefreshData(CirculationMemberVM memberVM) : base(true, RefreshDataMenuMode.CirculationMenu)
            {
                this.memberVM = memberVM;
                // The member view model's collection holds a reference to this handler, and
                // Dispose removes it again, so the subscription lasts for this object's lifetime.
                memberVM.MessageBaseVMs.CollectionChanged += MessageList_CollectionChanged;
        }

            private void MessageList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only additions are forwarded; removals, moves, replacements and resets raise
            // nothing. The total count passed on is MaxRowsInSet, not the current collection size.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                CollectionChanged?.Invoke(this, new ThreadMessageCollectionChangedEventArgs(e.NewItems.OfType<MessageBaseVM>().ToList(), e.NewStartingIndex, memberVM.MaxRowsInSet));
            }
        }

    public override MessageBaseVM GetDefaultMessage()
    {
        // First() throws InvalidOperationException if the member has no messages yet;
        // GetLatestMessage returns this same message.
        return memberVM.MessageBaseVMs.First();
    }

    public override MessageBaseVM GetLatestMessage()
    {
        return GetDefaultMessage();
    }

    public override bool HasThreadMessages()
    {
        // Always true, so a circulation refresh never takes the early return in
        // ShowInformationBarContextAsyncInternal.
        return true;
    }

    public override Task<(SortedObservableCollection<MessageBaseVM> ThreadMessages, int InsertIndex)> LoadThreadMessages()
    {
        // The existing collection is returned as is, and MaxRowsInSet fills the InsertIndex slot.
        return Task.FromResult((memberVM.MessageBaseVMs, memberVM.MaxRowsInSet));
    }

    public override async Task FetchMoreThreadMessages()
    {
        Task[] tasks =

            [
                memberVM.MessageItemsManager.FetchMoreMessagesAsync()
            ];

        await Task.WhenAll(tasks);
    }

    public override void Dispose()
    {
        base.Dispose();
        // Detaches the handler attached in the constructor, after the base class has done its own
        // cleanup.
        memberVM.MessageBaseVMs.CollectionChanged -= MessageList_CollectionChanged;
    }
}

public class ThreadMessageCollectionChangedEventArgs : EventArgs
{
    public List<MessageBaseVM> ThreadMessages { get; private set; }

    public int InsertIndex { get; private set; }

    public int TotalCount { get; private set; }

    public ThreadMessageCollectionChangedEventArgs(List<MessageBaseVM> threadMessages, int insertIndex,
        int totalCount)
    {
        this.ThreadMessages = threadMessages;
        this.InsertIndex = insertIndex;
        this.TotalCount = totalCount;
    }
}

#region Message Context

private async Task<ApiResult> LoadInformationBarContextAsyncInternal(RefreshData refreshData)
{
    // Circulation is checked first, so a circulation refresh uses Circulation mode even if its
    // thread flags are also set. The thread path needs the view to be both thread view and loaded;
    // every other case falls through to mode None.
    if (refreshData.IsCirculation)
        return await ShowInformationBarContextAsyncInternal(refreshData, InformationBarMessageContextMode.Circulation);

    if (refreshData.IsThreadView && refreshData.IsLoaded)
        return await ShowThreadInformationBarContextAsyncInternal(refreshData);

    ApiResult ar = await ShowInformationBarContextAsyncInternal(refreshData, InformationBarMessageContextMode.None);

    return ar;
}

private async Task<ApiResult> ShowInformationBarContextAsyncInternal(RefreshData refreshData,
    InformationBarMessageContextMode mode)
{
    MessageBaseVM selectedMessage = refreshData.GetDefaultMessage();

    Task[] loadTasks =

        [
            selectedMessage.LoadDetailsAsync(true)
        ];

    // Details must finish before the next step, because categories and participants are then
    // loaded concurrently on the same message.
    await Task.WhenAll(loadTasks);

    Task[] detailTasks =

        [
            selectedMessage.LoadCategoriesAsync(),
            selectedMessage.LoadParticipantsAsync()
        ];

    await Task.WhenAll(detailTasks);

    // Even with no thread messages, the loads above have already run; the result is a success with
    // a null payload.
    if (!refreshData.HasThreadMessages())
    {
        return ApiResult.Success(null);
    }

    string contextKey = GetMessageContextKey(refreshData, selectedMessage);

    MessageContextResponseObj informationBarContext = new MessageContextResponseObj();
    informationBarContext.MessageContextMode = mode;
    
    // The context key, the selected message, a fixed true and the IsMemberVM flag are passed
    // through unchanged.
    informationBarContext.MessageContextResult =
        CirculationCategoryManager.GetMessageContext(this, contextKey,
            selectedMessage,
            true,
            refreshData.IsMemberVM);
    
    return ApiResult.Success(informationBarContext);
}

#endregion
}
}
