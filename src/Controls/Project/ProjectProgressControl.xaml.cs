using DevExpress.Xpf.Core;
using LanvaNo.Extensions.Project;
using LanvaNo.Types.Project;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// ProjectProgressControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProjectProgressControl : UserControl
    {
        public ProjectProgressControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ProjectItemProperty =
            DependencyProperty.Register("ProjectItem", typeof(ProjectItem), typeof(ProjectProgressControl), new PropertyMetadata(OnProjectItemChanged));

        public ProjectItem ProjectItem
        {
            get { return (ProjectItem)GetValue(ProjectItemProperty); }
            set { SetValue(ProjectItemProperty, value); }
        }

        /// <summary>
        /// Any change to ProjectItem, including a change to null, redraws the bar.
        /// </summary>
        private static void OnProjectItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as ProjectProgressControl;
            control?.Refresh();
        }

        public static readonly DependencyProperty IsOverGoalTimeProperty = DependencyProperty.Register("IsOverGoalTime", typeof(bool), typeof(ProjectProgressControl));
        public bool IsOverGoalTime
        {
            get { return (bool)GetValue(IsOverGoalTimeProperty); }
            set { SetValue(IsOverGoalTimeProperty, value); }
        }

        public void Refresh()
        {
            double? percent = null;

            // Clears the bar only when both planned dates are missing; if just one is set, the
            // later branches still run and rely on ToUtcIfEmpty for the missing one.
            if (this.ProjectItem?.PlanStartDateTime == null && this.ProjectItem?.PlanEndDateTime == null)
            {
                this.ClearProgress();
            }
            else if (this.ProjectItem.RealStartDateTime == null)
            {
                this.SetPlanProgress();
            }
            else if (this.ProjectItem.RealEndDateTime == null)
            {
                this.SetRunningProgress();
            }
            else
            {
                // Only the completed branch passes on a position; the other branches leave percent
                // null for UpdateProgressState.
                percent = this.SetCompletedProgress();
            }

            this.UpdateProgressState(percent);
        }

        private void ClearProgress()
        {
            this.SetPercentLabel(null);

            this.gColorGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
            this.gColorGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
            this.gColorGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
            this.gMarkerGrid.Visibility = Visibility.Collapsed;
            // Restores the equal star columns so the marker is centred again before its next use.
            this.gMarkerGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            this.gMarkerGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
        }

        private double? SetDateTimeColor(DateTime markDateTime, DateTime endDateTime, DateTime now)
        {
            var progressPosition = this.GetProgressPercent(now, endDateTime);
            var markPosition = this.GetProgressPercent(markDateTime, endDateTime);

            this.SetPercentLabel(progressPosition);

            // When the mark lies at or before the current position, the part between them is drawn
            // as the second segment; otherwise the first segment alone runs to the current
            // position.
            if (markPosition <= progressPosition)
            {
                this.gColorGrid.ColumnDefinitions[0].Width = new GridLength(markPosition, GridUnitType.Pixel);
                this.gColorGrid.ColumnDefinitions[1].Width = new GridLength(progressPosition - markPosition, GridUnitType.Pixel);
                // The three pixel widths always add up to 100, which matches the fixed Width of
                // bProgress.
                this.gColorGrid.ColumnDefinitions[2].Width = new GridLength(100 - progressPosition, GridUnitType.Pixel);
            }
            else
            {
                this.gColorGrid.ColumnDefinitions[0].Width = new GridLength(progressPosition, GridUnitType.Pixel);
                this.gColorGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                this.gColorGrid.ColumnDefinitions[2].Width = new GridLength(100 - progressPosition, GridUnitType.Pixel);
            }

            // No marker is drawn when the mark coincides with the end, and null is returned so the
            // caller sees no mark position.
            if (!markDateTime.Equals(endDateTime))
            {
                this.gMarkerGrid.ColumnDefinitions[0].Width = new GridLength(markPosition, GridUnitType.Pixel);
                this.gMarkerGrid.ColumnDefinitions[2].Width = new GridLength(100 - markPosition, GridUnitType.Pixel);
                this.gMarkerGrid.Visibility = Visibility.Visible;
                return markPosition;
            }

            this.gMarkerGrid.Visibility = Visibility.Collapsed;
            return null;
        }

        private void SetPercentLabel(double? value)
        {
            if (value.HasValue)
            {
                this.lblPercent.Text = string.Format("{0}%", Math.Round(value.Value));
                return;
            }

            this.lblPercent.Text = "";
        }

        /// <summary>
        /// Maps a time onto the 0–100 scale of a 100‑pixel bar, measured from the plan's start;
        /// e.g. 3 days into a 10‑day plan gives 30. Results outside the range are clamped.
        /// </summary>
        private double GetProgressPercent(DateTime startUtcDateTime, DateTime endUtcDateTime)
        {
            var px = 100.0;

            // Only whole units are produced, so the segment widths and the label agree with each
            // other.
            var span = (endUtcDateTime - this.PlanStart.ToUtcIfEmpty()).TotalDays;
            // A plan that ends where it starts has no span: a time at or past its end is all of it.
            if (span <= 0)
            {
                return startUtcDateTime >= endUtcDateTime ? px : 0;
            }
            var pos = Math.Round((px * (startUtcDateTime - this.PlanStart.ToUtcIfEmpty()).TotalDays) / span);
            return Math.Max(0, Math.Min(px, pos));
        }

        /// <summary>The plan runs from its planned start, or else (no editor sets one) from when the project was made.</summary>
        private DateTime? PlanStart => this.ProjectItem.PlanStartDateTime ?? this.ProjectItem.CreatedDate;
    
        /// <summary>Not started yet: the bar shows how much of the planned time has gone.</summary>
        private void SetPlanProgress()
        {
            var end = this.ProjectItem.PlanEndDateTime.ToUtcIfEmpty();
            this.SetDateTimeColor(end, end, DateTime.UtcNow);
            this.SetTimeLabels(null);
        }

        /// <summary>Under way: the mark is the real start, the bar runs to now.</summary>
        private void SetRunningProgress()
        {
            var start = this.ProjectItem.RealStartDateTime.ToUtcIfEmpty();
            this.SetDateTimeColor(start, this.ProjectItem.PlanEndDateTime.ToUtcIfEmpty(), DateTime.UtcNow);
            this.SetTimeLabels(start);
        }

        /// <summary>Finished: the bar runs to the real end; past the plan's end, the mark is the plan's end.</summary>
        private double? SetCompletedProgress()
        {
            var planEnd = this.ProjectItem.PlanEndDateTime.ToUtcIfEmpty();
            var realEnd = this.ProjectItem.RealEndDateTime.ToUtcIfEmpty();
            this.SetTimeLabels(realEnd);
            return this.SetDateTimeColor(planEnd, realEnd > planEnd ? realEnd : planEnd, realEnd);
        }

        private void SetTimeLabels(DateTime? markUtcDateTime)
        {
            this.lblStartTime.Text = this.PlanStart?.ToString("d") ?? "";
            this.lblEndTime.Text = this.ProjectItem.PlanEndDateTime?.ToString("d") ?? "";
            this.lblMarkTime.Text = markUtcDateTime?.ToLocalTime().ToString("d") ?? "";
        }

        /// <summary>The project is over its goal time when it ended, or is still going, after the plan's end.</summary>
        private void UpdateProgressState(double? percent)
        {
            var planEnd = this.ProjectItem?.PlanEndDateTime;
            var end = this.ProjectItem?.RealEndDateTime ?? DateTime.Now;
            this.IsOverGoalTime = planEnd != null && end > planEnd.Value;
        }
}
}
