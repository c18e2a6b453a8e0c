using Jaldevo.App.Controls;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace LanvaNo
{
    public partial class App
    {
        /// <summary>Posts an event to the control's page: {"event": name, "data": data}.</summary>
        public static Task PostEvent(BrowserControlBase control, string name, object data)
        {
            control.PostMessage(JsonConvert.SerializeObject(new { @event = name, data }));
            return Task.CompletedTask;
        }
    }
}
