using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Jaldevo.App.Web
{
    /// <summary>
    /// One page request on its way to a handler: the action names the handler's method (in any
    /// case; not its entry, Run), which takes the request or nothing; its answer, or its value as
    /// a successful answer, goes back. An action that no method answers is refused.
    /// </summary>
    public class ApiCallContext
    {
        /// <summary>The handler's own entry, which hands the requests here; no action names it.</summary>
        private const string EntryName = "Run";

        public object Controller { get; set; }

        public ApiParams Request { get; set; }

        public async Task<ApiResult> Execute()
        {
            var method = Controller.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => string.Equals(m.Name, Request.Action, StringComparison.OrdinalIgnoreCase) && m.Name != EntryName
                    && !m.ContainsGenericParameters && IsAnswer(m.ReturnType))
                .FirstOrDefault(m => m.GetParameters().Length == 0
                    || (m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(ApiParams)))
                ?? throw new ApiParamsException($"Unknown action '{Request.Action}'.");

            return await InvokeAsync(method, Controller, method.GetParameters().Length == 0 ? null : new object[] { Request });
        }

        /// <summary>
        /// Runs a handler's method and gives its answer: an ApiResult as it is, any other value (a
        /// task's result once it has run) as a successful answer; the method's own exception is
        /// thrown as it was.
        /// </summary>
        public static async Task<ApiResult> InvokeAsync(MethodInfo method, object target, object[] arguments)
        {
            object value;
            try
            {
                value = method.Invoke(target, arguments);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            if (value is Task task)
            {
                await task;
                value = method.ReturnType.GetProperty("Result")?.GetValue(task);
            }
            return value as ApiResult ?? ApiResult.Success(value);
        }

        private static bool IsAnswer(Type type) => type == typeof(ApiResult) || typeof(Task).IsAssignableFrom(type);
    }
}
