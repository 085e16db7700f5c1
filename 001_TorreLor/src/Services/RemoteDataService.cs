/*
 * Sends the app's JSON requests to the API base address, putting the same identity and client
 * headers on each one, and reads response bodies only after checking the response headers for
 * token state. The generic Get/Post/Put/Delete methods go through SendAsync and deserialize the
 * body into T, giving default(T) when offline, on failure or on any exception. The non-generic
 * overloads instead return an HttpResponse that carries the body, an error flag and the status
 * code. Both paths build requests with SetupRequest and read bodies with ProcessResponse, which
 * may log the user out or await RefreshToken. One lazily created instance holds the shared
 * HttpClient and the refreshingToken flag that keeps refreshes from overlapping.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.ViewModel;
using Newtonsoft.Json;
using Xamarin.Essentials;
using DictionaryExtensions = TorreLor.Extensions.DictionaryExtensions;
using GuidExtensions = TorreLor.Extensions.GuidExtensions;
using HttpResponseHeadersExtensions = TorreLor.Extensions.HttpResponseHeadersExtensions;
using StringExtensions = TorreLor.Extensions.StringExtensions;
using UserExtensions = TorreLor.Extensions.UserExtensions;

namespace TorreLor.Services
{
    public class RemoteDataService
    {
        #region Member Variables

        /// <summary>
        /// Holds the single shared instance; DisposeObject or the finalizer set it back to null,
        /// and the next read of Instance then builds a fresh one with its own HttpClient.
        /// </summary>
        static RemoteDataService instance;

        #endregion

        #region Property Settors and Getters

        public static RemoteDataService Instance
        {
            // Creates the instance on first access only; later reads reuse it until it is cleared.
            get { return instance ?? (instance = new RemoteDataService()); }
        }

        #endregion

        /// <summary>
        /// One client reused for every request this instance sends, including the refresh call.
        /// </summary>
        private readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Set only after a refresh stores a new token, and used only in the log entry written for
        /// that refresh.
        /// </summary>
        private DateTime lastRefreshTokenUTC;
        /// <summary>
        /// Set while RefreshToken runs so that a second call made during that time returns at once
        /// instead of sending another refresh request.
        /// </summary>
        private bool refreshingToken;

        RemoteDataService()
        {
        }

        ~RemoteDataService()
        {
            instance = null;
        }

        public static void DisposeObject()
        {
            instance = null;
        }

        /// <summary>
        ///     This overloaded method is used when we need the data in a specific type
        ///     Typically we use this for all the API routes with the object being {Code, Data, Exception}
        /// </summary>
        /// <param name="apiURL"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public async Task<T> HttpGet<T>(string apiURL, bool useObfuscate = false)
        {
            var result = await SendAsync<T>(HttpMethod.Get, apiURL, null, useObfuscate);
            return result;
        }

        public async Task<T> HttpPost<T>(string apiURL, string data)
        {
            var result = await SendAsync<T>(HttpMethod.Post, apiURL, data);
            return result;
        }

        public async Task<T> HttpPut<T>(string apiURL, string data)
        {
            var result = await SendAsync<T>(HttpMethod.Put, apiURL, data);
            return result;
        }

        public async Task<T> HttpDelete<T>(string apiURL)
        {
            var result = await SendAsync<T>(HttpMethod.Delete, apiURL);
            return result;
        }

        /// <summary>
        /// Returns default(T) in every unhappy case: offline, an empty or rejected response, a
        /// token problem, or any exception. Callers therefore cannot tell a failure from a genuine
        /// empty result.
        /// </summary>
        async Task<T> SendAsync<T>(HttpMethod httpMethod, string apiURL, string data = null, bool useObfuscate = false)
        {
            var result = default(T);

            try
            {
                // Returns without logging, so an offline call leaves no error trail.
                if (ConnectivityService.IsOffline) return result;

                using (var request = SetupRequest(httpMethod, apiURL, useObfuscate))
                {
                    // A body is attached only when data has content; the GET and DELETE callers
                    // pass none.
                    if (data.IsNotEmpty()) request.Content = new StringContent(data, Encoding.UTF8, "application/json");
                    var response = await httpClient.SendAsync(request);

                    // ProcessResponse returns null for non-success codes and for invalid or
                    // expired tokens, which leaves result at its default.
                    var responseData = await ProcessResponse(request, response);

                    // Malformed JSON makes DeserializeObject throw; the catch below logs it and
                    // the method still returns default(T).
                    if (responseData.IsNotEmpty()) result = JsonConvert.DeserializeObject<T>(responseData);
                }
            }
            catch (Exception ex)
            {
                // The log records the method, URL, raw request body and flag, so anything sent in
                // data also ends up in the error log.
                var properties = new System.Collections.Generic.Dictionary<string, string>();
                properties.TryAdd(nameof(httpMethod), httpMethod.ToString());
                properties.TryAdd(nameof(apiURL), apiURL);
                properties.TryAdd(nameof(data), data);
                properties.TryAdd(nameof(useObfuscate), useObfuscate.ToString());
                LoggerService.TrackError(ex, properties);
            }

            return result;
        }

        /// <summary>
        ///     This overloaded method is used when we need the full HTTP response back (not just the data)
        /// </summary>
        /// <returns>The get.</returns>
        /// <param name="apiURL">API UR.</param>
        // ReSharper disable once InconsistentNaming
        public async Task<HttpResponse> HttpGet(string apiURL, bool useObfuscate = false)
        {
            // Request and response start as empty objects so the catch block can read them even
            // when the failure happens before the real ones are assigned. In that case RequestUri
            // is null and the response still shows the default OK status.
            var fullResponse = new HttpResponse();
            var request = new HttpRequestMessage();
            var response = new HttpResponseMessage();

            try
            {
                // Offline is reported as Error with no ErrorCode, which separates it from a server
                // rejection.
                if (ConnectivityService.IsOffline)
                {
                    fullResponse.Error = true;
                    return fullResponse;
                }

                request = SetupRequest(HttpMethod.Get, apiURL, useObfuscate);
                response = await httpClient.SendAsync(request);
                // ProcessResponse is reached only for 2xx codes. Even then Value can be null when
                // a token header triggers a logout, and Error stays false in that case.
                if (response.IsSuccessStatusCode)
                {
                    fullResponse.Value = await ProcessResponse(request, response);
                }
                else
                {
                    // StatusCode.ToString() gives the enum name, for example "NotFound" for 404,
                    // not the number.
                    fullResponse.ErrorCode = response.StatusCode.ToString();
                    fullResponse.Error = true;
                }
            }
            catch (Exception ex)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string>
                {
                    { nameof(apiURL), apiURL }
                };
                // Dictionary accepts null values, so a missing URI or response still produces
                // these entries.
                properties.Add("RequestUri", request?.RequestUri?.ToString());
                properties.Add("IsSuccessStatusCode", response?.IsSuccessStatusCode.ToString());
                properties.Add("StatusCode", response?.StatusCode.ToString());
                LoggerService.TrackError(ex, properties);
                fullResponse.Error = true;
            }

            return fullResponse;
        }

        /// <summary>
        /// Mirrors the full-response GET, except it always attaches data as a UTF-8 JSON body and
        /// never adds the extra dt and X-MetaData headers.
        /// </summary>
        public async Task<HttpResponse> HttpPost(string apiURL, string data)
        {
            var fullResponse = new HttpResponse();
            var request = new HttpRequestMessage();
            var response = new HttpResponseMessage();

            try
            {
                if (ConnectivityService.IsOffline)
                {
                    fullResponse.Error = true;
                    return fullResponse;
                }

                request = SetupRequest(HttpMethod.Post, apiURL);
                // StringContent throws if data is null; the catch then logs it and marks the
                // response as an error.
                request.Content = new StringContent(data, Encoding.UTF8, "application/json");
                response = await httpClient.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    fullResponse.Value = await ProcessResponse(request, response);
                }
                else
                {
                    fullResponse.ErrorCode = response.StatusCode.ToString();
                    fullResponse.Error = true;
                }
            }
            catch (Exception ex)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string>
                {
                    { nameof(apiURL), apiURL }
                };
                properties.Add("RequestUri", request?.RequestUri?.ToString());
                properties.Add("IsSuccessStatusCode", response?.IsSuccessStatusCode.ToString());
                properties.Add("StatusCode", response?.StatusCode.ToString());
                LoggerService.TrackError(ex, properties);
                fullResponse.Error = true;
            }

            return fullResponse;
        }

        /// <summary>
        /// Same flow as HttpPost, using the PUT verb.
        /// </summary>
        public async Task<HttpResponse> HttpPut(string apiURL, string data)
        {
            var fullResponse = new HttpResponse();
            var request = new HttpRequestMessage();
            var response = new HttpResponseMessage();

            try
            {
                if (ConnectivityService.IsOffline)
                {
                    fullResponse.Error = true;
                    return fullResponse;
                }

                request = SetupRequest(HttpMethod.Put, apiURL);
                request.Content = new StringContent(data, Encoding.UTF8, "application/json");
                response = await httpClient.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    fullResponse.Value = await ProcessResponse(request, response);
                }
                else
                {
                    fullResponse.ErrorCode = response.StatusCode.ToString();
                    fullResponse.Error = true;
                }
            }
            catch (Exception ex)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string>
                {
                    { nameof(apiURL), apiURL }
                };
                properties.Add("RequestUri", request?.RequestUri?.ToString());
                properties.Add("IsSuccessStatusCode", response?.IsSuccessStatusCode.ToString());
                properties.Add("StatusCode", response?.StatusCode.ToString());
                LoggerService.TrackError(ex, properties);
                fullResponse.Error = true;
            }

            return fullResponse;
        }

        /// <summary>
        /// Same flow as the full-response GET without a body or the extra headers.
        /// </summary>
        public async Task<HttpResponse> HttpDelete(string apiURL)
        {
            var fullResponse = new HttpResponse();
            var request = new HttpRequestMessage();
            var response = new HttpResponseMessage();

            try
            {
                if (ConnectivityService.IsOffline)
                {
                    fullResponse.Error = true;
                    return fullResponse;
                }

                request = SetupRequest(HttpMethod.Delete, apiURL);
                response = await httpClient.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    fullResponse.Value = await ProcessResponse(request, response);
                }
                else
                {
                    fullResponse.ErrorCode = response.StatusCode.ToString();
                    fullResponse.Error = true;
                }
            }
            catch (Exception ex)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string>
                {
                    { nameof(apiURL), apiURL }
                };
                properties.Add("RequestUri", request?.RequestUri?.ToString());
                properties.Add("IsSuccessStatusCode", response?.IsSuccessStatusCode.ToString());
                properties.Add("StatusCode", response?.StatusCode.ToString());
                LoggerService.TrackError(ex, properties);
                fullResponse.Error = true;
            }

            return fullResponse;
        }

        HttpRequestMessage SetupRequest(HttpMethod httpMethod, string apiURL, bool useObfuscate = false)
        {
            // apiURL is appended directly to the base URL, so callers pass relative paths such as
            // "api/Account/RefreshToken".
            var request = new HttpRequestMessage(httpMethod, Globals.APIBaseURL + apiURL);

            if (useObfuscate)
            {
                var utcNow = DateTime.UtcNow;
                var metaData = GetMetaData();
                request.Headers.Add("dt", $"{utcNow.Ticks}");
                request.Headers.Add("X-MetaData", Obfuscate(utcNow, metaData) ?? "");
            }

            // Every request, including those from guests, carries the current user's token.
            // App.User must therefore already be set before any call, or this line throws.
            request.Headers.Add("Token", App.User.Token.ToString());
            request.Headers.Add("AuthKey", "YOUR_AUTH_KEY");
            request.Headers.Add("TenantAppVersion", "2.0");
            request.Headers.Add("BuildNumber", VersionTracking.CurrentBuild);
            request.Headers.Add("TargetCountry", PreferencesService.Country.ToString());
            request.Headers.Add("user-agent", "TenantApp/2.0");
            request.Headers.Add("ClientID", Globals.ClientID);

            request.Headers.Add("Source", "TenantApp");
            request.Headers.Add("Accept", "application/json");

            return request;
        }

        /// <summary>
        /// Shifts each ASCII letter by the current minute (0–59), moving back instead of forward
        /// when the forward shift would pass 'z' or 'Z'. Digits are kept as they are, and anything
        /// that ends up neither a letter nor a digit becomes 'z'. Example at minute 5: 'a'→'f', 'x'
        /// (120+5&gt;122)→'s' (115), and the '|' separators from GetMetaData become 'z'. At minute
        /// 59, 'b' (98) goes back to 39, an apostrophe, so it also becomes 'z'.
        /// </summary>
        string Obfuscate(DateTime dateTimeUTC, string key)
        {
            var times = dateTimeUTC.Minute;
            key = new string(key.ToCharArray().Select(s =>
            {
                // https://en.wikipedia.org/wiki/ASCII
                var o = s >= 'a' && s <= 'z' ? s + times > 122 ? s - times : s + times :
                    s >= 'A' && s <= 'Z' ? s + times > 90 ? s - times : s + times : s;
                return !char.IsLetterOrDigit((char)o) ? 'z' : (char)o;
            }).ToArray());
            return key;
        }

        string GetMetaData()
        {
            var builder = new StringBuilder();

            builder.AppendFormat("{0}|", "YOUR_METADATA_1");
            builder.AppendFormat("{0}|", "YOUR_METADATA_2");
            builder.AppendFormat("{0}|", "YOUR_METADATA_3");

            // always keep this as the last one so that no delimiter is at the end
            builder.AppendFormat("{0}", "YOUR_METADATA_4");

            return builder.ToString();
        }

        /// <summary>
        /// Returns the body only for a successful response whose headers report no invalid or
        /// expired token. Every other path returns null, and any exception is logged and swallowed.
        /// </summary>
        async Task<string> ProcessResponse(HttpRequestMessage request, HttpResponseMessage response)
        {
            try
            {
                if (response == null)
                {
                    LoggerService.TrackError(new ArgumentNullException(nameof(response)));
                    return null;
                }

                if (response.Content == null)
                {
                    LoggerService.TrackError(new ArgumentNullException(nameof(response.Content)));
                    return null;
                }

                // The order matters: token headers are read only on success, so a rejected
                // response never triggers a logout or refresh.
                if (!response.IsSuccessStatusCode)
                {
                    TrackError(request, response, "IsSuccessStatusCode");
                    return null;
                }

                // An invalid or expired token logs the user out and discards the body, even though
                // the status code was successful.
                if (IsTokenInvalid(response))
                {
                    TrackError(request, response, "IsTokenInvalid");
                    await UserService.Instance.Logout(false);
                    return null;
                }

                if (IsTokenExpired(response))
                {
                    TrackError(request, response, "IsTokenExpired");
                    await UserService.Instance.Logout(false);
                    return null;
                }

                // Unlike the two checks above, a refresh keeps the body. The refresh is awaited
                // first, so the caller gets its data only after the new token has been stored.
                if (IsRefreshRequired(response))
                {
                    TrackError(request, response, "IsRefreshRequired");
                    await RefreshToken();
                }

                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return null;
        }

        bool IsTokenInvalid(HttpResponseMessage response)
        {
            // Guests and users with no token are never treated as holding an invalid token.
            if (App.User.IsGuestUser() || App.User.Token.IsEmpty()) return false;

            var headerToken = response.Headers.GetValue("Token");
            if (headerToken.IsEmpty()) return false;
            // Compared as strings, so the header must match the Guid's default ToString() text
            // exactly.
            return headerToken != App.User.Token.ToString();
        }

        bool IsTokenExpired(HttpResponseMessage response)
        {
            // Only the exact text "TRUE" counts; "true" or "1" are treated as not expired.
            if (App.User.IsGuestUser()) return false;

            var headerTokenExpired = response.Headers.GetValue("TokenExpired");
            if (headerTokenExpired.IsEmpty()) return false;
            return headerTokenExpired == "TRUE";
        }

        bool IsRefreshRequired(HttpResponseMessage response)
        {
            // Uses the same exact "TRUE" match as IsTokenExpired, and never applies to guests.
            if (App.User.IsGuestUser()) return false;

            var headerRefreshRequired = response.Headers.GetValue("RefreshRequired");
            if (headerRefreshRequired.IsEmpty()) return false;
            return headerRefreshRequired == "TRUE";
        }

        /// <summary>
        /// The caller attributes are filled in by the compiler at each call site in
        /// ProcessResponse, so the log points there rather than here.
        /// </summary>
        void TrackError(
            HttpRequestMessage request,
            HttpResponseMessage response,
            string message,
            [CallerFilePath] string callerFilePath = null,
            [CallerMemberName] string callerMemberName = null,
            [CallerLineNumber] int? callerLineNumber = null)
        {
            // Collects user identity, the request URI and the token-related response headers to
            // give context for the message-only exception built below.
            var properties = new System.Collections.Generic.Dictionary<string, string>();

            if (App.User != null)
            {
                properties.TryAdd(nameof(App.User.Mobile), App.User.Mobile.ToString());
                properties.TryAdd(nameof(App.User.ID), App.User.ID.ToString());
                properties.TryAdd(nameof(App.User.UserID), App.User.UserID.ToString());
                properties.TryAdd(nameof(App.User.TokenExpiryUTC), App.User.TokenExpiryUTC.ToString());
            }

            if (request != null)
            {
                properties.TryAdd(nameof(request.RequestUri), request.RequestUri.ToString());
            }

            if (response != null)
            {
                properties.TryAdd("HeaderRefreshRequired", response.Headers.GetValue("RefreshRequired"));
                properties.TryAdd("HeaderTokenExpired", response.Headers.GetValue("TokenExpired"));
                properties.TryAdd("HeaderTokenExpiryUTC", response.Headers.GetValue("TokenExpiryUTC"));
                properties.TryAdd(nameof(response.IsSuccessStatusCode), response.IsSuccessStatusCode.ToString());
            }
            // Wraps the plain message in an exception because LoggerService.TrackError takes one.
            // Conditions that are not failures, such as a refresh being required, are still logged
            // this way.
            Exception exception=new Exception(message);
            LoggerService.TrackError(exception, properties, callerFilePath, callerMemberName, callerLineNumber);
        }

        public async Task RefreshToken()
        {
            // return if another thread is refreshing the token
            if (refreshingToken) return;

            // The check above and this assignment are not atomic. The finally block always clears
            // the flag, including on the early returns inside try.
            refreshingToken = true;
            try
            {
                // Invalid and guest users are never refreshed; returning here still runs the
                // finally block.
                if (App.User.IsInvalid() || App.User.IsGuestUser()) return;

                // The refresh request goes out with the old token and bypasses ProcessResponse, so
                // its own response headers do not trigger a logout or another refresh.
                var request = SetupRequest(HttpMethod.Get, "api/Account/RefreshToken");
                var response = await httpClient.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    LoggerService.TrackError(new Exception("RefreshToken failed"));
                    return;
                }

                var headerToken = response.Headers.GetValue("Token");
                if (headerToken.IsEmpty())
                {
                    LoggerService.TrackError(new Exception("HeaderToken is empty"));
                    return;
                }

                // A header that is present but fails to parse gives an empty Guid, and the refresh
                // stops here.
                var newToken = headerToken.ParseToGuid();
                if (newToken.IsEmpty())
                {
                    LoggerService.TrackError(new Exception("Token is empty"));
                    return;
                }

                // If the token is unchanged, nothing is saved and lastRefreshTokenUTC is not
                // updated.
                if (App.User.Token == newToken) return;
                newToken = App.User.Token = headerToken.ParseToGuid();
                // Stores the user with the new token on the device so it survives an app restart.
                await UserService.Instance.SaveToDeviceAsync();
                lastRefreshTokenUTC = DateTime.UtcNow;

                var token = new System.Collections.Generic.Dictionary<string, string>
                {
                    { nameof(lastRefreshTokenUTC), lastRefreshTokenUTC.ToString() }
                };

                // A successful refresh is also sent through TrackError, with the refresh time as
                // its only property.
                LoggerService.TrackError(new Exception("RefreshToken completed"), token);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                refreshingToken = false;
            }
        }
    }
}
