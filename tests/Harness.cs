/*
 * Sets up what every test drives. One account server is built lazily in this process and shared by
 * all tests. Player builds a Host from environment variables for the device folder, language and
 * server address, loads a scene and runs typed commands. Tests run one at a time because they
 * share these variables, the server and the scene state.
 */
using System;
using System.IO;
using System.Linq;
using GameStart;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>One account server for the whole run, started in-process on a free loopback port.</summary>
    public static class Servers
    {
        static AccountServer.Server _account;
        public static AccountServer.Server Account
        {
            get
            {
                if (_account == null) _account = new AccountServer.Server().Start();
                return _account;
            }
        }
    }

    /// <summary>The start as a user drives it: typed commands, on a device of its own (GAME_DATA).</summary>
    public class Player
    {
        readonly Host _host;
        public readonly string Device;

        public Player(string scene = "loginScene", string device = null, string language = "English")
        {
            Device = device ?? Directory.CreateTempSubdirectory("game-data").FullName;
            Environment.SetEnvironmentVariable("GAME_DATA", Device);
            Environment.SetEnvironmentVariable("GAME_LANGUAGE", language);
            Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + Servers.Account.Port);
            _host = new Host();
            // A fresh device resets PhotonServer, but a player made on an existing device leaves
            // its state as it is.
            if (device == null) PhotonServer.Reset();
            _host.Load(scene);
        }

        public string Do(params string[] commands)
        {
            // The variable is set again because a Player made later has overwritten it. Without
            // this, an earlier player would act on the later player's device.
            Environment.SetEnvironmentVariable("GAME_DATA", Device);
            return string.Concat(commands.Select(_host.Run));
        }

        public string Scene { get { return SceneManager.GetActiveScene().name; } }
        public bool Quit { get { return _host.Quit; } }

        /// <summary>
        /// The prefix plus the first 8 of the GUID's 32 hex digits, for example a prefix followed
        /// by "3f9c0a12". This keeps logins apart on the shared server.
        /// </summary>
        public static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 8); }
    }
}
