/*
 * Holds a shared project's link and raises PropertyChanged for ShareUrl on every set, even when
 * the value is unchanged, so listeners hear about each assignment.
 */
using System.ComponentModel;

namespace LanvaNo.Types.Project
{
    /// <summary>A shared project's link page, as the server gives it.</summary>
    public class ProjectShareData : INotifyPropertyChanged
    {
        private string shareUrl;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ShareUrl
        {
            get => shareUrl;
            set
            {
                shareUrl = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShareUrl)));
            }
        }
    }
}
