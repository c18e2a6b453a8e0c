using Jaldevo.App.Windows;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Vessel;
using LanvaNo.Windows.Card;
using LanvaNo.Windows.Vessel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

/// <summary>Runs work on the UI thread without waiting for it.</summary>
public static class UiDispatcher
{
    public static void RunInDispatcher(Action action) => Jaldevo.App.Web.DispatcherInvoker.Post(action);

    /// <summary>Runs the action on the UI thread once the current work is done.</summary>
    public static void Post(Action action) => RunInDispatcher(action);

    public static void RunInDispatcherAsync(Func<Task> action) => RunInDispatcher(async () => await action());
}

/// <summary>The signed-in user's settings as the pages need them.</summary>
public class CurrentUserProvider
{
    public static CurrentUserProvider Current { get; } = new CurrentUserProvider();

    public static MessagesContext.PageUser GetCurrentUser() => MessagesContext.CurrentUser;

    public bool IsLightTheme => !OptionStore.Load<GeneralOption>("General").IsDarkTheme;
}

public static class MainWindowProvider
{
    public static Window GetMainWindow() => Application.Current.MainWindow;
}

/// <summary>Makes a tonnage card for a vessel of the list: the card editor opens with the vessel's particulars.</summary>
public static class VesselTonnageCardFactory
{
    public static ICardItem Create(Jaldevo.Types.Vessel vessel, Window owner)
    {
        var item = new TonnageItem
        {
            VesselId = vessel.Id,
            VesselName = vessel.VesselName,
            Dwt = (int)vessel.Dwt,
            Built = vessel.Built == 0 ? null : vessel.Built,
            ImoNumber = vessel.Imo,
        };
        return CardEditWindow.OpenWithItemAsDialog(item, owner);
    }
}

namespace LanvaNo.Controls.Vessel
{
    /// <summary>Changes of where the program keeps its data.</summary>
    public class ServiceLoader
    {
        public static ServiceLoader Default { get; } = new ServiceLoader();

        /// <summary>Raised when the vessel list's folder changes (old path, new path).</summary>
        public event Func<object, (string OldVesselPath, string NewVesselPath), Task> OnVesselPathChangedEvent;

        public Task RaiseVesselPathChanged(string oldPath, string newPath)
            => OnVesselPathChangedEvent?.Invoke(this, (oldPath, newPath)) ?? Task.CompletedTask;
    }

    public static class QueryString
    {
        /// <summary>"?name=value&…", or empty for no parameters.</summary>
        public static string Create(Dictionary<string, string> parameters)
            => parameters.Count == 0 ? string.Empty : "?" + Jaldevo.App.Web.PageAddress.Query(parameters);
    }

    /// <summary>The program's folders.</summary>
    public static class Directories
    {
        /// <summary>The pages folder beside the program.</summary>
        public static string Agent => Jaldevo.App.Web.PageAddress.Folder;
    }

    public static class NullOrEmptyExtensions
    {
        public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);
    }

    public static class OwnerWindowResolver
    {
        public static Window Resolve(DependencyObject element) => Window.GetWindow(element) ?? Application.Current.MainWindow;
    }

    public static class MessageBoxDialogHelper
    {
        public static bool Confirm(Window owner, string message)
            => MessageBox.Show(owner, message, Jaldevo.App.LanvaNo.CommonCaption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
    }

    /// <summary>The vessel's particulars editor, opened from the vessel page.</summary>
    public static class VesselDataEditorForm
    {
        public static void OpenTonnageForm(int vesselId, string imoNumber, string vesselName, Window owner)
            => VesselEditWindow.Open(vesselId, null, false, owner);
    }

    /// <summary>
    /// The vessel wizard: the editor of the list's vessel that the card is about (by the card's
    /// vessel id, else by its IMO number), whose particulars the user changes; a card about no
    /// vessel of the list starts a new vessel with the values.
    /// </summary>
    public static class WizardForm
    {
        public static async void OpenWizardForm(Window owner, string imoNumber, string vesselName, int? vesselId)
        {
            var vessel = await Jaldevo.Types.Vessel.FindCardVessel(MessageCore.Globals.Instance.MessageVesselManager, vesselId, imoNumber);
            if (vessel != null)
                VesselEditWindow.Open(vessel.Id, null, false, owner);
            else
                VesselEditWindow.OpenWithValues(new Jaldevo.Types.Vessel { Imo = imoNumber, VesselName = vesselName }, owner);
        }
    }
}

namespace LanvaNo.MessageCore
{
    /// <summary>The program's shared view models, as the windows reach them.</summary>
    public class Globals
    {
        public static Globals Instance { get; } = new Globals();

        public LanvaNo.ViewModel.Vessel.VesselManagerVM MessageVesselManager => MessagesExtension.GetService<LanvaNo.ViewModel.Vessel.VesselManagerVM>();
    }
}
