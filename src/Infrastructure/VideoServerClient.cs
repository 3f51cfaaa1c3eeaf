using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace DominationLicenseUpdater.Infrastructure
{
    /// <summary>
    /// Talks to a video server's licence service over plain HTTP: GET /license/info gives the
    /// server's description and its encoded licence request, POST /license sends a licence. The
    /// password goes in the X-Password header; a refusal comes back as an error status whose body
    /// is the server's message.
    /// </summary>
    public static class VideoServerClient
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        public static async Task<(ServerDescription Description, string LicenseInfo)> GetLicenseInfoAsync(
            ConnectionInfo connectionInfo)
        {
            var json = JsonNode.Parse(await SendAsync(connectionInfo, HttpMethod.Get, "license/info", null));
            return (json["Description"].Deserialize<ServerDescription>(), (string)json["LicenseInfo"]);
        }

        /// <summary>
        /// Returns the server's message when it accepts the licence; throws with it when it refuses.
        /// </summary>
        public static Task<string> ApplyLicenseAsync(ConnectionInfo connectionInfo, string license)
        {
            return SendAsync(connectionInfo, HttpMethod.Post, "license", license);
        }

        private static async Task<string> SendAsync(ConnectionInfo connectionInfo, HttpMethod method, string path,
            string body)
        {
            using var request = new HttpRequestMessage(method,
                $"http://{connectionInfo.Host}:{connectionInfo.Port}/{path}");
            request.Headers.Add("X-Password", connectionInfo.Password);
            if (body != null)
                request.Content = new StringContent(body);

            using var response = await Http.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException(text);

            return text;
        }
    }
}
