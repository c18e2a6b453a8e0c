/*
 * Keeps the two theme radio buttons and the option's IsDarkTheme flag in step, both when the data
 * context changes and when a button is checked.
 */
using LanvaNo.Types.Option;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Option;

/// <summary>
/// GeneralOptionControl.xaml 的交互逻辑
/// </summary>
public partial class GeneralOptionControl : UserControl
{
    GeneralOption GeneralOption => DataContext as GeneralOption;

    public GeneralOptionControl ()
    {
        InitializeComponent ();
    }

    /// <summary>
    /// Shows the stored flag as the checked button when a context arrives, and a null or
    /// non-GeneralOption context leaves the buttons as they are.
    /// </summary>
    private void UserControl_DataContextChanged ( object sender, DependencyPropertyChangedEventArgs e )
    {
        var theme = GeneralOption;
        if ( theme != null )
            if ( GeneralOption.IsDarkTheme )
                RbDarkTheme.IsChecked = true;
            else
                RbLightTheme.IsChecked = true;
    }

    private void RbTheme_Checked ( object sender, RoutedEventArgs e )
    {
        // Checking a button from the handler above also runs this method, which writes the same
        // value back.
        if ( sender == RbLightTheme )
            GeneralOption.IsDarkTheme = false;
        else if ( sender == RbDarkTheme )
            GeneralOption.IsDarkTheme = true;
    }
}
