using System.Threading.Tasks;
using RestSharp;

namespace NorsaVo {
    public static partial class NorsaVoHandler {
        /// <summary>
        /// Handles everything user related
        /// </summary>
        public class UserHandler {
            private const string UserResource = "/user";
            private const string EpicResource = "/epic";
            private const string PlaystationResource = "/playstation";
            private const string SteamResource = "/steam";
            private const string XboxResource = "/xbox";

            #region Address

            private const string AddressResource = "/user/address";

            /// <summary>
            /// Gets the logged in user's both shipping and billing addresses.
            /// </summary>
            public Task<AddressesResponse> GetAddresses() => GetAsync<AddressesResponse>(AddressResource);
            
            /// <summary>
            /// Creates a new address for the logged in user.
            /// </summary>
            public Task<AddressesResponse> CreateAddress(AddressData address) {
                return PostAsync<AddressesResponse>(AddressResource, address);
            }
            
            /// <summary>
            /// Updates the logged in user's addresses.
            /// </summary>
            public Task<BoolResponse> UpdateAddress(AddressData address) {
                return PutAsync<BoolResponse>(AddressResource, address);
            }
            
            /// <summary>
            /// Deletes an address for the logged in user.
            /// </summary>
            public Task<BoolResponse> DeleteAddress(int addressId) {
                return DeleteAsync<BoolResponse>(AddressResource, new DeleteAddressBody(addressId));
            }
            
            public struct DeleteAddressBody {
                public int address_id;

                public DeleteAddressBody(int addressId) {
                    address_id = addressId;
                }
            }
            
            public class AddressData {
                /// <summary>
                /// Address ID
                /// </summary>
                public int address_id { get; set; }

                /// <summary>
                /// Address alias given by the user
                /// </summary>
                public string libelle { get; set; }

                /// <summary>
                /// First Name for this address
                /// </summary>
                public string firstname { get; set; }

                /// <summary>
                /// Last Name for this address
                /// </summary>
                public string lastname { get; set; }

                /// <summary>
                /// City for this address
                /// </summary>
                public string city { get; set; }

                /// <summary>
                /// Number / Way / Street for this address
                /// </summary>
                public string[] street { get; set; }

                /// <summary>
                /// Country for this address
                /// </summary>
                public string country_id { get; set; }

                /// <summary>
                /// State for this address
                /// </summary>
                public string region { get; set; }

                /// <summary>
                /// Post Code for this address
                /// </summary>
                public string postcode { get; set; }

                /// <summary>
                /// Phone number for this address
                /// </summary>
                public string telephone { get; set; }

                /// <summary>
                /// Specified if this address is the default shipping
                /// </summary>
                public bool is_default_shiping { get; set; }

                /// <summary>
                /// Specified if this address is the default billing
                /// </summary>
                public bool is_default_billing { get; set; }
            }
            
            /// <summary>
            /// Data is an array, covering both shipping and billing addresses.
            /// </summary>
            public class AddressesResponse : Response<AddressData[]> { }

            #endregion

            #region Authentication

            private const string AuthenticateUserResource = "/user/authenticate";
            
            /// <summary>
            /// Serializes as {"user": {...}, "password": ...}, with the password outside the nested
            /// user object.
            /// </summary>
            public struct CreateUserBody {
                public UserBody user;
                public string password;

                public CreateUserBody(string email, string username, string dob, string countryId, string language, bool legals, string password) {
                    this.user = new UserBody() {
                        email = email,
                        username = username,
                        dob = dob,
                        country_id = countryId,
                        language = language,
                        legals = legals
                    };
                    this.password = password;
                }

                public struct UserBody {
                    public string email;
                    public string username;
                    /// <summary>
                    /// Expected format dd/MM/yyyy as plain text; no parsing or check is done here.
                    /// </summary>
                    public string dob;
                    public string country_id;
                    public string language;
                    public bool legals;
                }
            }

            public struct AuthenticateUserBody {
                public string email;
                public string password;

                public AuthenticateUserBody(string email, string password) {
                    this.email = email;
                    this.password = password;
                }
            }

            public struct RequestPasswordResetBody {
                public string email;

                public RequestPasswordResetBody(string email) {
                    this.email = email;
                }
            }
            
            private const string RequestPasswordResetResource = "/user/requestPasswordReset";
            private const string ValidateUserResource = "/user/validate";

            /// <summary>
            /// Creates a user account and sends its token in the response body.
            /// This endpoint returns a validate account token to validate the email used, allowing him to skip the first MyDorvolia account validation screen.
            /// </summary>
            /// <param name="email">email of the user to login. Example : user@mail.example</param>
            /// <param name="username">MyDorvolia Username</param>
            /// <param name="dob">dd/MM/yyyy</param>
            /// <param name="countryId">2-Letters Country Code (ISO_3166_1)</param>
            /// <param name="language">2-Letters Language Code (ISO_639_1)</param>
            /// <param name="legals">Terms and conditions acceptance</param>
            /// <returns>User MyDorvolia token</returns>
            public Task<StringResponse> CreateUser(string email, string username,
                string dob, string countryId, string language, bool legals, string password) {
                var body = new CreateUserBody(email, username, dob, countryId, language, legals, password);

                return PostAsync<StringResponse>(UserResource, body);
            }
            
            /// <summary>
            /// Validates a MyDorvolia user account. The method is called once the user clicks the email validation link.
            /// </summary>
            /// <param name="email">email adress used during the registration</param>
            /// <param name="confirmToken">email validation token sent by Dorvolia</param>
            /// <returns>User MyDorvolia token</returns>
            public Task<StringResponse> ValidateUser(string email, string confirmToken) {
                CheckInitialized();
                // Email and token go as request parameters rather than a JSON body.
                var request = CreateRequest(ValidateUserResource);
                
                request.AddParameter("email", email);
                request.AddParameter("confirm", confirmToken);
                
                return _restClient.PutAsync<StringResponse>(request);
            }

            /// <summary>
            /// Authenticates a MyDorvolia user account.
            /// </summary>
            /// <param name="email">email of the user to login. Example : user@mail.example</param>
            /// <param name="password">Raw password. Example : P@ssW0rd</param>
            /// <returns>User MyDorvolia token</returns>
            public Task<StringResponse> AuthenticateUser(string email, string password) {
                var body = new AuthenticateUserBody(email, password);

                return PostAsync<StringResponse>(AuthenticateUserResource, body);
            }
            
            /// <summary>
            /// Requests a password reset link for the specified email
            /// </summary>
            /// <param name="email">The email of the account</param>
            public Task<EmptyResponse> RequestPasswordReset(string email) {
                var body = new RequestPasswordResetBody(email);

                return PutAsync<EmptyResponse>(RequestPasswordResetResource, body);
            }

            #endregion

            #region InGameUser

            /// <summary>
            /// Association links a store or console account to the current user; login signs in
            /// with one. Each store sends the same body shape to both endpoints.
            /// </summary>
            private const string UserInGameResource = "/user/ingame";
            private const string AssociateResource = "/user/ingame/associate";
            private const string LoginResource = "/user/ingame/login";
            private const string EpicAssociateResource = "/user/ingame/associate/epic";
            private const string PlaystationAssociateResource = "/user/ingame/associate/playstation";
            private const string SteamAssociateResource = "/user/ingame/associate/steam";
            private const string XboxAssociateResource = "/user/ingame/associate/xbox";
            private const string EpicLoginResource = "/user/ingame/login/epic";
            private const string PlaystationLoginResource = "/user/ingame/login/playstation";
            private const string SteamLoginResource = "/user/ingame/login/steam";
            private const string XboxLoginResource = "/user/ingame/login/xbox";

            /// <summary>
            /// Shared by Epic association and login.
            /// </summary>
            public struct InGameEpicAccountBody {
                public string external_id;
                public string token;

                public InGameEpicAccountBody(string externalId, string token) {
                    external_id = externalId;
                    this.token = token;
                }
            }

            /// <summary>
            /// Shared by PlayStation association and login; code is sent as-is.
            /// </summary>
            public struct InGamePlaystationAccountBody {
                public string platform_environment;
                public string external_id;
                public string code;

                public InGamePlaystationAccountBody(string platformEnvironment, string externalId, string code) {
                    platform_environment = platformEnvironment;
                    external_id = externalId;
                    this.code = code;
                }
            }

            /// <summary>
            /// Shared by Steam association and login; the ticket is passed untouched.
            /// </summary>
            public struct InGameSteamAccountBody {
                public string external_id;
                public string ticket;
                public string game_id;

                public InGameSteamAccountBody(string externalId, string ticket, string gameId) {
                    external_id = externalId;
                    this.ticket = ticket;
                    game_id = gameId;
                }
            }

            /// <summary>
            /// Xbox identifies the player by user_hash instead of external_id.
            /// </summary>
            public struct InGameXboxAccountBody {
                public string user_hash;
                public string token;

                public InGameXboxAccountBody(string userHash, string token) {
                    user_hash = userHash;
                    this.token = token;
                }
            }

            public Task<StringResponse> AssociateEpicAccount(string externalId, string token) {
                var body = new InGameEpicAccountBody(externalId, token);

                return PostAsync<StringResponse>(EpicAssociateResource, body);
            }

            public Task<StringResponse> AssociatePlaystationAccount(string platformEnvironment, string externalId, string code) {
                var body = new InGamePlaystationAccountBody(platformEnvironment, externalId, code);

                return PostAsync<StringResponse>(PlaystationAssociateResource, body);
            }

            public Task<StringResponse> AssociateSteamAccount(string externalId, string ticket, string gameId) {
                var body = new InGameSteamAccountBody(externalId, ticket, gameId);

                return PostAsync<StringResponse>(SteamAssociateResource, body);
            }
            
            public Task<StringResponse> AssociateXboxAccount(string userHash, string token) {
                var body = new InGameXboxAccountBody(userHash, token);

                return PostAsync<StringResponse>(XboxAssociateResource, body);
            }

            public Task<StringResponse> LoginWithEpicAccount(string externalId, string token) {
                var body = new InGameEpicAccountBody(externalId, token);

                return PostAsync<StringResponse>(EpicLoginResource, body);
            }

            public Task<StringResponse> LoginWithPlaystationAccount(string platformEnvironment, string externalId, string code) {
                var body = new InGamePlaystationAccountBody(platformEnvironment, externalId, code);

                return PostAsync<StringResponse>(PlaystationLoginResource, body);
            }

            public Task<StringResponse> LoginWithSteamAccount(string externalId, string ticket, string gameId) {
                var body = new InGameSteamAccountBody(externalId, ticket, gameId);

                return PostAsync<StringResponse>(SteamLoginResource, body);
            }

            public Task<StringResponse> LoginWithXboxAccount(string userHash, string token) {
                var body = new InGameXboxAccountBody(userHash, token);

                return PostAsync<StringResponse>(XboxLoginResource, body);
            }

            #endregion

            #region Newsletter

            /// <summary>
            /// These three use the access token header only, with no body.
            /// </summary>
            public const string IsSubscribedResource = "/user/isSubscribed";
            public const string SubscribeResource = "/user/subscribe";
            public const string UnsubscribeResource = "/user/unsubscribe";
            
            /// <summary>
            /// Returns whether the logged in user is subscribed to the Dorvolia newsletter
            /// </summary>
            public Task<BoolResponse> IsSubscribedToNewsletter() => GetAsync<BoolResponse>(IsSubscribedResource);

            /// <summary>
            /// Subscribes the logged in user to the Dorvolia newsletter
            /// </summary>
            public Task<BoolResponse> SubscribeToNewsletter() => PutAsync<BoolResponse>(SubscribeResource);

            /// <summary>
            /// Unsubscribes the logged in user from the Dorvolia newsletter
            /// </summary>
            public Task<BoolResponse> UnsubscribeFromNewsletter() => PutAsync<BoolResponse>(UnsubscribeResource);
               
            #endregion
               
            #region Checks

            private const string UsernameCheckResource = "/user/isUsernameAvailable";
            private const string EmailCheckResource = "/user/isEmailAvailable";
            private const string VerifiedAccountCheckResource = "/user/isAccountConfirmed";

            /// <summary>
            /// Query parameter rather than JSON body, since GET requests carry no body here; calls
            /// the client directly after CheckInitialized.
            /// </summary>
            public Task<BoolResponse> IsEmailAvailable(string email) {
                CheckInitialized();
                var request = CreateRequest(EmailCheckResource);
                
                request.AddParameter("email", email);
                
                return _restClient.GetAsync<BoolResponse>(request);
            }
            
            /// <summary>
            /// Same pattern as IsEmailAvailable, with the username as parameter.
            /// </summary>
            public Task<BoolResponse> IsUsernameAvailable(string username) {
                CheckInitialized();
                var request = CreateRequest(UsernameCheckResource);
                
                request.AddParameter("username", username);
                
                return _restClient.GetAsync<BoolResponse>(request);
            }
            
            /// <summary>
            /// Checks by email alone, so it can run before the user has any token.
            /// </summary>
            public Task<BoolResponse> IsAccountConfirmed(string email) {
                CheckInitialized();
                var request = CreateRequest(VerifiedAccountCheckResource);
                
                request.AddParameter("email", email);
                
                return _restClient.GetAsync<BoolResponse>(request);
            }

            #endregion
        }
    }
}
