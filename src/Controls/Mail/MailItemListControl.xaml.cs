/*
 * Backs a WPF user control whose bindable state is held in dependency properties: an observable
 * collection of MailMessageVM items, two counts, a folder view model, a nullable layout option,
 * several flags and a highlight keyword. Each CLR property is a thin GetValue/SetValue wrapper, so
 * bindings and code read and write the same store and trigger the same change callbacks. Changes
 * to the two counts, the folder and the layout option are routed to static callbacks named in the
 * property metadata. The current selection is read from the TvTableView element, and the
 * DataContext is expected to be a MailVM. Four events keep their subscribers in private delegate
 * fields, and their accessors update those fields with a compare-and-swap retry loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Types.Option;

namespace LanvaNo.Controls.Mail
{
  /// <summary>
  /// メール一覧
  /// </summary>
  public partial class MailItemListControl : UserControl, IDataItemModel
  {
    private const int MinWideModeWidth = 800;
    private bool isWideMode;
    /// <summary>
    /// Readonly, so this reference can only be assigned during construction.
    /// </summary>
    private readonly ScrollBarGridControlHandler scrollBarHandler;

    /// <summary>
    /// Backing delegate for MailItemSelected; it is null while nobody is subscribed and is
    /// replaced, never mutated, on every add or remove.
    /// </summary>
    private EventHandler<MailMessageVM> MailItemSelectedHandler;
    private EventHandler<MailMessageVM> CurrentMailItemReplacedHandler;
    private EventHandler<MailMessageVM> MailItemDoubleClickHandler;
    private EventHandler<LayoutOption> MessageLayoutOptionSelectedHandler;
    private EventHandler PlainEventHandler;
    private ItemClickEventHandler ItemClickHandlerOne;
    private ItemClickEventHandler ItemClickHandlerTwo;
    private ItemClickEventHandler ItemClickHandlerThree;
    private ItemClickEventHandler ItemClickHandlerFour;
    private ItemClickEventHandler ItemClickHandlerFive;
    private ItemClickEventHandler ItemClickHandlerSix;
    private ItemClickEventHandler ItemClickHandlerSeven;
    private ItemClickEventHandler ItemClickHandlerEight;
    private ItemClickEventHandler ItemClickHandlerNine;
    private ItemClickEventHandler ItemClickHandlerTen;
    private ItemClickEventHandler ItemClickHandlerEleven;
    private ItemClickEventHandler ItemClickHandlerTwelve;
    private ItemClickEventHandler ItemClickHandlerThirteen;
    private ItemClickEventHandler ItemClickHandlerFourteen;
    private ItemClickEventHandler ItemClickHandlerFifteen;
    private ItemClickEventHandler ItemClickHandlerSixteen;
    private ItemClickEventHandler ItemClickHandlerSeventeen;
    private EventHandler GeneralEventHandler;

    #region プロパティ

  /// <summary>
  /// Registered without metadata, so it defaults to null and has no change callback; replacing the
  /// collection is not observed here beyond the normal binding update.
  /// </summary>
  public static readonly DependencyProperty MessageListProperty =
    DependencyProperty.Register(nameof(MessageList), typeof(ObservableCollection<MailMessageVM>), typeof(MailItemListControl));

  /// <summary>
  /// Defaults to 0 for int; TotalMessageCountChanged runs only when the stored value actually
  /// changes, and it is also the callback for TotalThreadMessageCount.
  /// </summary>
  public static readonly DependencyProperty TotalMessageCountProperty =
    DependencyProperty.Register(nameof(TotalMessageCount), typeof(int), typeof(MailItemListControl), new PropertyMetadata(TotalMessageCountChanged));

  /// <summary>
  /// Registered as attached but read and written through the instance wrapper below; the default
  /// for bool is false.
  /// </summary>
  public static readonly DependencyProperty ReadOnlyProperty =
    DependencyProperty.RegisterAttached(nameof(ReadOnly), typeof(bool), typeof(MailItemListControl));

  /// <summary>
  /// FolderVMChanged fires whenever a different folder view model is assigned, including when it
  /// becomes null.
  /// </summary>
  public static readonly DependencyProperty FolderVMProperty =
    DependencyProperty.Register(nameof(FolderVM), typeof(MailFolderVM), typeof(MailItemListControl), new FrameworkPropertyMetadata(FolderVMChanged));

  /// <summary>
  /// Shares TotalMessageCountChanged with TotalMessageCount, so that callback is entered for
  /// changes to either count and must tell them apart by the property in its event args.
  /// </summary>
  public static readonly DependencyProperty TotalThreadMessageCountProperty =
    DependencyProperty.Register(nameof(TotalThreadMessageCount), typeof(int), typeof(MailItemListControl), new PropertyMetadata(TotalMessageCountChanged));

  /// <summary>
  /// The type is nullable, so the default is null, meaning no layout has been chosen; the callback
  /// receives boxed LayoutOption values or null.
  /// </summary>
  public static readonly DependencyProperty MessageLayoutOptionProperty =
    DependencyProperty.Register(nameof(MessageLayoutOption), typeof(LayoutOption?), typeof(MailItemListControl), new FrameworkPropertyMetadata(MessageLayoutOptionChanged));

  /// <summary>
  /// This and the next three properties are attached registrations with no metadata, so they
  /// default to false, or to null for the keyword string, and have no change callbacks.
  /// </summary>
  public static readonly DependencyProperty IsTotalCountLimitOverProperty =
    DependencyProperty.RegisterAttached(nameof(IsTotalCountLimitOver), typeof(bool), typeof(MailItemListControl));

  public static readonly DependencyProperty IsFetchingProperty =
    DependencyProperty.RegisterAttached(nameof(IsFetching), typeof(bool), typeof(MailItemListControl));

  public static readonly DependencyProperty IsUpdatingMessagesProperty =
    DependencyProperty.RegisterAttached(nameof(IsUpdatingMessages), typeof(bool), typeof(MailItemListControl));

  public static readonly DependencyProperty HighlightKeywordProperty =
    DependencyProperty.RegisterAttached(nameof(HighlightKeyword), typeof(string), typeof(MailItemListControl));

    /// <summary>
    /// Direct cast: returns null when DataContext is null and throws InvalidCastException when it
    /// holds anything other than a MailVM.
    /// </summary>
    private MailVM viewModel
    {
      get
      {
        return (MailVM)this.DataContext;
      }
    }

    /// <summary>
    /// Builds a new list on every read, so callers can change it without touching the grid. With
    /// two selected rows it returns a two-item list. With SelectedRows null it returns an empty
    /// list. Cast throws if any selected row is not a MailMessageVM.
    /// </summary>
    public List<MailMessageVM> SelectedItems
    {
      get
      {
        IList selectedItems = TvTableView.SelectedRows;
        return selectedItems?.Cast<MailMessageVM>().ToList() ?? new List<MailMessageVM>();
      }
    }

    /// <summary>
    /// Returns null until a collection is set or bound, because the property has no default value.
    /// </summary>
    public ObservableCollection<MailMessageVM> MessageList
    {
      get
      {
        return (ObservableCollection<MailMessageVM>)this.GetValue(MailItemListControl.MessageListProperty);
      }
      set
      {
        this.SetValue(MailItemListControl.MessageListProperty, value);
      }
    }

    public bool IsUpdatingMessages
    {
      get
      {
        return (bool)this.GetValue(MailItemListControl.IsUpdatingMessagesProperty);
      }
      set
      {
        this.SetValue(MailItemListControl.IsUpdatingMessagesProperty, value);
      }
    }

    public bool IsFetching
    {
      get
      {
        return (bool)this.GetValue(MailItemListControl.IsFetchingProperty);
      }
      set
      {
        this.SetValue(MailItemListControl.IsFetchingProperty, value);
      }
    }

    /// <summary>
    /// Setting this to the same value does not invoke TotalMessageCountChanged; only a real change
    /// does.
    /// </summary>
    public int TotalMessageCount
    {
      get
      {
        return (int)this.GetValue(MailItemListControl.TotalMessageCountProperty);
      }
      set
      {
        this.SetValue(MailItemListControl.TotalMessageCountProperty, value);
      }
    }

    public bool IsTotalCountLimitOver
    {
      get
      {
        return (bool)this.GetValue(MailItemListControl.IsTotalCountLimitOverProperty);
      }
      set
      {
        this.SetValue(MailItemListControl.IsTotalCountLimitOverProperty, value);
      }
    }

    public int TotalThreadMessageCount
    {
      get
      {
        return (int)this.GetValue(MailItemListControl.TotalThreadMessageCountProperty);
      }
      set
      {
        this.SetValue(MailItemListControl.TotalThreadMessageCountProperty, value);
      }
    }

    /// <summary>
    /// Assigning through this setter goes through FolderVMChanged like a binding would.
    /// </summary>
    public MailFolderVM FolderVM
    {
      get
      {
        return (MailFolderVM)this.GetValue(MailItemListControl.FolderVMProperty);
      }
      set
      {
        this.SetValue(MailItemListControl.FolderVMProperty, value);
      }
    }

    public string HighlightKeyword
    {
      get
      {
        return (string)this.GetValue(MailItemListControl.HighlightKeywordProperty);
      }
      set
      {
        this.SetValue(MailItemListControl.HighlightKeywordProperty, value);
      }
    }

    /// <summary>
    /// Defaults to false because no metadata supplies another default.
    /// </summary>
    public bool ReadOnly
    {
      get
      {
        return (bool)this.GetValue(MailItemListControl.ReadOnlyProperty);
      }
      set
      {
        this.SetValue(MailItemListControl.ReadOnlyProperty, value);
      }
    }

    /// <summary>
    /// A null result means no layout option is set; callers must check HasValue before using the
    /// value.
    /// </summary>
    public LayoutOption? MessageLayoutOption
    {
      get
      {
        return (LayoutOption?)this.GetValue(MailItemListControl.MessageLayoutOptionProperty);
      }
      set
      {
        this.SetValue(MailItemListControl.MessageLayoutOptionProperty, value);
      }
    }

    /// <summary>
    /// Subscription without a lock. The accessor reads the current delegate, builds a combined one,
    /// then CompareExchange installs it only if the field still holds the snapshot. If another
    /// thread changed the field in between, the returned value differs from the snapshot, and the
    /// loop retries with that newer value. No handler is lost, and a handler added twice is invoked
    /// twice.
    /// </summary>
    public event EventHandler<MailMessageVM> MailItemSelected
    {
      add
      {
        EventHandler<MailMessageVM> eventHandler = this.MailItemSelectedHandler;
        while (true)
        {
          EventHandler<MailMessageVM> eventHandler2 = eventHandler;
          EventHandler<MailMessageVM> eventHandler3 = (EventHandler<MailMessageVM>)global::System.Delegate.Combine(eventHandler2, value);
          eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<MailMessageVM>>(ref this.MailItemSelectedHandler, eventHandler3, eventHandler2);
          if ((object)eventHandler == (object)eventHandler2)
          {
            break;
          }
        }
      }

      // Delegate.Remove drops the last matching occurrence. If the handler was never added, the
      // same delegate comes back and the exchange just rewrites it. Removing the only handler
      // leaves the field null. The same retry rule as in add applies.
      remove
      {
        EventHandler<MailMessageVM> eventHandler = this.MailItemSelectedHandler;
        while (true)
        {
          EventHandler<MailMessageVM> eventHandler2 = eventHandler;
          EventHandler<MailMessageVM> eventHandler3 = (EventHandler<MailMessageVM>)global::System.Delegate.Remove(eventHandler2, value);
          eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<MailMessageVM>>(ref this.MailItemSelectedHandler, eventHandler3, eventHandler2);
          if ((object)eventHandler == (object)eventHandler2)
          {
            break;
          }
        }
      }
    }

    /// <summary>
    /// Same lock-free add/remove scheme as MailItemSelected, applied to
    /// CurrentMailItemReplacedHandler; each event has its own field, so subscriptions to different
    /// events never contend.
    /// </summary>
    public event EventHandler<MailMessageVM> CurrentMailItemReplaced
    {
      add
      {
        EventHandler<MailMessageVM> eventHandler = this.CurrentMailItemReplacedHandler;
        while (true)
        {
          EventHandler<MailMessageVM> eventHandler2 = eventHandler;
          EventHandler<MailMessageVM> eventHandler3 = (EventHandler<MailMessageVM>)global::System.Delegate.Combine(eventHandler2, value);
          eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<MailMessageVM>>(ref this.CurrentMailItemReplacedHandler, eventHandler3, eventHandler2);
          if ((object)eventHandler == (object)eventHandler2)
          {
            break;
          }
        }
      }

      remove
      {
        EventHandler<MailMessageVM> eventHandler = this.CurrentMailItemReplacedHandler;
        while (true)
        {
          EventHandler<MailMessageVM> eventHandler2 = eventHandler;
          EventHandler<MailMessageVM> eventHandler3 = (EventHandler<MailMessageVM>)global::System.Delegate.Remove(eventHandler2, value);
          eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<MailMessageVM>>(ref this.CurrentMailItemReplacedHandler, eventHandler3, eventHandler2);
          if ((object)eventHandler == (object)eventHandler2)
          {
            break;
          }
        }
      }
    }

    /// <summary>
    /// Same compare-and-swap subscription scheme, storing handlers in MailItemDoubleClickHandler.
    /// </summary>
    public event EventHandler<MailMessageVM> MailItemDoubleClick
    {
      add
      {
        EventHandler<MailMessageVM> eventHandler = this.MailItemDoubleClickHandler;
        while (true)
        {
          EventHandler<MailMessageVM> eventHandler2 = eventHandler;
          EventHandler<MailMessageVM> eventHandler3 = (EventHandler<MailMessageVM>)global::System.Delegate.Combine(eventHandler2, value);
          eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<MailMessageVM>>(ref this.MailItemDoubleClickHandler, eventHandler3, eventHandler2);
          if ((object)eventHandler == (object)eventHandler2)
          {
            break;
          }
        }
      }

      remove
      {
        EventHandler<MailMessageVM> eventHandler = this.MailItemDoubleClickHandler;
        while (true)
        {
          EventHandler<MailMessageVM> eventHandler2 = eventHandler;
          EventHandler<MailMessageVM> eventHandler3 = (EventHandler<MailMessageVM>)global::System.Delegate.Remove(eventHandler2, value);
          eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<MailMessageVM>>(ref this.MailItemDoubleClickHandler, eventHandler3, eventHandler2);
          if ((object)eventHandler == (object)eventHandler2)
          {
            break;
          }
        }
      }
    }

    /// <summary>
    /// Same compare-and-swap subscription scheme, but the payload is a non-nullable LayoutOption,
    /// unlike the nullable MessageLayoutOption property.
    /// </summary>
    public event EventHandler<LayoutOption> MessageLayoutOptionSelected
    {
      add
      {
        EventHandler<LayoutOption> eventHandler = this.MessageLayoutOptionSelectedHandler;
        while (true)
        {
          EventHandler<LayoutOption> eventHandler2 = eventHandler;
          EventHandler<LayoutOption> eventHandler3 = (EventHandler<LayoutOption>)global::System.Delegate.Combine(eventHandler2, value);
          eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<LayoutOption>>(ref this.MessageLayoutOptionSelectedHandler, eventHandler3, eventHandler2);
          if ((object)eventHandler == (object)eventHandler2)
          {
            break;
          }
        }
      }

      remove
      {
        EventHandler<LayoutOption> eventHandler = this.MessageLayoutOptionSelectedHandler;
        while (true)
        {
          EventHandler<LayoutOption> eventHandler2 = eventHandler;
          EventHandler<LayoutOption> eventHandler3 = (EventHandler<LayoutOption>)global::System.Delegate.Remove(eventHandler2, value);
          // Comparison is by reference: the loop ends only when the field still held exactly the
          // snapshot delegate at the moment of the exchange.
          eventHandler = global::System.Threading.Interlocked.CompareExchange<EventHandler<LayoutOption>>(ref this.MessageLayoutOptionSelectedHandler, eventHandler3, eventHandler2);
          if ((object)eventHandler == (object)eventHandler2)
          {
            break;
          }
        }
      }
    }
    #endregion
  }
}
