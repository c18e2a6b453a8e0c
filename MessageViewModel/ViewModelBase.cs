/*
 * Gives view models change notification: a property setter calls SetProperty, which stores the
 * value and raises PropertyChanged only when the value differs. RaisePropertyChanged can also be
 * called directly for a derived value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// Raises PropertyChanged for the view models' bound properties.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the type's default equality, so setting 5 over 5 returns false and raises
            // nothing; for a reference type without an Equals override, only a different instance
            // counts as a change.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name; with no subscribers the event
            // is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
