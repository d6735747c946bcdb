/*
 * Runs the NorsaVo client once against the back end whose URL is the first argument. Init sets the
 * client up, and then four awaited calls print in turn a token check, the country list, an
 * analytics event carrying level data, and a new account.
 */
using System;
using System.Threading.Tasks;
using NorsaVo;

namespace NorsaVo.Example {
    /// <summary>
    /// Calls the back end whose URL is the first argument, e.g. the stand-in in stubs/NorsaVoServer.
    /// </summary>
    public static class Program {
        public class LevelEnd {
            public int level { get; set; }
        }

        public static async Task Main(string[] args) {
            NorsaVoHandler.Init(args[0], "studio-salt", NorsaVoHandler.Constants.AuthSystem.Steam, "76561190000000001",
                "player-token", "common-events", "norsavo-example", NorsaVoHandler.Constants.Platform.PC, "NorsaVo.Example");

            Console.WriteLine("Token: " + await NorsaVoHandler.Auth.ValidateTokenAsync());
            Console.WriteLine("Countries: " + (await NorsaVoHandler.Countries.GetCountriesAsync()).Content);
            Console.WriteLine("Event: " + (await NorsaVoHandler.Analytics.SendEventAsync("LEVEL_END", new LevelEnd { level = 1 })).Content);
            // Ticks differ on each run, so each run asks for an email and username not used
            // before.
            var name = "player" + DateTime.UtcNow.Ticks;
            Console.WriteLine("New account: " + await NorsaVoHandler.User.CreateUser(name + "@example.test", name, "01/02/1990", "FR", "fr", true, "P@ssW0rd"));
        }
    }
}
