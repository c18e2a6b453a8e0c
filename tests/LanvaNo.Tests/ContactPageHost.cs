// Test helper: ContactWebHandler (linked into the tests) reads the request and wraps its answer
// with the card windows' helpers, which live beside WPF code, and reaches the address book through
// the program's locator; these stand in for the members it calls, on the test's view model.
using Jaldevo.App.Web;
using LanvaNo.ViewModel.Contacts;
using System.Collections.Generic;

namespace LanvaNo.Windows.Card
{
    internal static class ParamReader
    {
        public static string GetValue(IReadOnlyDictionary<string, string> parameters, string name) => parameters.TryGetValue(name, out var value) ? value : null;
    }

    internal static class ApiParamsReader
    {
        public static IReadOnlyDictionary<string, string> GetParams(ApiParams param) => param.Params;
    }

    internal static class ApiParamsMapper
    {
        public static Newtonsoft.Json.Linq.JToken GetData(ApiParams param) => param.Data;
    }

    internal static class ApiResultFactory
    {
        public static ApiResult Empty() => ApiResult.Success();
    }

    internal static class ApiResultWrapper
    {
        public static ApiResult Wrap(object data) => ApiResult.Success(data);
    }
}

internal partial class ViewModelLocator
{
    public AddressBookVM ContactVM { get; set; }
}
