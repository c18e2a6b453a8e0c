using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// The signature window's use of the options: the signatures loaded once it shows, saved by
    /// its Save and Apply, and the signature chosen there.
    /// </summary>
    public partial class OptionVM
    {
        /// <summary>The signature selected when the window last saved; null until then.</summary>
        public int? SelectedSignatureId { get; private set; }

        /// <summary>The signature page's busy state, the same as the options window's.</summary>
        public bool IsLoading { get => IsBusy; set => IsBusy = value; }

        /// <summary>Loads the signatures and the compose page's font that their editors use.</summary>
        public async void Loading()
        {
            IsBusy = true;
            try
            {
                await Task.WhenAll(LoadMailComposeOption(), LoadMailSignature());
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>Keeps the signatures and takes the selected one as the chosen signature.</summary>
        public async Task Save()
        {
            await SaveMailSignature();
            SelectedSignatureId = SelectedSignature?.Id;
        }
    }
}
