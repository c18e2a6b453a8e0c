/*
 * A WPF control for managing mail signatures: a DevExpress list of the view model's Signatures and
 * two HTML editors for the selected signature's header and footer contents. After the first editor
 * finishes loading, it initializes the header and footer options and, if signatures are already
 * loaded, fills the editors while reporting busy through IsLoadingChanged. Selection changes are
 * ignored until then; afterwards each one re-initializes the options and refocuses the selected
 * row. UpdatePrevSignatureContent writes the editors' HTML back to the signature last placed in
 * them, normalizing it into a font-styled div. The add, remove and rename buttons and menu items
 * prompt the user and then delegate to the OptionVM.
 */
using System;
using System.Linq;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xaml;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using LanvaNo.Controls.Mail;
using LanvaNo.ViewModel;
using LanvaNo.Types.Mail;
using System.Windows.Controls.Primitives;
using LanvaNo.Windows;
using System.Net.Mail;

namespace LanvaNo.Controls.Option
{
    /// <summary>
    /// SignatureOptionControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SignatureOptionControl : UserControl
    {
        #region Property
        /// <summary>
        /// This is an 'as' cast, so it is null when DataContext is not an OptionVM, and every
        /// handler below dereferences it without a check.
        /// </summary>
        OptionVM viewModel => DataContext as OptionVM;

        /// <summary>
        /// The signature whose contents the editors currently hold; it is set only by
        /// SetSignatureEditorContent and is where UpdatePrevSignatureContent saves the edits.
        /// </summary>
        Signature prevSelectedSignature = null;

        /// <summary>
        /// Set once by the first editor to finish loading; until then list selection changes are
        /// ignored, and afterwards later editor loads do nothing.
        /// </summary>
        bool isHeaderFooterInitialized = false;
        #endregion

        #region Event
        /// <summary>
        /// True is raised when filling the editors starts, and false when the control is ready.
        /// </summary>
        public event EventHandler<bool> IsLoadingChanged;
        #endregion
        public SignatureOptionControl()
        {
            InitializeComponent();
        }

        #region Method
        async void CecSignatureEditor_EditorLoaded(object sender, EventArgs e)
        {
            if (sender is ContentEditorControl cec)
            {
                // The wait finishes before the flag is checked and set, so when both editors load,
                // only the first to finish initializes.
                await cec.WaitAsync();

                if (isHeaderFooterInitialized == false)
                {
                    // With no signatures loaded yet, only the options are initialized, the editors
                    // are left as they are, and loading is reported as finished.
                    if (viewModel.IsSignatureLoaded == false)
                    {
                        isHeaderFooterInitialized = true;
                        tlcSignatureList.AutoScrollOnSorting = false;
                        viewModel.InitializeHeaderFooterOption();

                        // Copying the delegate to a local before the null check keeps a handler
                        // that is removed in between from being invoked as null.
                        var eventHandler = IsLoadingChanged;

                        if (eventHandler != null)
                            eventHandler(this, false);
                    }
                    else
                    {
                        var eventHandler = IsLoadingChanged;

                        if (eventHandler != null)
                            eventHandler(this, true);

                        // The editors show the selected signature, then the window is no longer busy.
                        isHeaderFooterInitialized = true;
                        viewModel.InitializeHeaderFooterOption();
                        SetSignatureEditorContent();
                        eventHandler?.Invoke(this, false);
                    }

                }
            }
        }

        /// <summary>
        /// Waits for the list to settle before re-initializing the options and moving focus to the
        /// selected signature's row.
        /// </summary>
        async void TlcSignatureList_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (isHeaderFooterInitialized)
            {
                await tlcSignatureList.WaitAsync();

                viewModel.InitializeHeaderFooterOption();

                // Focus moves to the row of the signature the user selected.
                var selectedIndex = viewModel.Signatures.IndexOf(viewModel.SelectedSignature);
                var selectedRowHandle = tlcSignatureList.GetRowHandleByListIndex(selectedIndex);

                tlcSignatureList.View.SetFocusedRowHandle(selectedRowHandle);
            }
        }

        /// <summary>
        /// With no selection, both editors show the styled div followed by the placeholder text and
        /// are disabled.
        /// </summary>
        void SetSignatureEditorContent()
        {
            string prevSignatureName = GetDivWithFontStyle() + "SELECTSIGNATURE";

            cecHeaderSignatureEditor.SetHtmlText(viewModel.SelectedSignature?.Contents ?? prevSignatureName);

            cecFooterSignatureEditor.SetHtmlText(viewModel.SelectedSignature?.FooterContents ?? prevSignatureName);

            // Recording the shown signature lets a later UpdatePrevSignatureContent save edits to
            // it even after the selection has moved on.
            prevSelectedSignature = viewModel.SelectedSignature;

            cecHeaderSignatureEditor.IsEnabled = viewModel.SelectedSignature != null;
            cecFooterSignatureEditor.IsEnabled = viewModel.SelectedSignature != null;
        }        

        /// <summary>
        /// Nothing is saved when no signature has been shown yet; the header is read and stored
        /// before the footer is read.
        /// </summary>
        public async System.Threading.Tasks.Task UpdatePrevSignatureContent()
        {
            if (prevSelectedSignature != null)
            {
                prevSelectedSignature.Contents = GetNoneDivSignature(await cecHeaderSignatureEditor.GetHtmlText());

                prevSelectedSignature.FooterContents = GetNoneDivSignature(await cecFooterSignatureEditor.GetHtmlText());
            }
        }

        /// <summary>
        /// 서명 내용을 글꼴 스타일이 적용된 div로 감쌉니다.
        /// </summary>
        /// <param name="originContent">서명 내용</param>
        string GetNoneDivSignature(string originContent)
        {
            // Null or text with no closing div is wrapped whole; null adds nothing, giving the
            // styled div directly followed by "</div>".
            if (originContent != null && originContent.Contains("</div>"))
            {
                // When the text opens with "<div>", the first five characters are dropped and
                // that bare tag is replaced by the styled opening tag. For example, "<div>Hi</div>"
                // becomes the styled div plus "Hi</div>".
                if (originContent.StartsWith("<div>"))
                    return GetDivWithFontStyle() + originContent.Substring(5);

                // A full HTML document, recognized by its closing head tag, is stored unchanged.
                if (originContent.Contains("</head>"))
                    return originContent;

                return GetDivWithFontStyle() + originContent + "</div>";
            }
            else
            {
                return GetDivWithFontStyle() + originContent + "</div>";
            }

        }

        /// <summary>
        /// The view model's TextFontFamily and TextFontSize are inserted verbatim into the style
        /// attribute, joined by a semicolon and a space.
        /// </summary>
        string GetDivWithFontStyle()
        {
            return $@"<div style=""{viewModel.TextFontFamily}; {viewModel.TextFontSize}"">";
        }

        public void FocusSelectedSignature()
        {
            object obj = null;

            // The position in Signatures is a list index; the grid's row handle is looked up from
            // it, as sorting or filtering may put the signature on another row.
            int selectedIndex = viewModel.Signatures.IndexOf(viewModel.SelectedSignature);

            // A signature that is not in Signatures, or a null selection, leaves the grid's
            // selection unchanged.
            if (selectedIndex > -1)
            {
                obj = tlcSignatureList.GetRow(tlcSignatureList.GetRowHandleByListIndex(selectedIndex));

                tlcSignatureList.SelectedItem = obj;
                tlcSignatureList.CurrentItem = obj;
            }
        }

        /// <summary>
        /// A cancelled prompt returns null, and an empty name adds nothing.
        /// </summary>
        void SbAddSignature_Click(object sender, RoutedEventArgs e)
        {
            string signatureName = Windows.InputWindow.Show(MessageResource.NEWSIGNATURE, owner: Window.GetWindow(this));

            // 서명 이름 입력 팝업에서 OK를 선택한 경우에만 서명 추가
            if (signatureName != null && signatureName != string.Empty)
            {
                viewModel.AddNewSignature(signatureName);
            }
        }

        void BtnRemoveSignature_Click(object sender, RoutedEventArgs e)
        {
            // A signature with an empty or null name cannot be deleted, and deletion needs OK in a
            // confirmation whose default answer is Cancel.
            if (viewModel.SelectedSignature != null && string.IsNullOrEmpty(viewModel.SelectedSignature.Name) == false)
            {
                if (CustomMessageBox.Show(Window.GetWindow(this), string.Format(MessageResource.DELETESIGNATURE, viewModel.SelectedSignature.Name), MessageResource.SIGNATURE, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    viewModel.DeleteSelectedSignature();
                }
            }
        }

        void BtnRenameSignature_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.SelectedSignature != null)
            {
                // The prompt is prefilled with the current name; null or empty input leaves the
                // name unchanged.
                string signatureName = Windows.InputWindow.Show(MessageResource.SIGNATURENAME, string.Empty, viewModel.SelectedSignature.Name, Window.GetWindow(this));

                if (signatureName != null && signatureName != string.Empty)
                {
                    viewModel.RenameSignature(signatureName);
                }
            }
        }

        /// <summary>
        /// The bar-menu items reuse the button handlers, passing their sender and arguments
        /// through, which those handlers do not read.
        /// </summary>
        void SignatureRemove_ItemClick(object sender, ItemClickEventArgs e)
        {
            BtnRemoveSignature_Click(sender, e);
        }

        void SignatureRename_ItemClick(object sender, ItemClickEventArgs e)
        {
            BtnRenameSignature_Click(sender, e);
        }

        #endregion    

        void UcSignature_Loaded(object sender, RoutedEventArgs e)
        {
            if (viewModel.IsSignatureLoaded == false)
            {
                // When no signatures are loaded, this raises Click on the add button as though the
                // user pressed it.
                sbAddSignature.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }
    }
}
