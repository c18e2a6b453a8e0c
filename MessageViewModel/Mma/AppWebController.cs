using LanvaNo.ViewModel.Mma;

namespace Jaldevo.App.Web
{
    /// <summary>A page handler that works on the program's master view models.</summary>
    public abstract class AppWebController
    {
        /// <summary>The master view model of the type, as the program made it.</summary>
        protected T ManagerVM<T>() => ViewModelSource.GetMasterViewModel<T>();

        /// <summary>A successful answer with the given data.</summary>
        protected static ApiResult Result(object data) => ApiResult.Success(data);
    }
}
