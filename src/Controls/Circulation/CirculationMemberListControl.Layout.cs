using System.Windows;

namespace LanvaNo.Controls.Circulation
{
    public partial class CirculationMemberListControl
    {
        public CirculationMemberListControl()
        {
            InitializeComponent();
            cdMemberTab.LoadLength(cdMemberTab.Name);
        }

        /// <summary>Shows the members of the circulation that the list focused.</summary>
        public void MemberList_GetSummarySource() => RefreshData();

        /// <summary>Shows the selected member's mail again in the new layout.</summary>
        public void HandleLayoutOptionSelected() => RefreshSelectedMessage();

        /// <summary>The member list takes the whole width, or gives the mail its place again.</summary>
        private void SbMemberExpander_Click(object sender, RoutedEventArgs e)
        {
            IsMemberExpanded = !IsMemberExpanded;
            if (IsMemberExpanded)
                cdMemberTab.Width = new GridLength(1, GridUnitType.Star);
            else
            {
                cdMemberTab.Width = new GridLength(250);
                cdMemberTab.LoadLength(cdMemberTab.Name);
            }
        }

        /// <summary>Keeps the member list's width the user dragged it to.</summary>
        private void GridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (!IsMemberExpanded)
                cdMemberTab.SaveLength(cdMemberTab.Name);
        }
    }
}
