/*
 * Serializes a createMessage request with the configured application code and access token and
 * posts it under the configured API URL, throwing unless the HTTP status is a success and the JSON
 * answer's status_code is 200.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Plugin.App.Interfaces;
using Plugin.App.Models;

namespace Plugin.App.Services
{
    /// <summary>
    /// Sends pushes through Pushwoosh's createMessage request, to the user named by the phone number.
    /// </summary>
    public class PushWooshService : IPushWooshService
    {
        /// <summary>
        /// Being static, this one client is shared by every instance.
        /// </summary>
        private static readonly HttpClient Client = new();
        private readonly JavaScriptSerializer _json = new();
        /// <summary>
        /// Read at each send, so later changes to this same object apply to the pushes that follow.
        /// </summary>
        private readonly PluginConfiguration _config;

        public PushWooshService(PluginConfiguration config)
        {
            _config = config;
        }

        public async Task SendPush(string phone, string title, string message)
        {
            var request = _json.Serialize(new
            {
                request = new
                {
                    application = _config.PushWooshApplicationCode,
                    auth = _config.PushWooshAccessToken,
                    notifications = new[]
                    {
                        new { send_date = "now", content = message, ios_title = title, android_header = title, users = new[] { phone } }
                    }
                }
            });
            using var response = await Client.PostAsync(new Uri(new Uri(_config.PushWooshApiUrl), "createMessage"),
                new StringContent(request, Encoding.UTF8, "application/json"));
            var answer = await response.Content.ReadAsStringAsync();
            response.EnsureSuccessStatusCode();

            // An HTTP 200 answer can still carry an error such as status_code 210;
            // JavaScriptSerializer gives the number as an int, which Equals compares with the
            // boxed 200.
            if (!_json.Deserialize<Dictionary<string, object>>(answer).TryGetValue("status_code", out var status) || !Equals(status, 200))
                throw new InvalidOperationException("Pushwoosh refused the push: " + answer);
        }
    }
}
