/*
 * Handles the compose options: a button clears the view model's default sender, and each font
 * editor is filled with the font helper's names on load.
 */
using DevExpress.XtraRichEdit.Fonts;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using System.Windows.Media;

namespace LanvaNo.Controls.Option;

/// <summary>
/// ComposeOptionControl.xaml 的交互逻辑
/// </summary>
public partial class ComposeOptionControl : UserControl
{
    public ComposeOptionControl ()
    {
        InitializeComponent ();
    }

    /// <summary>
    /// The DataContext must be an OptionVM, and the cast throws otherwise.
    /// </summary>
    private void BtnClearDefaultSender_Click ( object sender, RoutedEventArgs e ) => 
        ( ( OptionVM ) DataContext ).ClearDefaultSender ();
    
    private void FontEdit_Loaded ( object sender, RoutedEventArgs e )
    {
        if ( sender is FontEdit fontEdit )
        {
            fontEdit.ItemsSource = null;
            // Each font name becomes a FontFamily, and the list is rebuilt every time the editor
            // loads.
            fontEdit.ItemsSource = FontFamilyHelper.GetFontNames ().Select ( x => new FontFamily ( x ) ).ToArray ();
        }
    }
}
