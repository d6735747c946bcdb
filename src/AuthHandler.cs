using System.Threading.Tasks;

namespace NorsaVo {
    public static partial class NorsaVoHandler {
        /// <summary>
        /// Handles authentication for gamers
        /// </summary>
        public class AuthHandler {
            public const string AuthResource = "/auth";
            public const string ValidateTokenResource = "/auth/validateToken";
            
            /// <summary>
            /// Validates the token (either specified or provided at auth) without scope check.
            /// </summary>
            /// <param name="token">The MyDorvolia token. Leave null if using the one provided at auth.</param>
            public async Task<ValidateTokenResponse> ValidateTokenAsync(string token = null) {
                // A null token falls back to the one from Init; an empty string is sent as is.
                var body = new ValidateTokenBody(token ?? _accessToken);
                var response = await PostAsync<ValidateTokenResponse>(ValidateTokenResource, body).ConfigureAwait(false);
                // An active token's account reference goes with every later analytics event.
                if (response?.data?.is_active == true) _dorvoliaUserId = response.data.mynacon_id;
                return response;
            }
            
            /// <summary>
            /// Wraps the payload in the common success/data envelope.
            /// </summary>
            public class ValidateTokenResponse : Response<ValidateTokenResponse.ValidateTokenData> {
                public class ValidateTokenData {
                    /// <summary>
                    ///  This variable tells if the token is active or not.
                    /// </summary>
                    public bool is_active { get; set; }

                    /// <summary>
                    /// The external reference of your MyDorvolia account
                    /// </summary>
                    public string mynacon_id { get; set; }

                    /// <summary>
                    /// Date (timestamp format) at which the token has been issued
                    /// </summary>
                    public int iat { get; set; }

                    /// <summary>
                    /// Date (timestamp) at which the token will be expired.
                    /// </summary>
                    public int exp { get; set; }
                }
            }

            /// <summary>
            /// A struct body serializes only its public field as {"token": ...}.
            /// </summary>
            public struct ValidateTokenBody {
                public string token;

                public ValidateTokenBody(string token) {
                    this.token = token;
                }
            }
        }
    }
}
