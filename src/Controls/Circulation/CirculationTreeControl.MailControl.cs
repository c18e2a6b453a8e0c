namespace LanvaNo.Controls.Circulation
{
    /// <summary>The member that the mail tab (MailControl) calls.</summary>
    public partial class CirculationTreeControl
    {
        /// <summary>Rebuilds the tree's rows from its folders on the dispatcher.</summary>
        public void DispatchForceRefresh() => Dispatcher.InvokeAsync(() => treeListControl.RefreshData());
    }
}
