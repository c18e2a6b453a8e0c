/*
 * Sends a batch of emails from a JSON object in the "messages" parameter, and accepts requests
 * only when their ApiSource parameter is "Email".
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Types;
using Newtonsoft.Json;

public partial class EmailApiEndpoint
{
    public const string ApiSource = "Email";
    public bool IsAuthorized(ApiParams param) => param.Get("ApiSource").Equals("Email");

    public Task<ApiResult> Run(ApiParams param) => ApiRunner(this, param);

    private Task<ApiResult> SendEmail(ApiParams param)
    {
        // Each key of the JSON object is passed as the address argument and each value's string
        // form as the body.
        var messages = JsonConvert.DeserializeObject<Dictionary<string, object>>(param.Get("messages"));

        foreach (var msg in messages)
        {
            // In test mode every message goes to one fixed test address, whatever its key.
            Helpers.SendEmail(Helpers.IsTest ?  "tester@mail.example":msg.Key, msg.Value.ToString());
        }

        return Task.FromResult(ApiResult.Success());
    }
}
