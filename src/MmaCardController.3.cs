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
        // Each request is marshalled to the dispatcher at Input priority, so it runs on the UI
        // thread where the card view model can be touched.
        return DispatcherInvoker.ExecuteWithPriority(
            new Func<Task<ApiResult>>(context.Execute),
            DispatcherPriority.Input);
    }

    internal void EnsureAccess()
    {
        // Throws when called off the UI dispatcher thread.
        if (!Application.Current.Dispatcher.CheckAccess())
            throw new InvalidOperationException();
    }

    MmaManagerVM MmaManager => ViewModelSource.GetMasterViewModel<MmaManagerVM>();
}
