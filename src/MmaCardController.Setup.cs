/*
 * Builds the controller, runs each request through a per-call context handed to the dispatcher at
 * Input priority, and chooses between an own and a master analysis view model.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Jaldevo.App.Web;
using LanvaNo.ViewModel.Mma;

public partial class MmaCardController
{
    public MmaCardController()
    {
        cargoService = new DwtOptionApi();
    }

    public Task<ApiResult> Run(ApiParams parameters)
    {
        var context = new ApiCallContext();
        context.Controller = this;
        context.Request = parameters;
        // The context carries this controller and the parameters, so Execute can reach both once
        // dispatched.
        return DispatcherInvoker.ExecuteWithPriority(
            new Func<Task<ApiResult>>(context.Execute),
            DispatcherPriority.Input);
    }

    internal void EnsureAccess()
    {
        // Throws when called off the application's UI dispatcher thread.
        if (!Application.Current.Dispatcher.CheckAccess())
            throw new InvalidOperationException();
    }

    /// <summary>Answers the page's requests on the window's own analysis instead of the master one.</summary>
    public MmaCardController(MmaManagerVM viewModel) : this()
    {
        ownViewModel = viewModel;
    }

    private readonly MmaManagerVM ownViewModel;

    /// <summary>
    /// The parameterless constructor leaves ownViewModel null, so the master view model is used.
    /// </summary>
    MmaManagerVM MmaManager => ownViewModel ?? ViewModelSource.GetMasterViewModel<MmaManagerVM>();
}
