/*
 * Extends the DevExpress grid drag-drop manager so drag-over and drop are handled only when the
 * source is this manager's own grid. During drag-over it builds a read-only DraggingInfo string
 * from whether left Ctrl is held, how many rows are dragged and a context value.
 */
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Input;

namespace LanvaNo.Controls.Mail
{
    public partial class MailGridDragDropManager : GridDragDropManager
    {
        /// <summary>
        /// The key stays private so only this class can set DraggingInfo, while bindings read it
        /// through DraggingInfoProperty.
        /// </summary>
        private static readonly DependencyPropertyKey DraggingInfoPropertyKey;
        public static readonly DependencyProperty DraggingInfoProperty;
        public string DraggingInfo
        {
            get
            {
                return (string)GetValue(DraggingInfoProperty);
            }
            private set
            {
                SetValue(DraggingInfoPropertyKey, value);
            }
        }

        static MailGridDragDropManager()
        {
            DraggingInfoPropertyKey = DependencyProperty.RegisterReadOnly(StringResourceLoader.GetString(64707), typeof(string), typeof(MailGridDragDropManager), new PropertyMetadata(""));
            DraggingInfoProperty = DraggingInfoPropertyKey.DependencyProperty;
        }

        public MailGridDragDropManager()
        {
            InitializeComponent();
        }

        public override void OnDragOver(DragDropManagerBase sourceManager, UIElement source, Point pt)
        {
            if (GridControl == source)
            {
                base.OnDragOver(sourceManager, source, pt);
                // Only left Ctrl selects the copy wording, and this path always passes the
                // FolderGrid context.
                SetDraggingInfo(Keyboard.IsKeyDown(Key.LeftCtrl), sourceManager.DraggingRows.Count, MailDraggingInfoContext.FolderGrid);
            }
        }

        public void SetDraggingInfo(bool isCopy, int count, MailDraggingInfoContext context)
        {
            // Starts as null, so with a count of 1 or less and the TreeListMoveDeletedMail
            // context, DraggingInfo ends up null.
            string text3 = null;
            string action = (isCopy ? StringResourceLoader.GetString(62513) : StringResourceLoader.GetString(62529));
            string str = ((context == MailDraggingInfoContext.FolderGrid) ? StringResourceLoader.GetString(62526) : StringResourceLoader.GetString(62518));
            // With one dragged row the formatted count sentence is skipped, so at most the final
            // resource string is shown.
            if (count > 1)
            {
                text3 = string.Format(StringResourceLoader.GetString(62502), action, count, str);
                text3 += StringResourceLoader.GetString(62482);
            }
            if (context != MailDraggingInfoContext.TreeListMoveDeletedMail)
            {
                // C# concatenation treats a null text3 as empty, so this also works when the count
                // branch was skipped.
                text3 += StringResourceLoader.GetString(65042);
            }
            DraggingInfo = text3;
        }

        protected override void OnDrop(DragDropManagerBase sourceManager, UIElement source, Point pt)
        {
            // Drops coming from any other source are ignored rather than passed to the base class.
            if (GridControl == source)
            {
                base.OnDrop(sourceManager, source, pt);
            }
        }
    }
}
