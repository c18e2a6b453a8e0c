/*
 * Moves keyboard focus through five address fields in a fixed chain (country, province, post code,
 * city, detail) on Tab, Shift+Tab or Return. Each KeyDown handler stores its field's neighbours in
 * two shared fields and then calls General_KeyDown, which picks a direction. FocusPrev and
 * FocusNext mark the key handled and focus that neighbour. At either end of the chain they raise
 * PrevFocusEvent or NextFocusEvent so a host can take focus elsewhere.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jaldevo.App.Controls;

namespace LanvaNo.Controls
{
    /// <summary>
    /// Interaction logic for AddressEdit.xaml
    /// </summary>
    public partial class AddressEdit : UserControl
    {
        #region Members
        /// <summary>
        /// Only valid for the key currently being processed, since every handler overwrites both
        /// just before General_KeyDown; null marks an end of the chain.
        /// </summary>
        private UIElement prevFocusElement;
        private UIElement nextFocusElement;

        /// <summary>
        /// The sender is the edge field, and the original key event arrives already marked handled.
        /// </summary>
        public event EventHandler PrevFocusEvent;
        public event EventHandler NextFocusEvent;
        #endregion

        #region Ctor/Loaded


        public AddressEdit()
        {
            InitializeComponent();
        }

        #endregion


        #region Handlers

        private void CeCountry_KeyDown(object sender, KeyEventArgs e)
        {
            // Country is first, so Shift+Tab here falls through to PrevFocusEvent.
            prevFocusElement = null;
            nextFocusElement = teProvince;
            General_KeyDown(sender, e);
        }
        private void TeProvince_KeyDown(object sender, KeyEventArgs e)
        {
            prevFocusElement = ceCountry;
            nextFocusElement = tePostCode;
            General_KeyDown(sender, e);
        }
        private void TePostCode_KeyDown(object sender, KeyEventArgs e)
        {
            prevFocusElement = teProvince;
            nextFocusElement = teCity;
            General_KeyDown(sender, e);
        }
        private void TeCity_KeyDown(object sender, KeyEventArgs e)
        {
            prevFocusElement = tePostCode;
            nextFocusElement = teDetail;
            General_KeyDown(sender, e);
        }

        private void TeDetail_KeyDown(object sender, KeyEventArgs e)
        {
            prevFocusElement = teCity;
            // Detail is last, so Tab or Return here falls through to NextFocusEvent.
            nextFocusElement = null;
            General_KeyDown(sender, e);
        }
        #endregion

        #region Internals

        /// <summary>
        /// Only exactly Shift goes back; Ctrl+Shift+Tab and Shift+Return go forward. Other keys
        /// return unhandled.
        /// </summary>
        private void General_KeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            if (key != Key.Tab)
            {
                if (key != Key.Return)
                {
                    return;
                }
                FocusNext(sender, e);
                return;
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
            {
                FocusPrev(sender, e);
            }
            else
            {
                FocusNext(sender, e);
            }
        }
        private void FocusPrev(object sender, KeyEventArgs e)
        {
            KeyEventArgs keyEventArgs = e;
            // Setting Handled stops the default Tab navigation from moving focus a second time.
            bool handled = true;
            keyEventArgs.Handled = handled;
            if (prevFocusElement != null)
            {
                prevFocusElement.Focus();
            }
            else
            {
                // With no subscriber, focus stays on the current field while the key remains
                // handled.
                if (this.PrevFocusEvent != null)
                {
                    this.PrevFocusEvent(sender, e);
                }
            }
        }

        private void FocusNext(object sender, KeyEventArgs e)
        {
            KeyEventArgs keyEventArgs = e;
            bool handled = true;
            keyEventArgs.Handled = handled;
            if (nextFocusElement != null)
            {
                nextFocusElement.Focus();
            }
            else
            {
                if (this.NextFocusEvent != null)
                {
                    this.NextFocusEvent(sender, e);
                }
            }
        }

        #endregion

        #region Externals

        /// <summary>
        /// Entry points matching the two ends of the chain.
        /// </summary>
        public void FocusFirst()
        {
            ceCountry.Focus();
        }

        public void FocusLast()
        {
            teDetail.Focus();
        }

        #endregion
    }
}
