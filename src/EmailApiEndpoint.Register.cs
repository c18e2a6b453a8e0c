using LanvaNo.Controls.Vessel;
using System.Runtime.CompilerServices;

public partial class EmailApiEndpoint
{
    /// <summary>The mail layer takes the vessel page's mail requests (those whose ApiSource is "Email").</summary>
    [ModuleInitializer]
    internal static void Register()
    {
        var endpoint = new EmailApiEndpoint();
        EmailRequestHandler.Accepts = endpoint.IsAuthorized;
        EmailRequestHandler.Handler = endpoint.Run;
    }
}
