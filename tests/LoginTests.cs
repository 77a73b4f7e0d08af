/*
 * Drives the login screen as a user would and checks the result in three places: the status text
 * that Message prints, the shared server's account table, and the PlayerPrefs of the device in
 * use. Registered gives a player on a fresh device that has already registered a unique login.
 * Later players reuse that device to see what was saved there. Commands in one Do run in order,
 * and each "wait" gives a server reply time to arrive before the status is read.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Placed last in a Do call so that the returned text ends with the status line produced by
        /// the commands before it.
        /// </summary>
        const string Message = "show ConnectionMessageText";

        static Player Registered(string login, string password = "secret", bool remember = true)
        {
            var p = new Player();
            // The 0.2 s wait lets the register reply arrive, so the account exists before the
            // player is returned.
            p.Do("toggle RememberMe " + (remember ? "on" : "off"), "type LoginFieldText " + login, "type PassFieldText " + password, "click StartRegister", "wait 0.2");
            return p;
        }

        [Fact]
        public void RegisterCreatesTheAccountAndSavesTheLogin()
        {
            var login = Player.Unique("alice");
            var p = Registered(login);
            Assert.Contains("Success! You are logged in.", p.Do(Message));
            Assert.True(Servers.Account.Accounts.ContainsKey(login));
            Assert.Equal(16, Servers.Account.Accounts[login].Version);
            Assert.Equal(login, PlayerPrefs.GetString("LOGIN"));
        }

        [Fact]
        public void RegisterRefusesEmptyShortReservedTakenAndSecondAccountOnADevice()
        {
            var p = new Player();
            // No wait is needed for the first two refusals, since they appear at once. The
            // reserved-login refusal needs one. "AdMiN" is refused, and no "admin" key exists on
            // the server.
            Assert.Contains("Enter a login and a password.", p.Do("type LoginFieldText bobby", "click StartRegister", Message));
            Assert.Contains("at least 4 characters", p.Do("type LoginFieldText bob", "type PassFieldText pw", "click StartRegister", Message));
            Assert.Contains("This login is not allowed.", p.Do("type LoginFieldText AdMiN", "click StartRegister", "wait 0.1", Message));
            Assert.False(Servers.Account.Accounts.ContainsKey("admin"));

            var taken = Player.Unique("carol");
            Registered(taken);
            var other = new Player();
            Assert.Contains("already taken", other.Do("type LoginFieldText " + taken, "type PassFieldText x", "click StartRegister", "wait 0.1", Message));

            // The same device as the player above: after one account is registered there, a second
            // registration from it is refused. The password field still holds "x" from the first
            // Do.
            var again = new Player(device: other.Device);
            again.Do("type LoginFieldText " + Player.Unique("dave"), "type PassFieldText x", "click StartRegister", "wait 0.1");
            Assert.Contains("already registered on this device", again.Do("type LoginFieldText " + Player.Unique("erin"), "click StartRegister", "wait 0.1", Message));
        }

        [Fact]
        public void LoginRemembersOrForgetsThePassword()
        {
            var login = Player.Unique("frank");
            var first = Registered(login, remember: false);
            Assert.Equal("NULL", PlayerPrefs.GetString("PASS"));

            // A new start on the first player's device. The login was saved by the registration
            // even with RememberMe off.
            var p = new Player(device: first.Device);
            Assert.Contains("Success!", p.Do("toggle RememberMe on", "type LoginFieldText " + login, "type PassFieldText secret", "click StartLogin", "wait 0.1", Message));
            Assert.Equal("secret", PlayerPrefs.GetString("PASS"));

            p = new Player(device: first.Device);
            // The password remembered by the step before logs in by itself, and the 3 s wait lets
            // that finish first. The manual login with RememberMe off must then set PASS back to
            // "NULL".
            p.Do("wait 3", "toggle RememberMe off", "type LoginFieldText " + login, "type PassFieldText secret", "click StartLogin", "wait 0.1");
            Assert.Equal("NULL", PlayerPrefs.GetString("PASS"));
        }

        [Fact]
        public void LoginWithAWrongPasswordFails()
        {
            var login = Player.Unique("gina");
            var p = Registered(login, remember: false);
            p = new Player(device: p.Device);
            Assert.Contains("Wrong login or password.", p.Do("type LoginFieldText " + login, "type PassFieldText wrong", "click StartLogin", "wait 0.1", Message));
            // After a failed login, the button to enter the menu leaves the player on the login
            // scene.
            p.Do("click EnterMenuFromLogin", "wait 0.1");
            Assert.Equal("loginScene", p.Scene);
        }

        [Fact]
        public void LoginWithTheServerDownShowsTheError()
        {
            var p = new Player();
            // The address is changed after the Host is built, so the error means the address is
            // read when the login request goes out. No server answers on port 1 here.
            Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:1");
            Assert.Contains("Connection error: ", p.Do("type LoginFieldText henry", "type PassFieldText pw", "click StartLogin", "wait 0.1", Message));
        }

        [Fact]
        public void LoginOfAnOlderAccountUpdatesItsVersion()
        {
            var login = Player.Unique("ivan");
            var p = new Player();
            // Creates the account with a direct register request carrying the older version value
            // and the MD5 hash of login, colon and password. The login that follows must raise the
            // stored version to 26.
            new WWW("http://sydario.example/register.php?hash=" + Core.CreateMD5Hash(login + ":pw") + "&ver=Ax10&login=" + login + "&imei=old");
            p.Do("type LoginFieldText " + login, "type PassFieldText pw", "click StartLogin", "wait 0.1");
            Assert.Equal(26, Servers.Account.Accounts[login].Version);
        }

        [Fact]
        public void SavedLoginLogsInByItselfAndEntersTheMenu()
        {
            var first = Registered(Player.Unique("judy"));
            var p = new Player(device: first.Device);
            // Nothing is typed: the login and password saved by Registered, with RememberMe on,
            // log in on start.
            Assert.Contains("Success!", p.Do("wait 0.2", Message));
            p.Do("click EnterMenuFromLogin", "wait 0.1");
            Assert.Equal("menuScene", p.Scene);
        }

        [Fact]
        public void PasswordResetWorksOnlyFromTheRegisteringDevice()
        {
            var login = Player.Unique("kate");
            var owner = Registered(login, remember: false);
            var p = new Player(device: owner.Device);
            // Recovery takes the typed password as the new one. The StartLogin that follows uses
            // the same fields, so it proves the change.
            Assert.Contains("Your password has been changed.", p.Do("type LoginFieldText " + login, "type PassFieldText fresh", "click StartRecovery", "wait 0.1", Message));
            Assert.Contains("Success!", p.Do("click StartLogin", "wait 0.1", Message));

            var stranger = new Player();
            Assert.Contains("registered on another device", stranger.Do("type LoginFieldText " + login, "type PassFieldText evil", "click StartRecovery", "wait 0.1", Message));
            Assert.Contains("does not exist", stranger.Do("type LoginFieldText " + Player.Unique("nobody"), "click StartRecovery", "wait 0.1", Message));
            // Typing an empty password clears the field while the login field still holds the last
            // login, so the check needs both fields filled.
            Assert.Contains("Enter your login and a new password.", stranger.Do("type PassFieldText ", "click StartRecovery", Message));
        }

        [Fact]
        public void InterfaceFollowsTheSystemLanguageUnlessOneIsChosen()
        {
            var p = new Player(language: "Russian");
            Assert.Contains("Войти", p.Do("show StartLogin"));
            // A language chosen in PlayerPrefs outweighs the system language given by
            // GAME_LANGUAGE for the next start on this device.
            PlayerPrefs.SetString("SELECTED_LANGUAGE", "ENG");
            p = new Player(device: p.Device, language: "Russian");
            Assert.Contains("Log in", p.Do("show StartLogin"));
        }

        [Fact]
        public void HeroSelectEntersTheMatchAndQuitEnds()
        {
            var p = Registered(Player.Unique("leo"));
            // Select has nothing to act on until LoadSetter has been clicked.
            Assert.Contains("no active button", p.Do("click Select"));
            p.Do("click LoadSetter", "click Select", "wait 0.1");
            Assert.Equal("mainMap", p.Scene);
            p.Do("click SetTeam1", "click PlayGame", "click HeroPudge", "click PickHeroButton", "wait 1");
            // Side 1 puts the hero at the fountain at z -105.
            Assert.Contains("playerDefault: at 0.0, -105.0", p.Do("show playerDefault"));

            var q = new Player();
            // A fresh login screen: Quit sets the host's Quit flag.
            q.Do("click Quit");
            Assert.True(q.Quit);
        }
    }
}
