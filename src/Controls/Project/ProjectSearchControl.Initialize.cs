/*
 * Adds an async initialization step to the project search control that passes GetProject's result
 * to ProjectAction.RefreshData.
 */
using LanvaNo.Action.Project;
using LanvaNo.Converters.Project;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Project
{
    public partial class ProjectSearchControl : UserControl
    {
        private async Task InitializeAsync2()
        {
            // Awaiting makes any exception from RefreshData surface in the task returned to
            // callers of InitializeAsync2.
            await ProjectAction.RefreshData(GetProject());
        }
    }
}
