using System.Threading.Tasks;

namespace LanvaNo.Message
{
    /// <summary>The program's services that the controls reach by name.</summary>
    public static class Services
    {
        public static ServiceLocator Locator { get; } = new ServiceLocator();

        public sealed class ServiceLocator
        {
            private readonly AlertMessageService alertMessageService = new AlertMessageService();

            public AlertMessageService GetAlertMessageService() => alertMessageService;
        }

        /// <summary>
        /// Alert texts by their code (EMM008 …). They stand in the program's string table, which
        /// this source does not hold: an absent code gives "".
        /// </summary>
        public sealed class AlertMessageService
        {
            public Task<string> GetAlertMessage(string code) => Task.FromResult(LanvaNo.Properties.Resources.ResourceManager.GetString(code) ?? "");
        }
    }
}
