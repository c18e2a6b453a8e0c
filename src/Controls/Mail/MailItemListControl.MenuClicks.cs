/*
 * Bar-menu clicks from the mail list are turned into the control's own events, each raised with
 * the control as sender and the original click arguments passed on, so the host decides what every
 * command does. Grid view handlers keep group rows expanded and unselectable, paint cell
 * backgrounds from a string resource and switch wide mode as the view's width crosses a threshold.
 * Printing and menu customisation are the only commands handled here directly.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.Identity.Client;
using LanvaNo.Converters;
using LanvaNo.Converters.Project;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Cache;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LanvaNo.Controls.Mail;

public partial class MailItemListControl : UserControl, IDataItemModel
{
    /// <summary>
    /// Every forwarding handler uses a null-conditional invoke, so a click with no subscriber to
    /// its event does nothing and raises no error.
    /// </summary>
    private void BbiDeleteGroup_ItemClick(object sender, ItemClickEventArgs e)
    {
        ItemClickHandlerOne?.Invoke(this, e);
    }

    private void BbiSpam_ItemClick(object sender, ItemClickEventArgs e)
    {
        GeneralEventHandler?.Invoke(this, e);
    }

    private void MarkAsReadButtonItem_ItemClick(object sender, ItemClickEventArgs e)
    {
        ItemClickHandlerTwo?.Invoke(this, e);
    }

    private void MarkAsUnreadButtonItem_ItemClick(object sender, ItemClickEventArgs e)
    {
        ItemClickHandlerThree?.Invoke(this, e);
    }

    private void ReplyButtonItem_ItemClick(object sender, ItemClickEventArgs e)
    {
        ItemClickHandlerFour?.Invoke(this, e);
    }

    private void ReplyAllButtonItem_ItemClick(object sender, ItemClickEventArgs e)
    {
        ItemClickHandlerFive?.Invoke(this, e);
    }

    private void BbiViewSource_ItemClick(object sender, ItemClickEventArgs e)
    {
        ItemClickHandlerEight?.Invoke(this, e);
    }

    private void ForwardButtonItem_ItemClick(object sender, ItemClickEventArgs e)
    {
        ItemClickHandlerSix?.Invoke(this, e);
    }

    private void CirculateButtonItem_ItemClick(object sender, ItemClickEventArgs e)
    {
        ItemClickHandlerSeven?.Invoke(this, e);
    }

    private void BbiRemoveFromLabel_ItemClick(object sender, ItemClickEventArgs e)
    {
        ItemClickHandlerNine?.Invoke(this, e);
    }

    private void BbiMoveToFolder_ItemClick(object sender, ItemClickEventArgs e)
    {
        ItemClickHandlerTen?.Invoke(this, e);
    }

    private void BbiCopyToFolder_ItemClick(object sender, ItemClickEventArgs e)
    {
        ItemClickHandlerEleven?.Invoke(this, e);
    }

    private void BbiCreateRule_ItemClick(object sender, ItemClickEventArgs e)
    {
        CreateRuleButtonItemClick?.Invoke(this, e);
    }

    /// <summary>
    /// Group rows can never be collapsed from the grid.
    /// </summary>
    private void GcGridControl_GroupRowCollapsing(object sender, RowAllowEventArgs e)
    {
        // Setting Allow to false cancels the collapse, and Handled stops the grid from processing
        // the event further.
        e.Allow = false;
        e.Handled = true;
    }

    private void BbiNewLabel_ItemClick(object sender, ItemClickEventArgs e)
    {
        NewLabelButtonItemClick?.Invoke(this, e);
    }

    private void BbiRemoveFromAllLabels_ItemClick(object sender, ItemClickEventArgs e)
    {
        RemoveFromAllLabelsButtonItemClick?.Invoke(this, e);
    }

    private void BbiCopyToNewProject_ItemClick(object sender, ItemClickEventArgs e)
    {
        CopyToNewProjectButtonItemClick?.Invoke(this, e);
    }

    private void BbiCopyToProject_ItemClick(object sender, ItemClickEventArgs e)
    {
        CopyToProjectButtonItemClick?.Invoke(this, e);
    }

    /// <summary>
    /// Only data rows can be selected.
    /// </summary>
    private void TvTableView_CanSelectRow(object sender, CanSelectRowEventArgs e)
    {
        // The grid gives group rows and other special rows negative handles, so only data rows
        // with handles of zero or more can become selected.
        e.CanSelect = e.RowHandle >= 0;
    }

    /// <summary>
    /// Gives every cell the background colour from the string resource, overriding the grid's
    /// default; a text that is no colour leaves the grid's own background.
    /// </summary>
    private void TvTableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
    {
        if (e.Property == TextBlock.BackgroundProperty)
        {
            try
            {
                e.Result = new BrushConverter().ConvertFromString(StringResourceLoader.GetString(49223));
            }
            catch (System.FormatException)
            {
                // Returning here leaves Handled false.
                return;
            }
            // Only the focused row marks the event as handled, so other rows keep the brush in
            // Result but still let the grid's further appearance handling run.
            if (e.RowSelectionState == SelectionState.Focused)
            {
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Unlike the click handlers, this one passes on the chosen layout option itself rather than
    /// event arguments.
    /// </summary>
    private void LayoutOptionControl_LayoutOptionClick(object sender, LayoutOption option)
    {
        MessageLayoutOptionSelectedHandler?.Invoke(this, option);
    }

    /// <summary>
    /// Wide mode follows the view's actual width.
    /// </summary>
    private void TvTableView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        double tableViewViewport = TvTableView.ActualWidth;
        // The comparison is inclusive: with a threshold of 800, a width of exactly 800 turns wide
        // mode on and 799 turns it off.
        if (tableViewViewport >= MinWideModeWidth)
        {
            // The property is set only when the mode actually changes, so repeated resizes on the
            // same side of the threshold cause no further property sets.
            if (!isWideMode)
            {
                IsWideMode = true;
            }
            return;
        }

        if (isWideMode)
        {
            IsWideMode = false;
        }
    }

    /// <summary>
    /// Prints one message as a PDF.
    /// </summary>
    private void BbiPrint_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Only the first of the selected messages is printed, and with nothing selected the click
        // does nothing.
        MailMessageVM mailInfo = SelectedItems.FirstOrDefault();
        if (mailInfo != null)
        {
            MailMessagePreviewHelper.OpenAsPDF(mailInfo);
        }
    }

    private void BbiCustomizeMenu_ItemClick(object sender, ItemClickEventArgs e)
    {
        // The custom mail menus' list, where they are added, edited and ordered.
        new LanvaNo.Dialogs.CustomMailMenuListDialog(Window.GetWindow(this)).ShowDialog();
    }
}
