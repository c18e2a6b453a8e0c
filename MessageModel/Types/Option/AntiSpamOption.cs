using System.Collections.ObjectModel;

namespace LanvaNo.Types.Option
{
    /// <summary>The anti-spam page: the rules whose senders are blocked.</summary>
    public class AntiSpamOption
    {
        public ObservableCollection<AntiSpamRule> Rules { get; set; } = new ObservableCollection<AntiSpamRule>();
    }
}
