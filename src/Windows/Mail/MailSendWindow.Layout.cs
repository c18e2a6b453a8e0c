/*
 * Builds the compose window in code: each control is wired to its handler, then the rows are
 * docked top to bottom so the editor, added last, fills the rest.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using LanvaNo.Controls;
using LanvaNo.Controls.Mail;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// The compose window's layout, built in code (the window has no XAML): the tool bar, the
    /// sender, To, Cc and Bcc, the subject, the meeting fields, the attachments and the editor.
    /// </summary>
    public partial class MailSendWindow
    {
        private void InitializeComponent()
        {
            bwSend = this;
            Width = 900;
            Height = 700;

            SimpleButton Button(string content, RoutedEventHandler click)
            {
                var button = new SimpleButton { Content = content, Margin = new Thickness(2) };
                button.Click += click;
                return button;
            }
            DockPanel Row(UIElement label, UIElement editor)
            {
                var row = new DockPanel { Margin = new Thickness(2) };
                DockPanel.SetDock(label, Dock.Left);
                row.Children.Add(label);
                row.Children.Add(editor);
                DockPanel.SetDock(row, Dock.Top);
                return row;
            }

            sbHelp = Button("?", SbHelp_Click);
            sbSignature = new DropDownButton { Content = "Signature", PopupContent = new StackPanel(), Margin = new Thickness(2) };
            sbSignature.Click += SbSignature_Click;
            sbNonSignature = Button("No signature", SbNonSignature_Click);
            sbMeeting = Button("Meeting", SbMeeting_Click);
            sbHighPriority = Button("High priority", SbHighPriority_Click);
            sbCreateTonnage = Button("New tonnage", CardItemListEdit_CreateTonnageButtonClicked);
            sbCreateCargo = Button("New cargo", CardItemListEdit_CreateCargoButtonClicked);
            sbCreateTc = Button("New TC", CardItemListEdit_CreateTcButtonClicked);
            sbImportCard = Button("Cards...", CardItemListEdit_ImportCardButtonClicked);
            sbImportVessel = Button("Vessels...", CardItemListEdit_ImportVesselButtonClicked);
            sbAddCard = new DropDownButton
            {
                Content = "Cards",
                Margin = new Thickness(2),
                PopupContent = new StackPanel { Children = { sbCreateTonnage, sbCreateCargo, sbCreateTc, sbImportCard, sbImportVessel } },
            };
            sbRecommend = Button("Recommend", SbRecommend_Click);

            var toolBar = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (UIElement item in new UIElement[] { Button("Send", SbSend_Click), Button("Save", SbSave_Click), Button("Attach", SbAttachment_Click),
                sbSignature, sbNonSignature, sbHighPriority, sbMeeting, sbAddCard, sbRecommend, sbHelp, Button("Close", ButtonClose_Click) })
                toolBar.Children.Add(item);
            toolBar.MouseLeftButtonDown += ToolBar_MouseLeftButtonDown;
            DockPanel.SetDock(toolBar, Dock.Top);

            cbeFrom = new ComboBoxEdit();
            cbeFrom.CustomDisplayText += CbeFrom_CustomDisplayText;
            cbeFrom.EditValueChanged += CbeFrom_EditValueChanged;
            cbeFrom.EditValueChanged += ditFrom_EditValueChanged;
            sbFromOption = Button("From...", SbFromOption_Click);
            var fromRow = Row(sbFromOption, cbeFrom);

            sbAddContactToTo = new DropDownButton { Content = "To", Margin = new Thickness(2) };
            sbAddContactToTo.Click += SbAddContactToTo_Click;
            mleTo = new MailAddressListEdit();
            var toRow = Row(sbAddContactToTo, mleTo);

            sbAddContactToCC = new DropDownButton { Content = "Cc", Margin = new Thickness(2) };
            sbAddContactToCC.Click += SbAddContactToCC_Click;
            mleCc = new MailAddressListEdit();
            var bccButton = new ButtonInfo { Name = "BccSettingButton", Content = "Bcc" };
            bccButton.Click += BiBcc_Click;
            mleCc.Buttons.Add(bccButton);
            dpCc = Row(sbAddContactToCC, mleCc);

            sbAddContactToBCC = new DropDownButton { Content = "Bcc", Margin = new Thickness(2) };
            sbAddContactToBCC.Click += SbAddContactToBCC_Click;
            mleBcc = new MailAddressListEdit();
            dpBcc = Row(sbAddContactToBCC, mleBcc);
            dpBcc.Visibility = Visibility.Collapsed;

            teSubject = new TextEdit();
            teSubject.KeyDown += TeSubject_KeyDown;
            var subjectRow = Row(new Label { Content = "Subject" }, teSubject);

            tdteMeetingDateStart = new MessageUtcDateTimeEdit();
            tdteMeetingDateEnd = new MessageUtcDateTimeEdit();
            teMeetingLocation = new TextEdit();
            dpMeeting = Row(new StackPanel { Orientation = Orientation.Horizontal, Children = { tdteMeetingDateStart, tdteMeetingDateEnd } }, teMeetingLocation);

            sbAddAttachment = Button("Attach", SbAddAttachment_Click);
            malcAttachment = new MailAttachmentListControl { AllowDrop = true };
            malcAttachment.RemoveClick += MalcAttachment_RemoveClick;
            malcAttachment.DragOver += MalcAttachment_DragOver;
            malcAttachment.DragLeave += MalcAttachment_DragLeave;
            malcAttachment.Drop += MalcAttachment_Drop;
            bAttachmentBorder = new Border { BorderThickness = new Thickness(1), Child = malcAttachment };
            gbAttachment = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition() } };
            Grid.SetColumn(bAttachmentBorder, 1);
            gbAttachment.Children.Add(sbAddAttachment);
            gbAttachment.Children.Add(bAttachmentBorder);
            DockPanel.SetDock(gbAttachment, Dock.Top);

            mecEditorControl = new ContentEditorControl();
            mecEditorControl.EditorLoaded += MecEditorControl_EditorLoaded;
            mecEditorControl.ContentChanged += MecEditorControl_ContentChanged;
            mecEditorControl.GotFocus += MecEditorControl_GotFocus;

            DockPanel = new DockPanel();
            foreach (UIElement item in new UIElement[] { toolBar, fromRow, toRow, dpCc, dpBcc, subjectRow, dpMeeting, gbAttachment, mecEditorControl })
                DockPanel.Children.Add(item);
            loadingDecorator = new LoadingDecorator { Content = DockPanel };
            WaitIndicator = new WaitIndicator();
            Content = new Grid { Children = { loadingDecorator, WaitIndicator } };

            Loaded += BaseWindow_Loaded;
            Closing += BaseWindow_Closing;
            Closed += BaseWindow_Closed;
            PreviewKeyDown += BaseWindow_PreviewKeyDown;
            SizeChanged += BwSend_SizeChanged;
        }
    }
}
