// Stand-in plumbing for the servers that can't be had here: the HttpMessageHandler that the host's HttpClients send
// through, which hands each request to the in-process stand-in server of its base URL, and the routing those share.
// No request leaves the process.
using System.Collections.Specialized;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Calrara.Stubs
{
    public class StandInHttpHandler : HttpMessageHandler
    {
        private readonly Dictionary<string, StandInServer> servers = new();

        public void Serve(string baseUrl, StandInServer server) => servers[baseUrl] = server;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var url = request.RequestUri.GetLeftPart(UriPartial.Path);
            var (baseUrl, server) = servers.FirstOrDefault(s => url.StartsWith(s.Key, StringComparison.OrdinalIgnoreCase));
            return server is null
                ? Task.FromResult(new HttpResponseMessage(HttpStatusCode.BadGateway) { ReasonPhrase = $"No stand-in serves {url}" })
                : server.HandleAsync(request, url[baseUrl.Length..].TrimStart('/'));
        }
    }

    public class StandInException : Exception
    {
        public StandInException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    public record StandInRequest(GroupCollection Route, NameValueCollection Query, JToken Body, HttpRequestHeaders Headers)
    {
        public Guid Id => Guid.Parse(Route["id"].Value);

        public string Bearer => Headers.Authorization?.Scheme == "Bearer" ? Headers.Authorization.Parameter : null;
    }

    /// <summary>Answers the routes mapped on it, the first that fits; a handler returns the data to send, or throws StandInException.</summary>
    public abstract class StandInServer
    {
        private readonly List<(HttpMethod Method, Regex Path, Func<StandInRequest, object> Handle)> routes = new();

        protected void Map(HttpMethod method, string template, Func<StandInRequest, object> handle)
        {
            var pattern = Regex.Replace(Regex.Escape(template), @"\\\{(\w+)}", "(?<$1>[^/]*)");
            routes.Add((method, new Regex($"^{pattern}$", RegexOptions.IgnoreCase), handle));
        }

        internal async Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request, string path)
        {
            var text = request.Content is null ? null : await request.Content.ReadAsStringAsync();
            var body = string.IsNullOrEmpty(text) ? null : JsonConvert.DeserializeObject<JToken>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            foreach (var route in routes.Where(r => r.Method == request.Method))
            {
                var match = route.Path.Match(path);
                if (match.Success)
                {
                    try
                    {
                        return Reply(route.Handle(new StandInRequest(match.Groups, HttpUtility.ParseQueryString(request.RequestUri.Query), body, request.Headers)));
                    }
                    catch (StandInException e)
                    {
                        return Fail(e.StatusCode, e.Message);
                    }
                }
            }
            return Fail(HttpStatusCode.NotFound, $"No route {request.Method} {path}");
        }

        protected virtual HttpResponseMessage Reply(object data) => data is null
            ? new HttpResponseMessage(HttpStatusCode.NoContent)
            : new HttpResponseMessage(HttpStatusCode.OK) { Content = Json(data) };

        protected virtual HttpResponseMessage Fail(HttpStatusCode statusCode, string message) =>
            new(statusCode) { ReasonPhrase = message, Content = Json(new { error = new { message } }) };

        protected static HttpContent Json(object data) => new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

        protected static StandInException NotFound(string message) => new(HttpStatusCode.NotFound, message);
    }
}
