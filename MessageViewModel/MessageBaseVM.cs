using LanvaNo.Types.Mail;
using System.Collections.ObjectModel;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// What every message in the program's lists has: its labels.
    /// </summary>
    public abstract partial class MessageBaseVM : ViewModelBase
    {
        public ObservableCollection<MailLabel> Labels { get; } = new ObservableCollection<MailLabel>();
    }
}
