/*
 * Supplies two helpers for a tree list of circulation folders: one picks each row's icon, the
 * other turns the selected tree node into a true/false flag for showing context-menu items. Both
 * read the row's CirculationFolderVM, treat the home folder specially and return a neutral result
 * for any other kind of row.
 */
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Serialization;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Drawing;
using DevExpress.XtraRichEdit.Export.Rtf;
using GalaSoft.MvvmLight.Messaging;
using JaldevoApp;
using Jaldevo.Logger;
using LanvaNo.Model.General;
using LanvaNo.Model.Circulations;
using LanvaNo.Model.DocZone;
using LanvaNo.Controls.DocZone.Base;
using LanvaNo.ViewModel.Circulation;
using DevExpress.XtraPrinting;
using DevExpress.Office.History;
using LanvaNo.ViewModel.DocZone.Base;
using LanvaNo.ViewModel.DocZone;
using LanvaNo.ViewModel.General;
using LanvaNo.WCFService.ClientNS.CommonService;
using LanvaNo.ViewModel.Controls;
using LanvaNo.Minor;
using System.Runtime.CompilerServices;
using DevExpress.Mvvm.Native;
using DevExpress.Charts.Native;
using LanvaNo.Controls.Settings;
using LanvaNo.ViewModel.Settings;
using LanvaNo.Settings.Deletings;
using Jaldevo.Configuration;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Reporting;
using System.Windows.Automation;
using DevExpress.Xpf.Grid.TreeList;
using LanvaNo.Controls.Upgrade;
using LanvaNo.ViewModel.Upgrade;
using LanvaNo.ViewModel.CirculationV2;
using System.Windows.Threading;
using Microsoft.Win32;
using LanvaNo.Controls.Main;
using LanvaNo.Controls.Circulation;

using System.Security.Policy;
using System.Windows.Markup;
using System.Globalization;
using LanvaNo.Controls.Login;
using LanvaNo.ViewModel.Login;
using LanvaNo.Service.WCF.LocalLogin;
using LanvaNo.Model.Login;
using LanvaNo.Controls.Seals;
using LanvaNo.ViewModel.Seals;
using LanvaNo.Controls.DocZone.Dialogs;
using LanvaNo.Model.Circulations.V2;
using LanvaNo.ViewModel.CirculationV2.ValueConverters;
using LanvaNo.Controls.CirculationV2.Utils;
using Control = System.Windows.Controls.Control;

namespace LanvaNo.Controls.Circulation
{
    public class CirculationTreeNodeImageSelector : TreeListNodeImageSelector
    {
        public override System.Windows.Media.ImageSource Select(TreeListRowData rowData)
        {
            // Rows whose data is not a CirculationFolderVM give null here and fall through to the
            // plain folder icon.
            var node = rowData.Row as CirculationFolderVM;

            if (node != null && node.IsHome)
                return Images._16.Home.GetImageSource();

            return Images._16.Folder.GetImageSource();
        }
    }

    public class CirculationTreeMenuItemIsVisibleConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Selects which menu-item rule Convert applies; only "PaintAtRed" and "Finish" are
        /// matched, compared case-sensitively, and any other value, including null, makes Convert
        /// return false.
        /// </summary>
        public string ItemType { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var selectedNode = value as TreeListNode;

            // A null node or a node whose content is not a folder both end up as null, so an empty
            // selection hides the item.
            var selectedFolder = (selectedNode != null ? selectedNode.Content : null) as CirculationFolderVM;

            if (selectedFolder == null)
                return false;

            // The home folder never shows either item, whatever its PaintAtRed flag.
            if (selectedFolder.IsHome)
                return false;

            // The two rules are complementary: for a folder with PaintAtRed true, "PaintAtRed"
            // yields true and "Finish" yields false; with PaintAtRed false the results swap.
            if (ItemType == "PaintAtRed")
            {
                if (selectedFolder.PaintAtRed)
                    return true;
            }

            if (ItemType == "Finish")
            {
                if (!selectedFolder.PaintAtRed)
                    return true;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported, since a flag cannot be turned back into a tree
            // node.
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance itself lets XAML declare the converter inline, with its own
            // ItemType, wherever a binding uses it.
            return this;
        }
    }
}
