/*
 * Calls the licence API through the named "apiAuth" HttpClient using a bearer token. GetTokenAsync
 * exchanges the configured client ID and secret for a token with Basic authentication. It caches
 * the token in a static field shared by every instance until the computed expiry. The two
 * MakeAuthenticatedRequestAsync overloads attach that token, send optional JSON content, and turn
 * failures into logged default results rather than exceptions. LicenceIsValid uses the generic
 * overload to read a bool.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Nop.Core.Domain.Logging;
using Nop.Services.Logging;

namespace Nop.Plugin.Payments.MultiSafepay.Services
{
    public class ApiService
    {
        private readonly MultiSafepaySettings _multiSafepaySettings;

        private readonly JsonSerializerOptions _jsonSerializerOptions;
        private readonly IHttpClientFactory _clientFactory;
        private readonly ILogger _logger;

        /// <summary>
        /// Static, so one cached token is shared by all ApiService instances. InvalidateToken
        /// clears it, and GetTokenAsync replaces it after it expires.
        /// </summary>
        private static ApiAuthToken _apiAuthToken = null;

        public ApiService(MultiSafepaySettings multiSafepaySettings, JsonSerializerOptions jsonSerializerOptions, IHttpClientFactory clientFactory, ILogger logger)
        {
            _multiSafepaySettings = multiSafepaySettings;
            _jsonSerializerOptions = jsonSerializerOptions;
            _clientFactory = clientFactory;
            _logger = logger;
        }
        public void InvalidateToken()
        {
            _apiAuthToken = null;
        }

        /// <summary>
        /// Returns false when the API says so, and also when the request fails, the status is not
        /// successful, or the body is not a JSON bool, because the generic request then returns
        /// default(bool).
        /// </summary>
        public async Task<bool> LicenceIsValid()
        {
            return await MakeAuthenticatedRequestAsync<bool>(HttpMethod.Get, "licence/multisafepay");
        }

        #region General methods

        /// <summary>
        /// A null cached token makes the lifted comparison false, so the first call always requests
        /// a new token.
        /// </summary>
        public async Task<string> GetTokenAsync()
        {
            // If we still have a valid token, return it
            if (_apiAuthToken?.Expires_at > DateTime.Now)
            {
                return _apiAuthToken.Access_token;
            }

            var client = _clientFactory.CreateClient("apiAuth");

            // The Basic credentials are "clientId:clientSecret" as ASCII, Base64-encoded as the
            // HTTP Basic scheme requires.
            var authString = $"{_multiSafepaySettings.GalririxClientId}:{_multiSafepaySettings.GalririxClientSecret}";
            var authBytes = System.Text.Encoding.ASCII.GetBytes(authString);

            // Set on the client's default headers. The factory returns a new HttpClient on each
            // CreateClient call, so this header stays on this client.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authBytes));

            // The relative path resolves against the client's base address configured at startup.
            var request = new HttpRequestMessage(HttpMethod.Post, "Authentication");
            var response = await client.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                _apiAuthToken = await JsonSerializer.DeserializeAsync<ApiAuthToken>(await response.Content.ReadAsStreamAsync(), _jsonSerializerOptions);
                // Expires_in is taken as minutes in local time. For example, 60 received at 10:00
                // keeps the token cached until 11:00.
                _apiAuthToken.Expires_at = DateTime.Now.AddMinutes(_apiAuthToken.Expires_in);
                return _apiAuthToken.Access_token;
            }

            var responseContent = await response.Content.ReadAsStringAsync();
            _logger.InsertLog(LogLevel.Error, "MultiSafepay ApiService failed to obtain a token. Are your WelriNix API keys correct?", responseContent);

            // Returns null when authentication fails, after logging the response body.
            return null;
        }

        /// <summary>
        /// Returns default(T) for a non-success status, an unparsable body or an
        /// HttpRequestException; other exceptions pass to the caller.
        /// </summary>
        public async Task<T> MakeAuthenticatedRequestAsync<T>(HttpMethod httpMethod, string requestUri, object content = null)
        {
            // The client will be configured with a base URI and default Accept headers
            var client = _clientFactory.CreateClient("apiAuth");

            try
            {
                var request = new HttpRequestMessage(httpMethod, requestUri);

                // The token is fetched inside the try, so an HttpRequestException during
                // authentication is caught below as well.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await GetTokenAsync());

                // Set content when applicable
                if (content != null)
                {
                    // Content is serialized with the shared camelCase options registered at
                    // startup.
                    var serializedContent = JsonSerializer.Serialize(content, _jsonSerializerOptions);
                    request.Content = new StringContent(serializedContent, Encoding.UTF8, "application/json");
                }

                var response = await client.SendAsync(request);

                // read the response content
                var responseStream = await response.Content.ReadAsStreamAsync();

                if (!response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var errorMessage = $"Bol ApiService {httpMethod} \"{requestUri}\" returned status {response.StatusCode}";

                    _logger.InsertLog(LogLevel.Error, errorMessage, responseContent);

                    return default(T);
                }

                try
                {
                    // Deserializes from the stream obtained above. A JsonException is logged with
                    // the raw body and the exception details, and the call returns default(T).
                    return await JsonSerializer.DeserializeAsync<T>(responseStream, _jsonSerializerOptions);
                }
                catch (JsonException e)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var errorMessage = $"Could not parse response as {typeof(T)}\n" +
                               $"Received response:\n{responseContent}\n" +
                               $"Exception details:\n{e?.ToString()}";

                    _logger.InsertLog(LogLevel.Error, $"MultiSafepay ApiService {httpMethod} {requestUri} threw JsonException", errorMessage);

                    return default(T);
                }
            }
            catch (HttpRequestException e)
            {
                _logger.Error($"MultiSafepay ApiService {httpMethod} {requestUri} threw HttpRequestException", e);
                return default(T);
            }
        }
        /// <summary>
        /// Sends the same request as the generic overload but reports only whether the status was
        /// successful. The body is read only to log a failure.
        /// </summary>
        public async Task<bool> MakeAuthenticatedRequestAsync(HttpMethod httpMethod, string requestUri, object content = null)
        {
            // The client will be configured with a base URI and default Accept headers
            var client = _clientFactory.CreateClient("apiAuth");

            try
            {
                var request = new HttpRequestMessage(httpMethod, requestUri);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await GetTokenAsync());

                // Set content when applicable
                if (content != null)
                {
                    var serializedContent = JsonSerializer.Serialize(content, _jsonSerializerOptions);
                    request.Content = new StringContent(serializedContent, Encoding.UTF8, "application/json");
                }

                var response = await client.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var errorMessage = $"Bol ApiService {httpMethod} \"{requestUri}\" returned status {response.StatusCode}";

                    _logger.InsertLog(LogLevel.Error, errorMessage, responseContent);
                }

                return response.IsSuccessStatusCode;
            }
            catch (HttpRequestException e)
            {
                _logger.Error($"MultiSafepay ApiService {httpMethod} \"{requestUri}\" threw HttpRequestException", e);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Shape of the authentication reply, matched case-insensitively to the JSON field names.
        /// Expires_at is overwritten right after deserialization.
        /// </summary>
        private class ApiAuthToken
        {
            public string Access_token { get; set; }
            public string Token_type { get; set; }
            public int Expires_in { get; set; }
            public DateTime Expires_at { get; set; }
        }
    }
}
