using Jaldevo.App.Helpers;
using LanvaNo.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Jaldevo.App.Web
{
    /// <summary>
    /// The back-end server's client. Requests go to the server host of the active profile as JSON;
    /// an answer that is not a success carries the server's error text.
    /// </summary>
    public partial class WebClient
    {
        private static readonly WebClient instance = new WebClient();
        private static readonly HttpClient http = new HttpClient();

        public static WebClient GetInstance() => instance;

        /// <summary>The token of the signed-in session, sent with each request.</summary>
        public string SessionToken { get; set; }

        /// <summary>Raised after each request with what was sent and answered.</summary>
        public static event Action<CommunicatorLog> Communicated;

        public Task<T> GetAsync<T>(string path, string host = null) => SendAsync<T>(HttpMethod.Get, path, null, host);

        public Task<T> PostAsync<T>(string path, object body) => SendAsync<T>(HttpMethod.Post, path, body, null);

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body, string host)
        {
            // A host that is no web address (empty, or without http://) fails as the server's refusals do.
            host ??= UserProfile.Active.ServerHost;
            if (!Uri.TryCreate(host, UriKind.Absolute, out var hostUri) || (hostUri.Scheme != Uri.UriSchemeHttp && hostUri.Scheme != Uri.UriSchemeHttps))
                throw new WebClientException($"The server host \"{host}\" is not an http:// or https:// address.");
            var request = new HttpRequestMessage(method, new Uri(hostUri, path));
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            if (SessionToken != null)
                request.Headers.Add("X-Session-Token", SessionToken);

            var log = new CommunicatorLog { Method = method.Method, Url = request.RequestUri.ToString(), Created = DateTime.Now, Request = body == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)) };
            var watch = Stopwatch.StartNew();
            try
            {
                using var response = await http.SendAsync(request);
                var text = await response.Content.ReadAsStringAsync();
                log.Response = Encoding.UTF8.GetBytes(text);
                if (!response.IsSuccessStatusCode)
                {
                    string error = null;
                    try { error = JObject.Parse(text).Value<string>("error"); } catch (JsonException) { }
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && request.Headers.Contains("X-Session-Token"))
                        SessionRefused?.Invoke(error ?? response.ReasonPhrase);
                    throw new WebClientException(error ?? $"{(int)response.StatusCode} {response.ReasonPhrase}");
                }
                return JsonConvert.DeserializeObject<T>(text);
            }
            catch (Exception ex)
            {
                log.Error = ex.Message;
                throw;
            }
            finally
            {
                log.ResponseTime = watch.ElapsedMilliseconds;
                Communicated?.Invoke(log);
            }
        }
    }

    public class WebClientException : Exception
    {
        public WebClientException(string message) : base(message) { }
    }
}
