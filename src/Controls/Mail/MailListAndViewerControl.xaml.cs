/*
 * Hosts a mail list and a mail viewer in one grid and rearranges them to match the message layout
 * option. The option is applied when the control loads and again whenever the shared layout
 * setting publishes a change. ApplyMessageLayoutOption rebuilds the grid's rows or columns, places
 * and shows or hides the parts, and records the option. LoadGridLength then restores a saved size
 * for the list's row or column. Selection and search are passed through to the list, and search
 * uses the dates and filters from the filter control.
 */
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail;

/// <summary>
/// Interaction logic for MailListAndViewerControl.xaml
/// </summary>
public partial class MailListAndViewerControl : UserControl
{
    /// <summary>
    /// Casts on each access, so it throws if DataContext holds anything other than a MailVM.
    /// </summary>
    MailVM viewModel => (MailVM)DataContext;
    public List<MailMessageVM> SelectedMessageList => milcList.SelectedMessageList;
    public event EventHandler<List<MailMessageVM>> CopyToNewProjectButtonItemClick;

    public event EventHandler<List<MailMessageVM>> CopyToProjectButtonItemClick;

    public event EventHandler<MailMessageVM> CreateRuleButtonItemClick;

    /// <summary>
    /// Null until the first layout is applied, so the first call to ApplyMessageLayoutOption never
    /// returns early.
    /// </summary>
    LayoutOption? currentLayoutOption;

    public double MailContentPartWidth
    {
        get
        {
            // Reads Width, not ActualWidth, so this is NaN unless a width has been set on the
            // viewer.
            return mivcViewer.Width;
        }
    }

    public MailListAndViewerControl()
    {
        InitializeComponent();

        // Every later change to the layout setting reruns the layout, while the Loaded handler
        // applies the value already current when the control appears.
        MessageData.LayoutOption.Subscribe((s, e) =>
        {
            ApplyMessageLayoutOption(e);
        });
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        ApplyMessageLayoutOption(MessageData.LayoutOption.Value);
    }

    void ApplyMessageLayoutOption(LayoutOption option)
    {
        // Skips rebuilding when the option is unchanged, for example when the Loaded handler and
        // the subscription deliver the same value.
        if (currentLayoutOption == option)
            return;

        // Removes the previous layout's definitions first, or the new ones would be appended to
        // them. With none left, OFF and Single put every part in the grid's single cell.
        grid.RowDefinitions.Clear();
        grid.ColumnDefinitions.Clear();

        // The list reloads its column count for the new option before the parts are moved.
        milcList.LoadColumnCountToSettings(option);

        if (option == LayoutOption.OFF)
        {
            bMailList.Visibility = Visibility.Visible;
            mivcViewer.Visibility = Visibility.Collapsed;
            gSplitter.Visibility = Visibility.Collapsed;
            bMailViewer.Visibility = Visibility.Collapsed;

            bMailList.Margin = new Thickness(21, 21, 21, 21);
        }
        else if (option == LayoutOption.Split_Vertical)
        {
            // List column: it starts at 26 pixels, can't shrink below 14, and may be resized by
            // LoadGridLength.
            var cd = new ColumnDefinition();
            cd.SetCurrentValue(FrameworkElement.TagProperty, "GridLength");
            cd.SetCurrentValue(ColumnDefinition.WidthProperty, new GridLength(26, GridUnitType.Pixel));
            cd.SetCurrentValue(FrameworkElement.MinWidthProperty, 14.0);

            grid.ColumnDefinitions.Add(cd);

            // A 10-pixel column for the splitter, followed by a star-sized column that gives the
            // viewer all remaining width.
            var mcd = new ColumnDefinition();
            mcd.SetCurrentValue(ColumnDefinition.WidthProperty, new GridLength(10, GridUnitType.Pixel));

            grid.ColumnDefinitions.Add(mcd);
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            Grid.SetRow(bMailList, 0);
            Grid.SetColumn(bMailList, 0);
            Grid.SetRow(gSplitter, 0);
            Grid.SetColumn(gSplitter, 1);
            Grid.SetRow(bMailViewer, 0);
            Grid.SetColumn(bMailViewer, 2);

            // SetCurrentValue changes the value without replacing a binding or style set in XAML.
            mivcViewer.SetCurrentValue(FrameworkElement.VisibilityProperty, Visibility.Visible);

            bMailList.Margin = new Thickness(21, 21, 21, 21);
        }
        else if (option == LayoutOption.Split_Horizontal)
        {
            // Same scheme as the vertical split, turned into rows: a 26-pixel list row with a
            // 14-pixel minimum, a 12-pixel splitter row, and a star row for the viewer.
            var rd = new RowDefinition();
            rd.SetCurrentValue(FrameworkElement.TagProperty, "GridLength");
            rd.SetCurrentValue(RowDefinition.HeightProperty, new GridLength(26, GridUnitType.Pixel));
            rd.SetCurrentValue(FrameworkElement.MinHeightProperty, 14.0);
            grid.RowDefinitions.Add(rd);

            var mrd = new RowDefinition();
            mrd.SetCurrentValue(RowDefinition.HeightProperty, new GridLength(12, GridUnitType.Pixel));
            grid.RowDefinitions.Add(mrd);
            grid.RowDefinitions.Add(new RowDefinition());

            Grid.SetRow(bMailList, 0);
            Grid.SetColumn(bMailList, 0);
            Grid.SetRow(gSplitter, 1);
            Grid.SetColumn(gSplitter, 0);
            Grid.SetRow(bMailViewer, 2);
            Grid.SetColumn(bMailViewer, 0);

            mivcViewer.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Visible);

            // The smaller bottom margin keeps the list close to the splitter row beneath it.
            bMailList.Margin = new Thickness(21, 21, 21, 6);
        }
        else if (option == LayoutOption.Single)
        {
            // One column: the list and the viewer take turns in one cell (MilcList_MailItemSelected),
            // the list first.
            bMailList.Visibility = Visibility.Visible;
            mivcViewer.Visibility = Visibility.Visible;
            gSplitter.Visibility = Visibility.Collapsed;
            bMailViewer.Visibility = Visibility.Collapsed;

            bMailList.Margin = new Thickness(21, 21, 21, 21);
        }

        // The split layouts show the list, the splitter and the viewer that an earlier layout hid.
        if (option == LayoutOption.Split_Vertical || option == LayoutOption.Split_Horizontal)
        {
            bMailList.Visibility = Visibility.Visible;
            gSplitter.Visibility = Visibility.Visible;
            bMailViewer.Visibility = Visibility.Visible;
        }

        // Recorded before LoadGridLength is called, because that method reads this field instead
        // of taking the option as a parameter.
        currentLayoutOption = option;

        LoadGridLength();
    }

    void LoadGridLength()
    {
        // Only the split layouts have a list row or column to size, so OFF and Single change
        // nothing here.
        var optionValue = currentLayoutOption;
        if (optionValue == LayoutOption.Split_Vertical)
        {
            var cd = grid.ColumnDefinitions.FirstOrDefault();
            // When savedListLength holds no GridLength, the 26-pixel default set by
            // ApplyMessageLayoutOption stays.
            if (cd != null && savedListLength is GridLength length)
                cd.Width = length;
        }
        else if (optionValue == LayoutOption.Split_Horizontal)
        {
            var rd = grid.RowDefinitions.FirstOrDefault();
            if (rd != null && savedListLength is GridLength length)
                rd.Height = length;
        }
    }

    public bool SelectMessage(string messageId)
    {
        return milcList.SelectMessage(messageId);
    }

    async void MfleFilter_Search(object sender, EventArgs e)
    {
        await Search();
    }

    async Task Search()
    {
        // When the list has no folder, the ?? falls back to a completed task and the search does
        // nothing. The first argument is passed as null.
        await (milcList.FolderVM?.SearchAsync(null, mfleFilter.SearchSince, mfleFilter.Filters) ?? Task.CompletedTask);
    }
}
