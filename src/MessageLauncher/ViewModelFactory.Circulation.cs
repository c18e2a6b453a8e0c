using LanvaNo.ViewModel.Circulation;
using System;

namespace MessageLauncher
{
    /// <summary>The circulation tab's part of the composition root.</summary>
    public partial class ViewModelFactory
    {
        private Lazy<CirculationVM> circulationVM;

        /// <summary>
        /// The circulation tab over the circulation store; its mails go out through
        /// MailCirculationManager, where the mail layer plugs in its send path.
        /// </summary>
        public CirculationVM CirculationVM => Resolve(circulationVM ??= new Lazy<CirculationVM>(() => new CirculationVM(CirculationManager, MailCirculationManager)));
    }
}
