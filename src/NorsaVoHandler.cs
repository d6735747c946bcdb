/*
 * Holds the process-wide state that every nested handler uses. Init stores the caller's
 * configuration once, creates a RestClient that uses CustomSerializer, and derives a user id and a
 * session id. The private wrappers turn a resource path and optional body into a request carrying
 * the access-token header. Every wrapper calls CheckInitialized first, so any API call before a
 * successful Init throws InvalidOperationException. The only later change to this state is the
 * account reference that AuthHandler.ValidateTokenAsync sets.
 */
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System;

namespace NorsaVo {
    /// <summary>
    /// Handles everything related to the NorsaVo.
    /// Use `Auth.ValidateTokenAsync` to first validate the authentication token.
    /// </summary>
    public static partial class NorsaVoHandler {
        
        /// <summary>
        /// Handles analytics events
        /// </summary>
        public static readonly AnalyticsHandler Analytics = new AnalyticsHandler();
        /// <summary>
        /// Handles authentication for gamers
        /// </summary>
        public static readonly AuthHandler Auth = new AuthHandler();
        /// <summary>
        /// Handles countries
        /// </summary>
        public static readonly CountriesHandler Countries = new CountriesHandler();
        /// <summary>
        /// Handles everything user related
        /// </summary>
        public static readonly UserHandler User = new UserHandler();

        public static bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// Sent as the os-access-token header on every request, and used by ValidateTokenAsync when
        /// no token is passed.
        /// </summary>
        private static string _accessToken = string.Empty;
        /// <summary>
        /// Stays null until a token validation reports an active token, and analytics messages
        /// leave it out while it is null.
        /// </summary>
        private static string _dorvoliaUserId = null;
        private static string _platform = string.Empty;
        private static string _projectId = string.Empty;
        private static string _salt = string.Empty;
        private static string _sessionId = string.Empty;
        private static string _topic = string.Empty;
        private static string _userId = string.Empty;
        
        private static string _userAgent = string.Empty;
        
        private static RestClient _restClient = null;
        private static readonly SHA256 _sha256 = SHA256.Create();

        /// <summary>
        /// Initializes the API.
        /// Call this before doing anything else.
        /// </summary>
        /// <param name="url">The API's base URL (production or sandbox)</param>
        /// <param name="salt">The studio's salt</param>
        /// <param name="authSystem"><see cref="Constants.AuthSystem"/> is handy here.</param>
        /// <param name="platformUserId">The gamer's ID on their platform (e.g. Steam/PSN/EGS ID).</param>
        /// <param name="accessToken">The gamer's MyDorvolia token.</param>
        /// <param name="topic">"Common events" channel, given by Dorvolia</param>
        /// <param name="projectId">Your project's name</param>
        /// <param name="platform"><see cref="Constants.Platform"/> is handy here.</param>
        /// <param name="userAgent">Your application's name, used for API requests UA</param>
        public static bool Init(string url, string salt, string authSystem, string platformUserId, string accessToken, string topic, string projectId, string platform, string userAgent) {
            // A second Init returns false and changes nothing, so the url, token and ids from the
            // first call stay in effect for the rest of the process.
            if(IsInitialized) return false;

            _accessToken = accessToken;
            _platform = platform;
            _projectId = projectId;
            _userAgent = userAgent;
            
            _restClient = new RestClient(url) { UserAgent = _userAgent };
            // Makes request bodies go through CustomResolver, which analytics bodies rely on for
            // their EVENT_DATA key name.
            _restClient.UseSerializer<CustomSerializer>();
            
            _salt = salt;
            _topic = topic;
            
            // The user id is a SHA-256 of salt, auth system and platform id joined by slashes, so
            // the same three inputs give the same id on every run. For example, with salt s,
            // system STEAM and id 42 the hashed text is s/STEAM/42.
            var hashOut = _sha256.ComputeHash(Encoding.UTF8.GetBytes($"{_salt}/{authSystem}/{platformUserId}"));
            var stringBuilder = new StringBuilder();

            // Each of the 32 hash bytes becomes two lowercase hex digits, giving 64 characters.
            foreach (var b in hashOut) {
                stringBuilder.Append(b.ToString("x2"));
            }

            // Uppercased, so the id holds only 0-9 and A-F.
            _userId = stringBuilder.ToString().ToUpper();
            // The user id followed by the seconds since 1970 of the current UTC time shifted one
            // hour. TotalSeconds is a double, so the suffix can carry a fractional part.
            _sessionId = _userId + (DateTime.UtcNow.AddHours(1)).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            IsInitialized = true;
            return true;
        }

        /// <summary>
        /// [INTERNAL] Checks if the API is initialized, and throws an exception if it isn't.
        /// </summary>
        public static bool CheckInitialized() {
            // Never returns false: it either returns true or throws, so callers use it only for
            // the exception.
            if (IsInitialized) return IsInitialized;
            
            throw new System.InvalidOperationException("NorsaVoHandler: You are trying to do an API call but the client isn't initialized.");
        }

        #region Request wrappers

        /// <summary>
        /// [INTERNAL] Creates a RestRequest with the proper headers.
        /// </summary>
        /// <param name="resource">The endpoint</param>
        /// <param name="body">An object that'll be JSON-ified</param>
        public static RestRequest CreateRequest(string resource, object body = null) {
            var request = new RestRequest(resource);
            // The header is added even when Init was given an empty token.
            request.AddHeader("os-access-token", _accessToken);
            
            // Without a body the request carries no JSON content, which the GET calls and the
            // body-less PUT calls rely on.
            if(body != null)
                request.AddJsonBody(body);
            
            return request;
        }

        /// <summary>
        /// Each wrapper checks initialization before building the request, so nothing is created
        /// for an uninitialized client. The generic forms deserialize the reply into T, while the
        /// others return the raw response.
        /// </summary>
        private static IRestResponse Delete(string resource, object body = null) {
            CheckInitialized();
            return _restClient.Delete(CreateRequest(resource, body));
        }
        
        private static Task<T> DeleteAsync<T>(string resource, object body = null) where T : new() {
            CheckInitialized();
            return _restClient.DeleteAsync<T>(CreateRequest(resource, body));
        }
        
        private static IRestResponse Get(string resource, object body = null) {
            CheckInitialized();
            return _restClient.Get(CreateRequest(resource, body));
        }
        
        private static Task<IRestResponse> GetAsync(string resource, object body = null) {
            CheckInitialized();
            return _restClient.ExecuteGetAsync(CreateRequest(resource, body));
        }
        
        private static Task<T> GetAsync<T>(string resource, object body = null) where T : new() {
            CheckInitialized();
            return _restClient.GetAsync<T>(CreateRequest(resource, body));
        }
        
        private static IRestResponse Post(string resource, object body = null) {
            CheckInitialized();
            return _restClient.Post(CreateRequest(resource, body));
        }
        
        private static Task<IRestResponse> PostAsync(string resource, object body = null) {
            CheckInitialized();
            return _restClient.ExecutePostAsync(CreateRequest(resource, body));
        }
        
        private static Task<T> PostAsync<T>(string resource, object body = null) where T : new() {
            CheckInitialized();
            return _restClient.PostAsync<T>(CreateRequest(resource, body));
        }
        
        private static IRestResponse Put(string resource, object body = null) {
            CheckInitialized();
            return _restClient.Put(CreateRequest(resource, body));
        }
        
        private static Task<T> PutAsync<T>(string resource, object body = null) where T : new() {
            CheckInitialized();
            return _restClient.PutAsync<T>(CreateRequest(resource, body));
        }
        
        #endregion
        
        /// <summary>
        /// Values meant for Init. An AuthSystem string becomes part of the hashed user id, so
        /// switching it changes the id, and a Platform string goes into every analytics message.
        /// </summary>
        public static class Constants {
            public static class AuthSystem {
                public const string Steam = "STEAM";
                public const string GoG = "GOG";
                public const string EpicGameStore = "EOS";
                public const string WeGame = "WEGAME";
                public const string Stadia = "STADIA";
                public const string PlaystationNetwork = "PSN";
                public const string GDK = "GDK";
                public const string NintendoSwitch = "NN";
                public const string DRMFree = "DRMFREE";
            }

            public static class Platform {
                public const string PC = "PC";
                public const string PS5 = "PS5";
                public const string PS4Pro = "PS4 Pro";
                public const string PS4 = "PS4";
                public const string Switch = "Switch";
                public const string XboxSeriesS = "Xbox Series S";
                public const string XboxSeriesX = "Xbox Series X";
                public const string XboxOneS = "Xbox One S";
                public const string XboxOneX = "Xbox One X";
            }
        }
    }
}
