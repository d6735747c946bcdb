/*
 * Tests the NorsaVo client against the in-process Backend. The StandIn fixture starts it on a free
 * local port and calls Init once, and JobTests shares that fixture, so every fact runs with the
 * same settings and the same server state. Accounts, sessions and Backend.Events persist across
 * facts, so each fact uses its own emails and names and reads only the latest events. Results are
 * checked both through the client's typed responses and through the requests as the server stored
 * them.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using NorsaVo;
using NorsaVoServer;
using Xunit;
using static NorsaVo.NorsaVoHandler;

/// <summary>
/// Starts the stand-in back end on a free local port and calls Init once for the whole run.
/// </summary>
public class StandIn : IAsyncLifetime {
    /// <summary>
    /// These are the values passed to Init, and facts rebuild the expected USER_ID, topic and
    /// project from them.
    /// </summary>
    public const string Salt = "studio-salt", PlayerId = "76561190000000001", Topic = "common-events", Project = "norsavo-tests";
    private WebApplication app;

    public async Task InitializeAsync() {
        // Port 0 lets the OS pick a free port, and the logging switch keeps request logs out of
        // the test output.
        app = Backend.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
        await app.StartAsync();
        // Init comes after StartAsync because only then does app.Urls report the port actually
        // bound instead of 0.
        Init(app.Urls.First(), Salt, Constants.AuthSystem.Steam, PlayerId, "player-token", Topic, Project, Constants.Platform.PC, "NorsaVo.Tests");
    }

    public Task DisposeAsync() => app.StopAsync();
}

public class JobTests : IClassFixture<StandIn> {
    public class LevelEnd { public int level { get; set; } }
    public class Country { public string id { get; set; } public string name { get; set; } }

    /// <summary>
    /// xUnit runs the facts of one class one after another, so the last stored event is the one the
    /// calling fact just sent.
    /// </summary>
    private static JsonObject LastMessage() => (JsonObject)Backend.Events.Last()["messageData"];

    [Fact]
    public async Task InitWorksOnceAndDerivesTheUserId() {
        // A second Init returns false, and the event below still carries the Steam id, so the
        // first settings stay in force.
        Assert.False(Init("http://127.0.0.1:1", "other", "GOG", "other", "other", "other", "other", "PS5", "other"));

        await Analytics.SendEventAsync("START");

        // USER_ID is the uppercase hex SHA-256 of salt, auth system and player id joined by
        // slashes, here "studio-salt/STEAM/76561190000000001". The session id begins with it.
        var userId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{StandIn.Salt}/STEAM/{StandIn.PlayerId}")));
        Assert.Equal(userId, (string)LastMessage()["USER_ID"]);
        Assert.StartsWith(userId, (string)LastMessage()["SESSION_ID"]);
    }

    [Fact]
    public async Task ValidateTokenTellsActiveTokens() {
        Assert.True((await Auth.ValidateTokenAsync()).data.is_active);
        // An empty token has no session on the server, so it reads as inactive.
        Assert.False((await Auth.ValidateTokenAsync("")).data.is_active);
    }

    [Fact]
    public async Task CountriesComeInEachForm() {
        var plain = Countries.GetCountries();
        var async = await Countries.GetCountriesAsync();
        // The generic form parses the body into the given type, here a success flag and an array
        // of countries.
        var typed = await Countries.GetCountriesAsync<Response<Country[]>>();

        Assert.Equal(HttpStatusCode.OK, plain.StatusCode);
        Assert.Equal(plain.Content, async.Content);
        Assert.True(typed.success);
        Assert.Contains(typed.data, country => country.id == "FR" && country.name == "France");
    }

    [Fact]
    public async Task EventsCarryTheirDataUnderItsTypeName() {
        var response = await Analytics.SendEventAsync("LEVEL_END", new LevelEnd { level = 4 });

        Assert.Contains("\"success\":true", response.Content);
        Assert.Equal(StandIn.Topic, (string)Backend.Events.Last()["topic"]);
        Assert.Equal(StandIn.Project, (string)Backend.Events.Last()["projectId"]);
        // The event data sits under its type name, as an array holding the one object passed in.
        Assert.Equal(4, (int)LastMessage()["LevelEnd"][0]["level"]);

        await Analytics.SendEventAsync("PAUSE");

        Assert.Equal("PAUSE", (string)LastMessage()["EVENT_TYPE"]);
        // An event sent without data adds no array field to the message.
        Assert.DoesNotContain(LastMessage(), field => field.Value is JsonArray);
    }

    [Fact]
    public async Task EventsCarryTheAccountOfTheValidatedToken() {
        // The account reference from a token check is what the next event is expected to carry as
        // DORVOLIA_USER_ID.
        var reference = (await Auth.ValidateTokenAsync()).data.mynacon_id;

        await Analytics.SendEventAsync("RESUME");

        Assert.Equal(reference, (string)LastMessage()["DORVOLIA_USER_ID"]);
    }

    [Fact]
    public async Task AccountsAreConfirmedWithTheirConfirmToken() {
        // On success, data is the confirm token, which ValidateUser takes as its second argument
        // and answers with a new session token.
        var created = await User.CreateUser("ada@example.test", "ada", "10/12/1990", "GB", "en", true, "P@ss1");
        Assert.True(created.success);
        Assert.False((await User.IsAccountConfirmed("ada@example.test")).data);
        Assert.False((await User.ValidateUser("ada@example.test", "wrong")).success);

        var validated = await User.ValidateUser("ada@example.test", created.data);

        Assert.True((await Auth.ValidateTokenAsync(validated.data)).data.is_active);
        Assert.True((await User.IsAccountConfirmed("ada@example.test")).data);
        Assert.False((await User.CreateUser("ada@example.test", "ada2", "10/12/1990", "GB", "en", true, "P@ss1")).success);
    }

    [Fact]
    public async Task AuthenticateUserNeedsThePassword() {
        await User.CreateUser("bob@example.test", "bob", "01/02/1985", "FR", "fr", true, "right");

        // AuthenticateUser answers with a session token, which is checked by feeding it back to
        // ValidateTokenAsync.
        Assert.True((await Auth.ValidateTokenAsync((await User.AuthenticateUser("bob@example.test", "right")).data)).data.is_active);
        Assert.False((await User.AuthenticateUser("bob@example.test", "wrong")).success);
    }

    [Fact]
    public async Task PasswordResetIsForKnownEmails() {
        await User.CreateUser("cy@example.test", "cy", "01/02/1985", "FR", "fr", true, "pass");

        Assert.True((await User.RequestPasswordReset("cy@example.test")).success);
        Assert.False((await User.RequestPasswordReset("nobody@example.test")).success);
    }

    [Fact]
    public async Task StoreAccountsLogInOnceAssociated() {
        // Each association links a store id to the account that this token check reports, so each
        // answers with the same reference and each later login opens a session on it.
        var reference = (await Auth.ValidateTokenAsync()).data.mynacon_id;
        Assert.Equal(reference, (await User.AssociateEpicAccount("epic-1", "t")).data);
        Assert.Equal(reference, (await User.AssociatePlaystationAccount("np", "psn-1", "code")).data);
        Assert.Equal(reference, (await User.AssociateSteamAccount("steam-1", "ticket", "game")).data);
        Assert.Equal(reference, (await User.AssociateXboxAccount("xbox-1", "t")).data);

        var logins = new[] {
            User.LoginWithEpicAccount("epic-1", "t"), User.LoginWithPlaystationAccount("np", "psn-1", "code"),
            User.LoginWithSteamAccount("steam-1", "ticket", "game"), User.LoginWithXboxAccount("xbox-1", "t")
        };
        foreach (var login in logins) {
            Assert.Equal(reference, (await Auth.ValidateTokenAsync((await login).data)).data.mynacon_id);
        }
        Assert.False((await User.LoginWithSteamAccount("steam-2", "ticket", "game")).success);
    }

    [Fact]
    public async Task NewsletterSubscriptionFollowsTheCalls() {
        // No other fact changes the subscription, so it starts unset. Subscribe and unsubscribe
        // answer true only when the state changed.
        Assert.False((await User.IsSubscribedToNewsletter()).data);
        Assert.True((await User.SubscribeToNewsletter()).data);
        Assert.True((await User.IsSubscribedToNewsletter()).data);
        Assert.True((await User.UnsubscribeFromNewsletter()).data);
        Assert.False((await User.IsSubscribedToNewsletter()).data);
    }

    [Fact]
    public async Task EmailAndUsernameAreTakenOnceUsed() {
        Assert.True((await User.IsEmailAvailable("dee@example.test")).data);
        Assert.True((await User.IsUsernameAvailable("dee")).data);

        await User.CreateUser("dee@example.test", "dee", "01/02/1985", "FR", "fr", true, "pass");

        Assert.False((await User.IsEmailAvailable("dee@example.test")).data);
        Assert.False((await User.IsUsernameAvailable("dee")).data);
    }

    [Fact]
    public async Task AddressesAreCreatedUpdatedAndDeleted() {
        var address = new UserHandler.AddressData { libelle = "Home", city = "Lyon", street = new[] { "1 rue Neuve" }, country_id = "FR" };
        // CreateAddress answers with the whole address list, with ids set by the server, so the
        // new entry is picked by its label.
        var created = (await User.CreateAddress(address)).data.Single(a => a.libelle == "Home");

        Assert.Equal("1 rue Neuve", (await User.GetAddresses()).data.Single(a => a.address_id == created.address_id).street[0]);

        created.city = "Paris";
        // The update carries address_id, which selects the stored address to replace.
        Assert.True((await User.UpdateAddress(created)).data);
        Assert.Equal("Paris", (await User.GetAddresses()).data.Single(a => a.address_id == created.address_id).city);

        Assert.True((await User.DeleteAddress(created.address_id)).data);
        Assert.DoesNotContain((await User.GetAddresses()).data, a => a.address_id == created.address_id);
    }

    [Fact]
    public async Task ResponsesPrintAsJson() {
        Assert.Equal("{\"success\":true,\"data\":true}", (await User.IsEmailAvailable("eve@example.test")).ToString());
    }
}
