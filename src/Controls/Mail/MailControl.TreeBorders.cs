/*
 * Helpers for the mail control's folder trees: identify which tree control holds a border, map an
 * order from 0 to 2 onto one of three borders, test the border that raised a mouse event, route
 * folder access checks, and decide whether an account is due for sync.
 */
using DevExpress.Xpf.Core;
using Microsoft.Identity.Client;
using Jaldevo.App;
using Jaldevo.App.Grid;
using Jaldevo.Core;
using LanvaNo.Bindings;
using LanvaNo.Configs;
using LanvaNo.Controls.BackgroundTask;
using LanvaNo.Controls.Circulation;
using LanvaNo.Controls.Common;
using LanvaNo.Controls.Project;
using LanvaNo.Model.Messenger;
using LanvaNo.Model.Project;
using LanvaNo.Types.Message;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using Jaldevo.Model.Notification;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Mail = System.Net.Mail;
using Root = LanvaNo.Configs.RootSection;

namespace LanvaNo.Controls.Mail {
/// <summary>
/// MailControl.xaml에 대한 상호 작용 논리
/// </summary>
public partial class MailControl : UserControl
{
 #region 자식 엘리먼트 가져오기.
 List<MailAccountVM> GetMailAccounts()
 {
  var parent = this;
  return parent.MailTreeController.AccountList;
 }
 #endregion

 #region 폴더 트리
 /// <summary>
 /// Border의 부모가 Summary Tree 컨트롤이면 해당 컨트롤의 이름을 반환한다.
 /// </summary>
 /// <param name="border">Summary Tree에 포함된 Border.</param>
 internal static string GetTreeBorderLabel(Border border)
 {
  // Parents are tested in a fixed order, and the type's name is returned as the label; a border
  // under none of the three trees gets null.
  if (border.GetVisualParent() is MailAccountTreeControl)
   return nameof(MailAccountTreeControl);
  if (border.GetVisualParent() is Project.ProjectTreeControl)
   return nameof(Project.ProjectTreeControl);
  if (border.GetVisualParent() is Circulation.CirculationTreeControl)
   return nameof(Circulation.CirculationTreeControl);

  return null;
 }

 /// <summary>
 /// 기존에 이벤트가 등록된 Summary Tree Border 반환한다.
 /// </summary>
 /// <param name="order">해당 createOrder의 Border.</param>
 Border GetTreeBorderByOrder(int order)
 {
  switch (order)
  {
   // Only orders 0, 1 and 2 are mapped; any other value, including a negative one, falls through
   // and throws.
   case 0: return bFirst;
   case 1: return bSecond;
   case 2: return bThird;
  }

  throw new Exception();
 }

 /// <summary>
 /// DXBorder의 Name이 비어 있거나 SummaryTreeBorder 이면 true를 반환한다.
 /// </summary>
 internal static bool HasNamedBorder(ref MouseButtonHolder a)
 {
  if (a.Args.OriginalSource is DXBorder border)
  {
   // A named border passes only if its name matches the summary tree border's name, ignoring case;
   // a border with an empty name always passes.
   if (border.Name != string.Empty)
    return string.Equals(border.Name, MailTreeControl.SummaryTreeBorder, StringComparison.OrdinalIgnoreCase);
   return true;
  }

  return false;
 }

 bool CanAccessFolder(string accountSid, string folderSid)
 {
  // With no account id, the check falls back to the tree item type and ignores the folder id.
  if (string.IsNullOrEmpty(accountSid))
   return IsTreeItemType();

  return IsMailAccountFolderItemType(accountSid, folderSid);
 }
 #endregion

 /// <summary>
 /// The elapsed time must be strictly greater than the interval: with SyncInterval 5 and a last
 /// sync 7 minutes ago the result is true, but at exactly 5 minutes it is false.
 /// </summary>
 internal static bool IsAccountSelectable(MailAccountVM accountVM) =>
  DateTime.Now - accountVM.LastSyncTime > TimeSpan.FromMinutes(accountVM.Account.SyncInterval);
}
}
