/*
 * Declares six public events on the mail list control, each typed with the DevExpress bar item
 * click delegate so subscribers receive the sender and click arguments.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using LanvaNo.Message;
using LanvaNo.ViewModel;
using LanvaNo.ViewModels.Mail;
using LanvaNo.Windows;
using LanvaNo.Windows.Mail;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail
{
    public partial class MailItemListControl : UserControl, IDataItemModel
    {
        #region Events
        /// <summary>
        /// Like every field-like event here, this stays null until something subscribes, so any
        /// raise needs a null check.
        /// </summary>
        public event ItemClickEventHandler ApplyLabelButtonItemClick;
        public event ItemClickEventHandler RemoveFromAllLabelsButtonItemClick;
        public event ItemClickEventHandler NewLabelButtonItemClick;
        public event ItemClickEventHandler CopyToNewProjectButtonItemClick;
        public event ItemClickEventHandler CopyToProjectButtonItemClick;
        public event ItemClickEventHandler CreateRuleButtonItemClick;

        #endregion
    }
}
