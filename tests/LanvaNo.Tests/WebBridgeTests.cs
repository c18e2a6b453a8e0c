/*
 * Feeds raw JSON request strings to ApiRequestDispatcher.DispatchAsync with an inline handler,
 * then parses the returned JSON and checks its id, result flag and data or message.
 */
using Jaldevo.App.Web;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    public class WebBridgeTests
    {
        /// <summary>
        /// Target type for RequestBinder.Bind; a bad count is expected to produce an error naming
        /// this type.
        /// </summary>
        private class SaveRequestObj
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public async Task Request_ReachesHandlerWithActionAndTypedParameters_AndAnswerCarriesItsId()
        {
            var reply = JObject.Parse(await ApiRequestDispatcher.DispatchAsync(
                "{\"id\":\"7\",\"action\":\"save\",\"data\":{\"name\":\"Ever Given\",\"count\":3}}",
                param =>
                {
                    Assert.Equal("save", param.Action);
                    Assert.True(param.Is("name", "Ever Given"));
                    var request = RequestBinder.Bind<SaveRequestObj>(param.Data);
                    // Both reads of count are summed: 3 from the bound object plus 3 from GetValue
                    // gives the 6 checked below.
                    return Task.FromResult(ApiResult.Success(request.Count + param.GetValue<int>("count")));
                }));

            Assert.Equal("7", (string)reply["id"]);
            Assert.True((bool)reply["result"]);
            Assert.Equal(6, (int)reply["data"]);
        }

        /// <summary>
        /// Each case gives a request, the id its reply should echo, and a fragment its message
        /// should contain; unparseable text should come back with a null id.
        /// </summary>
        [Theory]
        [InlineData("{\"id\":\"8\",\"action\":\"save\",\"data\":{\"name\":\"x\",\"count\":\"many\"}}", "8", "SaveRequestObj")]
        [InlineData("{\"id\":\"9\",\"action\":\"save\",\"data\":{}}", "9", "count")]
        [InlineData("not json", null, "not a JSON object")]
        public async Task Request_WhoseParametersDoNotFit_IsAnsweredWithAnError(string request, string id, string messagePart)
        {
            var reply = JObject.Parse(await ApiRequestDispatcher.DispatchAsync(request, param =>
            {
                // A text count such as "many" is expected to fail here.
                var bound = RequestBinder.Bind<SaveRequestObj>(param.Data);
                return Task.FromResult(ApiResult.Success(param.GetValue<int>("count")));
            }));

            Assert.Equal(id, (string)reply["id"]);
            Assert.False((bool)reply["result"]);
            Assert.Contains(messagePart, (string)reply["message"]);
        }
    }
}
