/*
 * A WPF user control that keeps the MailSubject dependency property and the lueFilter editor's
 * edit value in step. A new MailSubject is pushed into the editor as a one-item list, and a change
 * in the editor writes its first string back to MailSubject. When the control is loaded and
 * AutoSearch is true, each editor change also raises Search. The editor's popup is always
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;

namespace LanvaNo.Controls
{
    /// <summary>
    /// MailSourceSearchEdit.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailSourceSearchEdit : UserControl
    {
        /// <summary>
        /// Registered with MailSubjectChanged as its change callback, so every new value is pushed
        /// into the editor.
        /// </summary>
        public static readonly DependencyProperty MailSubjectProperty =
            DependencyProperty.Register("MailSubject", typeof(string), typeof(MailSourceSearchEdit), new PropertyMetadata(MailSubjectChanged));

        public static readonly DependencyProperty AutoSearchProperty =
            DependencyProperty.Register("AutoSearch", typeof(bool), typeof(MailSourceSearchEdit));

        public static readonly DependencyProperty NullTextProperty =
            DependencyProperty.Register("NullText", typeof(string), typeof(MailSourceSearchEdit));


        /// <summary>
        /// Defaults to 64.0 when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty TokenMaxWidthProperty =
            DependencyProperty.Register("TokenMaxWidth", typeof(double), typeof(MailSourceSearchEdit), new PropertyMetadata(64.0));


        public string MailSubject
        {
            get { return (string)GetValue(MailSubjectProperty); }
            set { SetValue(MailSubjectProperty, value); }
        }

        public bool AutoSearch
        {
            get { return (bool)GetValue(AutoSearchProperty); }
            set { SetValue(AutoSearchProperty, value); }
        }

        public string NullText
        {
            get { return (string)GetValue(NullTextProperty); }
            set { SetValue(NullTextProperty, value); }
        }

        public double TokenMaxWidth
        {
            get { return (double)GetValue(TokenMaxWidthProperty); }
            set { SetValue(TokenMaxWidthProperty, value); }
        }

        private static void MailSubjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MailSourceSearchEdit)?.UpdateFilterListEditor();
        }

        public event EventHandler Search;

        public MailSourceSearchEdit()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Guards against re-entry: setting EditValue raises LueFilter_EditValueChanged, which sets
        /// MailSubject and calls back into this method.
        /// </summary>
        private bool isUpdating;

        private void UpdateFilterListEditor()
        {
            if (isUpdating == true) return;
            isUpdating = true;
            try
            {
                // A null subject clears the editor; any other value becomes a list holding exactly
                // that one string.
                this.lueFilter.EditValue = MailSubject == null ? null : new List<object> { MailSubject };
            }
            finally
            {
                isUpdating = false;
            }
        }

        private void LueFilter_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (e.NewValue is List<object> editValueList)
            {
                // Only the first string is kept, e.g. a list of "A" and "B" gives "A".
                this.MailSubject = editValueList.OfType<string>().FirstOrDefault();
                // Called explicitly because the property callback does not run when MailSubject
                // keeps the same value; the editor is then cut back to that single item, e.g. just
                // "A".
                this.UpdateFilterListEditor();
            }
            else
                this.MailSubject = null;

            // Events raised before the control is loaded never start a search.
            if (IsLoaded == true)
            {
                if (this.AutoSearch == true)
                {
                    var eh = Search;
                    if (eh == null) return;
                    // The editor's EditValueChangedEventArgs are passed on as the Search event's
                    // arguments.
                    eh(this, e);
                }
            }
        }

        private void LueFilter_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            // Cancelling here means the editor's drop-down list never opens.
            e.IsCancel = true;
        }
    }
}
