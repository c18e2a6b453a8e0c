using DevExpress.Xpf.Bars;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Utilities;
using LanvaNo.Converters.Mail;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LanvaNo.Types.Option;
using LanvaNo.Types;
using LanvaNo.Controls.Shared.Base;
using System.Windows;

namespace LanvaNo.Controls.Mail;

public partial class MailItemListControl : IDataItemModel
{
  #region variable

  public static readonly DependencyProperty MessageListProperty =
    DependencyProperty.Register(nameof(MessageList), typeof(ObservableCollection<MailMessageVM>), typeof(MailItemListControl));

  public static readonly DependencyProperty TotalMessageCountProperty =
    DependencyProperty.Register(nameof(TotalMessageCount), typeof(int), typeof(MailItemListControl), new PropertyMetadata(TotalMessageCountChanged));

  public static readonly DependencyProperty ReadOnlyProperty =
    DependencyProperty.RegisterAttached(nameof(ReadOnly), typeof(bool), typeof(MailItemListControl));

  public static readonly DependencyProperty FolderVMProperty =
    DependencyProperty.Register(nameof(FolderVM), typeof(MailFolderVM), typeof(MailItemListControl), new FrameworkPropertyMetadata(FolderVMChanged));

  /// <summary>
  /// Shares TotalMessageCountChanged with TotalMessageCount, so a change to either count runs the
  /// same callback.
  /// </summary>
  public static readonly DependencyProperty TotalThreadMessageCountProperty =
    DependencyProperty.Register(nameof(TotalThreadMessageCount), typeof(int), typeof(MailItemListControl), new PropertyMetadata(TotalMessageCountChanged));

  public static readonly DependencyProperty MessageLayoutOptionProperty =
    DependencyProperty.Register(nameof(MessageLayoutOption), typeof(LayoutOption?), typeof(MailItemListControl), new FrameworkPropertyMetadata(MessageLayoutOptionChanged));

  public static readonly DependencyProperty IsTotalCountLimitOverProperty =
    DependencyProperty.RegisterAttached(nameof(IsTotalCountLimitOver), typeof(bool), typeof(MailItemListControl));

  public static readonly DependencyProperty IsFetchingProperty =
    DependencyProperty.RegisterAttached(nameof(IsFetching), typeof(bool), typeof(MailItemListControl));

  public static readonly DependencyProperty IsUpdatingMessagesProperty =
    DependencyProperty.RegisterAttached(nameof(IsUpdatingMessages), typeof(bool), typeof(MailItemListControl));

  public static readonly DependencyProperty HighlightKeywordProperty =
    DependencyProperty.RegisterAttached(nameof(HighlightKeyword), typeof(string), typeof(MailItemListControl));

  #endregion variable

  /// <summary>
  /// Builds one menu entry per label, in list order, each tagged with its MailLabel so the shared
  /// click handler can tell which label was chosen. An empty list adds nothing.
  /// </summary>
  internal static void CreateLabelMenuItems(BarSubItem parent, List<MailLabel> labels, ItemClickEventHandler subItemClickEvent)
  {
    // A single converter instance serves every label's glyph.
    var converter = new LabelImageConverter();

    foreach (var label in labels)
    {
      var item = new BarButtonItem()
      {
        Glyph = (System.Windows.Media.ImageSource)converter.Convert(label, typeof(System.Windows.Media.ImageSource), null, null),
        Content = label.CardName,
        Tag = label
      };

      // Each entry forwards to the same handler, so the caller's handler receives the clicked item
      // as sender.
      item.ItemClick += (sender, e) => subItemClickEvent(sender, e);

      parent.Items.Add(item);
    }
  }

  /// <summary>
  /// Switches between the compact layout (gcColumn alone, no headers) and the wide multi-column
  /// layout. gcColumn is always the inverse of the wide-mode columns, so exactly one layout is
  /// visible.
  /// </summary>
  private void SetWideMode(bool wideMode)
  {
    isWideMode = wideMode;

    this.gcColumn!.Visible = !wideMode;
    this.gcStarred!.Visible = wideMode;
    this.gcFrom!.Visible = wideMode;
    this.gcSubject!.Visible = wideMode;
    this.gcSchedule!.Visible = wideMode;
    this.gcMemo!.Visible = wideMode;
    this.gcHighPriority!.Visible = wideMode;
    this.gcCard!.Visible = wideMode;
    this.gcDate!.Visible = wideMode;
    this.gcAttachment!.Visible = wideMode;
    // Column headers are shown only in wide mode; the compact layout relies on gcColumn's own
    // template instead of header text.
    this.TvTableView.ShowColumnHeaders = wideMode;
  }
}
