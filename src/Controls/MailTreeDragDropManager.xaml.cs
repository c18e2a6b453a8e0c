/*
 * A DevExpress tree-list drag-and-drop manager that exposes text settings for the drag feedback
 * and tracks whether a drag should count as a copy. When a drag starts and the action indicator is
 * visible, it reads the left Ctrl key into IsCopyDraggingAction. The first time this happens, it
 * also hooks key handlers on the tree view, which then keep that flag current as Ctrl is pressed
 * or released mid-drag. TransformDraggingInfo shortens multi-line drag info to a set number of
 * lines.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using System.Windows.Input;


namespace LanvaNo.Controls
{
    /// <summary>
    /// MailTreeDragDropManager.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailTreeDragDropManager : TreeListDragDropManager
    {
        /// <summary>
        /// Defaults to 5 lines, the cap applied in TransformDraggingInfo.
        /// </summary>
        public static readonly DependencyProperty MaxDraggingInfoVisibleLineCountProperty =
            DependencyProperty.Register(nameof(MaxDraggingInfoVisibleLineCount), typeof(int), typeof(MailTreeDragDropManager), new PropertyMetadata(5));

        public static readonly DependencyProperty DropDisabledMessageProperty =
            DependencyProperty.Register(nameof(DropDisabledMessage), typeof(string), typeof(MailTreeDragDropManager), new PropertyMetadata("Drop cancel message"));

        public static readonly DependencyProperty DraggingActionProperty =
            DependencyProperty.Register(nameof(DraggingAction), typeof(string), typeof(MailTreeDragDropManager), new PropertyMetadata("Move message"));

        public static readonly DependencyProperty DraggingInfoProperty =
            DependencyProperty.Register(nameof(DraggingInfo), typeof(string), typeof(MailTreeDragDropManager), new PropertyMetadata(""));
        
        public static readonly DependencyProperty CopyDraggingActionProperty =
            DependencyProperty.Register(nameof(CopyDraggingAction), typeof(string), typeof(MailTreeDragDropManager));

        /// <summary>
        /// Readable from bindings, but only this class sets it through the private setter, using
        /// the left Ctrl key state.
        /// </summary>
        public static readonly DependencyProperty IsCopyDraggingActionProperty =
            DependencyProperty.Register(nameof(IsCopyDraggingAction), typeof(bool), typeof(MailTreeDragDropManager), new PropertyMetadata(false));

        public int MaxDraggingInfoVisibleLineCount
        {
            get { return (int)GetValue(MaxDraggingInfoVisibleLineCountProperty); }
            set { SetValue(MaxDraggingInfoVisibleLineCountProperty, value); }
        }

        public string DropDisabledMessage
        {
            get { return (string)GetValue(DropDisabledMessageProperty); }
            set { SetValue(DropDisabledMessageProperty, value); }
        }

        public string DraggingAction
        {
            get { return (string)GetValue(DraggingActionProperty); }
            set { SetValue(DraggingActionProperty, value); }
        }

        public string DraggingInfo
        {
            get { return (string)GetValue(DraggingInfoProperty); }
            set { SetValue(DraggingInfoProperty, value); }
        }

        public string CopyDraggingAction
        {
            get { return (string)GetValue(CopyDraggingActionProperty); }
            set { SetValue(CopyDraggingActionProperty, value); }
        }

        public bool IsCopyDraggingAction
        {
            get { return (bool)GetValue(IsCopyDraggingActionProperty); }
            private set { SetValue(IsCopyDraggingActionProperty, value); }
        }

        public MailTreeDragDropManager()
        {
            this.InitializeComponent();
        }

        private void TreeListDragDropManager_StartDrag(object sender, TreeListStartDragEventArgs e)
        {
            // When the action indicator is hidden, neither the key hooks nor the copy flag are
            // touched.
            if (this.ActionIndicator.IsVisible)
            {
                // The flag is set only once per manager, so the key handlers are attached only to
                // the view of the first qualifying drag.
                if (isAttachedKeyDownEvent == false)
                {
                    e.View.PreviewKeyUp += TreeListView_PreviewKeyUp;
                    e.View.PreviewKeyDown += TreeListView_PreviewKeyDown;
                    isAttachedKeyDownEvent = true;
                }

                // Takes the key state at the moment the drag starts; the key handlers update it
                // afterwards.
                IsCopyDraggingAction = Keyboard.IsKeyDown(Key.LeftCtrl);
            }
        }

        private void TreeListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the left Ctrl key is checked; the right Ctrl key does not switch to copy.
            if (e.Key == Key.LeftCtrl)
                IsCopyDraggingAction = true;
        }

        private void TreeListView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl)
                IsCopyDraggingAction = false;
        }


        private bool isAttachedKeyDownEvent;

        /// <summary>
        /// Splits the text on "\r\n", dropping empty lines, and counts the pieces. A null input
        /// gives a null count, the comparison is false, and null is returned unchanged. Text within
        /// the limit is returned exactly as given, empty lines included.
        /// </summary>
        private string TransformDraggingInfo(string draggingInfo)
        {
            var matchedInfo = draggingInfo?.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries); ;
            var attachedInfoCount = matchedInfo?.Count() ?? default(int?);

            if (!(attachedInfoCount > this.MaxDraggingInfoVisibleLineCount))
                return draggingInfo;

            // For example, with seven lines and a cap of 5, the result is the first five lines
            // plus a "..." line, six lines in all, joined with Environment.NewLine.
            return string.Join(Environment.NewLine, matchedInfo.Take(this.MaxDraggingInfoVisibleLineCount).Append("..."));
        }
    }
}
