using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Web;
using LanvaNo.Data.Maria.Users;
using LanvaNo.Data.Maria;
using LanvaNo.Data.Maria.Users.Auth;
using LanvaNo.Types;
using LanvaNo.Types.Data;
using Newtonsoft.Json;
using LanvaNo.Types.Users;
using LanvaNo.Types.Enterprise;
using LanvaNo.Types.User.Org;
using LanvaNo.Service;
using LanvaNo.Types.Service;
using LanvaNo.Types.Bunker;
using LanvaNo.Types.Service.Popbill;
using LanvaNo.Types.QueryFilter;
using LanvaNo.Types.User.MyCalendar.Event;
using LanvaNo.Types.User.MyCalendar.Event.Recurrence;
using LanvaNo.Data.Maria.User.MyCalendar.Event;
using LanvaNo.Data.Maria.Customer;
using LanvaNo.Types.Customer;

public partial class EmailApiEndpoint
{
    public const string ApiSource = "Email";
    public bool IsAuthorized(ApiParams param) => param.Get("ApiSource").Equals("Email");

    public Task<ApiResult> Run(ApiParams param) => ApiRunner(this, param);

    private Task<ApiResult> SendEmail(ApiParams param)
    {
        var messages = JsonConvert.DeserializeObject<Dictionary<string, object>>(param.Get("messages"));

        foreach (var msg in messages)
        {
            Helpers.SendEmail(Helpers.IsTest ?  "tester@mail.example":msg.Key, msg.Value.ToString());
        }

        return Task.FromResult(ApiResult.Succeeded());
    }
}
