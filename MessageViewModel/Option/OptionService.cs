using LanvaNo.Types.Option;
using LanvaNo.ViewModel;
using System.Threading.Tasks;

namespace LanvaNo.ViewModule.Option
{
    /// <summary>The storage page's option as the options' store keeps it, for the storage dialogs.</summary>
    public partial class OptionService
    {
        public static OptionService Instance { get; } = new OptionService();

        /// <summary>The saved storage option, or its defaults (the data folder) when never saved.</summary>
        public StorageOption GetOption() => OptionStore.Load(OptionVM.StorageOptionName, OptionVM.DefaultStorageOption);

        public Task SetOptionAsync(StorageOption option) => Task.Run(() => OptionStore.Save(OptionVM.StorageOptionName, option));
    }
}
