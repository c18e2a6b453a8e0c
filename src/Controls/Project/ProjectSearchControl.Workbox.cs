/*
 * Handles the workbox side of the project search control: moving an item into a project, switching
 * the selected workbox query item, and the mail list's context-menu actions. Selecting a query
 * item cancels the current item's search, resets picItem and, unless a search is running, selects
 * the matching item in ProjectListVM and loads its message list. The menu handlers read
 * pmlcList.SelectedItems and pass the work to window, helper or service methods. The handlers are
 * async void, so callers do not wait for them to finish.
 */
using DevExpress.Xpf.Bars;
using Jaldevo.Extensions;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Mail;
using LanvaNo.Windows.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// ProjectSearchControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectSearchControl : UserControl
    {
        #region 工作通知箱移动

        /// <summary>
        /// 移动工作通知箱项
        /// </summary>
        /// <param name="projectItem">工作通知箱项</param>
        private async void AddAndUpdateProjectUserSearchSetting(ProjectItem projectItem)
        {
            // A false result from the move is reported to the user; nothing else is rolled back
            // here.
            if (!await MainWindow.Instance.MoveToProject(projectItem.ItemKey))
            {
                this.ShowMessageBox("更新失败!");
            }
        }

        #endregion 工作通知箱移动

        #region 工作通知箱查询条件点击

        /// <summary>
        /// 点击工作箱用户查询设置列表中的查询项
        /// </summary>
        /// <param name="projectItem"></param>
        public async void ListWorkboxUserSelect(ProjectItem projectItem)
        {
            ProjectItemVM currentItem = ProjectListVM.SelectedItem;
            if (null != currentItem)
            {
                // The old item's search is cancelled before the selection changes.
                currentItem.CancelSearch();
            }

            picItem.Reset();

            // While a search is running, the handler stops after cancelling and resetting, so the
            // selection is left unchanged.
            if (IsSearching)
            {
                return;
            }

            // A null projectItem clears the selection; otherwise the item is looked up by its
            // ItemKey.
            ProjectListVM.SelectedItem = null != projectItem ? JaldevoDMailHelper.GetProjectItem(ProjectListVM, projectItem.ItemKey) : null;
            if (null == ProjectListVM.SelectedItem)
            {
                return;
            }

            // The message list is loaded with a null argument only once the selection is known to
            // be set.
            await ProjectListVM.SelectedItem?.GetProjectMessageList(null);
        }

        #endregion 工作通知箱查询条件点击

        #region 邮件右键菜单

        /// <summary>
        /// 右键菜单的标签设置
        /// </summary>
        /// <param name="e"></param>
        private async void ItemClick_ApplyLabel(ItemClickEventArgs e)
        {
            if (e.Item is BarButtonItem item && item.Tag is MailLabel label)
            {
                // Clicks on items that are not a BarButtonItem with a MailLabel tag are ignored.
                await MailWindowExtensions.ApplyLabel<ProjectMessageVM>(Window.GetWindow(this), pmlcList.SelectedItems, label);
            }
        }

        /// <summary>
        /// 删除选中的邮件
        /// </summary>
        private async void MenuDelete()
        {
            Window window = Window.GetWindow(this);
            var selectedItems = pmlcList.SelectedItems;
            // An empty selection shows a notice before any confirmation is asked.
            if (!selectedItems.Any())
            {
                WindowHelper.ShowMessageBox(window, "请选择邮件");
                return;
            }

            if (!ConfirmDelete(window))
            {
                return;
            }

            List<ProjectMessageVM> messages = await CollectSelectedMessages(selectedItems);
            // Only messages that ProjectListVM reports as deletable are passed on for deletion.
            List<ProjectMessageVM> dataList = await ProjectListVM.GetDeletableMessages(messages);
            // When none of the selected messages can be deleted, a notice is shown and nothing is
            // deleted.
            if (!dataList.Any())
            {
                WindowHelper.ShowMessageBox(window, "请选择邮件");
                return;
            }

            await MainWindow.Instance.GetProjectService().DeleteProjectMessages(ProjectListVM, dataList);
        }

        /// <summary>
        /// 转发选中的第一封邮件
        /// </summary>
        private async void MenuForward()
        {
            // With several messages selected, only the first is forwarded; an empty selection
            // returns silently.
            ProjectMessageVM message = pmlcList.SelectedItems.FirstOrDefault();
            if (null == message)
            {
                return;
            }

            await ProjectMessageHandler.Forward(Window.GetWindow(this), message);
        }

        /// <summary>
        /// 双击打开邮件
        /// </summary>
        /// <param name="messageVM"></param>
        private async void MailItemDoubleClick(ProjectMessageVM messageVM)
        {
            await Window.GetWindow(this).OpenProjectMessage(messageVM);
        }

        /// <summary>
        /// 标记为已读
        /// </summary>
        private async void MenuMarkAsRead()
        {
            if (null == pmlcList.SelectedItems.FirstOrDefault())
            {
                return;
            }

            // MarkRead is given true to mark the whole selection as read.
            List<ProjectMessageVM> dataList = pmlcList.SelectedItems.Cast<ProjectMessageVM>().ToList();
            await MarkRead(dataList, true);
        }

        #endregion 邮件右键菜单
    }
}
