// Stand-in for the publisher's back end (its game server and sign-in service), not the real
// service: a small in-memory minimal API that serves the resources NorsaVo calls, so that the
// library runs end to end on this machine. Its address is a setting: --urls http://127.0.0.1:PORT
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;

namespace NorsaVoServer {
    public static class Backend {
        /// <summary>
        /// Every analytics event received, kept where the tests can read it.
        /// </summary>
        public static readonly List<JsonObject> Events = new();

        private static readonly List<Account> Accounts = new();
        private static readonly Dictionary<string, Session> Sessions = new();
        private static readonly Dictionary<string, Account> StoreLinks = new();
        private static readonly SemaphoreSlim Gate = new(1, 1);

        private static readonly object[] Countries = {
            new { id = "FR", name = "France" }, new { id = "DE", name = "Germany" },
            new { id = "ES", name = "Spain" }, new { id = "GB", name = "United Kingdom" },
            new { id = "US", name = "United States" }
        };

        public static void Main(string[] args) => Create(args).Run();

        public static WebApplication Create(string[] args) {
            var app = WebApplication.Create(args);
            // One request at a time, so the in-memory state needs no other lock.
            app.Use(async (context, next) => {
                await Gate.WaitAsync();
                try { await next(); } finally { Gate.Release(); }
            });

            app.MapGet("/countries", () => Answer(true, Countries));

            app.MapPost("/auth/validateToken", (JsonObject body) => {
                var session = SessionOf((string?)body["token"]);
                var issued = session?.Issued ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                return Answer(true, new {
                    is_active = session != null, mynacon_id = session?.Account.Reference, iat = issued, exp = issued + 3600
                });
            });

            app.MapPost("/analytics", (JsonObject body) => {
                Events.Add(body);
                var message = body["messageData"] as JsonObject;
                var dataKey = message?.FirstOrDefault(field => field.Value is JsonArray).Key;
                Console.WriteLine($"event {message?["EVENT_TYPE"]} from {message?["USER_ID"]}{(dataKey == null ? "" : " with " + dataKey)}");
                return Answer(Filled(body["topic"]) && Filled(body["projectId"])
                    && Filled(message?["USER_ID"]) && Filled(message?["EVENT_TYPE"]), null);
            });

            app.MapPost("/user", (JsonObject body) => {
                var user = body["user"];
                string? email = (string?)user?["email"], username = (string?)user?["username"];
                if ((bool?)user?["legals"] != true || Accounts.Any(a => a.Email == email || a.Username == username))
                    return Answer(false, null);
                var account = new Account {
                    Email = email, Username = username, Password = (string?)body["password"], ConfirmToken = NewToken()
                };
                Accounts.Add(account);
                return Answer(true, account.ConfirmToken);
            });

            app.MapPut("/user/validate", async (HttpRequest request) => {
                var form = await request.ReadFormAsync();
                var account = Find(form["email"].ToString());
                if (account == null || account.ConfirmToken != form["confirm"].ToString()) return Answer(false, null);
                account.Confirmed = true;
                return Answer(true, Issue(account));
            });

            app.MapPost("/user/authenticate", (JsonObject body) => {
                var account = Find((string?)body["email"]);
                return account != null && account.Password == (string?)body["password"]
                    ? Answer(true, Issue(account)) : Answer(false, null);
            });

            app.MapPut("/user/requestPasswordReset", (JsonObject body) => Answer(Find((string?)body["email"]) != null, null));
            app.MapGet("/user/isEmailAvailable", (string email) => Answer(true, Find(email) == null));
            app.MapGet("/user/isUsernameAvailable", (string username) => Answer(true, !Accounts.Any(a => a.Username == username)));
            app.MapGet("/user/isAccountConfirmed", (string email) => Answer(true, Find(email)?.Confirmed == true));

            app.MapGet("/user/address", (HttpRequest request) => ForPlayer(request, null, account => Answer(true, account.Addresses)));
            app.MapPost("/user/address", (HttpRequest request, JsonObject body) => ForPlayer(request, null, account => {
                body["address_id"] = account.NextAddressId++;
                account.Addresses.Add(body);
                return Answer(true, account.Addresses);
            }));
            app.MapPut("/user/address", (HttpRequest request, JsonObject body) => ForPlayer(request, false, account => {
                var index = account.Addresses.FindIndex(a => (int?)a["address_id"] == (int?)body["address_id"]);
                if (index >= 0) account.Addresses[index] = body;
                return Answer(index >= 0, index >= 0);
            }));
            app.MapDelete("/user/address", (HttpRequest request, [FromBody] JsonObject body) => ForPlayer(request, false, account => {
                var removed = account.Addresses.RemoveAll(a => (int?)a["address_id"] == (int?)body["address_id"]) > 0;
                return Answer(removed, removed);
            }));

            app.MapGet("/user/isSubscribed", (HttpRequest request) => ForPlayer(request, false, account => Answer(true, account.Subscribed)));
            app.MapPut("/user/subscribe", (HttpRequest request) => ForPlayer(request, false, account => Subscribe(account, true)));
            app.MapPut("/user/unsubscribe", (HttpRequest request) => ForPlayer(request, false, account => Subscribe(account, false)));

            foreach (var store in new[] { "epic", "playstation", "steam", "xbox" }) {
                var idField = store == "xbox" ? "user_hash" : "external_id";
                app.MapPost($"/user/ingame/associate/{store}", (HttpRequest request, JsonObject body) => ForPlayer(request, null, account => {
                    if (!Filled(body[idField])) return Answer(false, null);
                    StoreLinks[$"{store}/{body[idField]}"] = account;
                    return Answer(true, account.Reference);
                }));
                app.MapPost($"/user/ingame/login/{store}", (JsonObject body) =>
                    StoreLinks.TryGetValue($"{store}/{body[idField]}", out var account) ? Answer(true, Issue(account)) : Answer(false, null));
            }

            return app;
        }

        private static IResult Answer(bool success, object? data) => Results.Json(new { success, data });

        private static bool Filled(JsonNode? value) => !string.IsNullOrEmpty((string?)value);

        private static string NewToken() => Guid.NewGuid().ToString("N");

        private static Account? Find(string? email) => Accounts.Find(a => a.Email == email);

        /// <summary>
        /// The session of a token; any non-empty token is signed in, and one seen for the first time
        /// gets an account of its own.
        /// </summary>
        private static Session? SessionOf(string? token) {
            if (string.IsNullOrEmpty(token)) return null;
            if (!Sessions.ContainsKey(token)) {
                var account = new Account();
                Accounts.Add(account);
                Issue(account, token);
            }
            return Sessions[token];
        }

        /// <summary>
        /// Opens a session of the account under the token given, or a new one.
        /// </summary>
        private static string Issue(Account account, string? token = null) {
            token ??= NewToken();
            Sessions[token] = new Session(account, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            return token;
        }

        /// <summary>
        /// Runs a per-player resource for the header's session; an empty token is refused.
        /// </summary>
        private static IResult ForPlayer(HttpRequest request, object? refusal, Func<Account, IResult> handle) {
            var session = SessionOf(request.Headers["os-access-token"].ToString());
            return session == null ? Answer(false, refusal) : handle(session.Account);
        }

        private static IResult Subscribe(Account account, bool subscribed) {
            var changed = account.Subscribed != subscribed;
            account.Subscribed = subscribed;
            return Answer(true, changed);
        }

        private record Session(Account Account, long Issued);

        private class Account {
            public string Reference { get; } = Guid.NewGuid().ToString();
            public string? Email, Username, Password, ConfirmToken;
            public bool Confirmed, Subscribed;
            public int NextAddressId = 1;
            public List<JsonObject> Addresses { get; } = new();
        }
    }
}
