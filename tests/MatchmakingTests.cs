/*
 * Integration tests of matchmaking, driven through a scripted Player that clicks, types, toggles
 * and waits in the game's UI. After each script they check Photon's static room state and the
 * loaded scene. The helper InMenu builds on MenuTests.InMenu and can pick a game type before a
 * test starts. The tests cover quick search, private rooms with and without passwords, offline bot
 * games, and rejoining a running battle. Each test enters the menu with its own fresh account, and
 * several of them rely on the menu's timers, so the waits in the scripts are part of what is
 * tested.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MatchmakingTests
    {
        /// <summary>
        /// Returns a player sitting in the menu, with the given game-type toggle switched on if one
        /// is passed. OpenGameSettingsWindow is clicked a second time because the same button
        /// closes the window again, which brings back the main window with FindGame. The login is
        /// discarded here.
        /// </summary>
        static Player InMenu(string gameType = null)
        {
            string login;
            var p = MenuTests.InMenu(out login);
            if (gameType != null) p.Do("click OpenGameSettingsWindow", "toggle " + gameType + " on", "wait 0.1", "click OpenGameSettingsWindow");
            return p;
        }

        [Fact]
        public void QuickGameCreatesARoomAfterFiveSecondsAndStartsAtTwoPlayers()
        {
            string login;
            var p = MenuTests.InMenu(out login);
            // The rating is set on the server before a restart, so the restarted client reads the
            // new value when it enters the menu.
            Servers.Account.Accounts[login].Rate = 7;
            p = MenuTests.Restarted(p);
            Assert.Contains("FindGame: <button>", p.Do("show FindGame"));
            // After a 2.1 s wait the search timer reads 0:2 and no room exists yet.
            Assert.Contains("TimerText: \"0:2\"", p.Do("click FindGame", "wait 2.1", "show FindingGame"));
            Assert.False(PhotonNetwork.inRoom);
            // 2.1 s plus 4 s puts the player past the five-second mark, when the search creates
            // its own four-player room.
            p.Do("wait 4");
            Assert.True(PhotonNetwork.inRoom);
            Assert.Equal(4, PhotonNetwork.room.MaxPlayers);
            // A second player is enough to start: the map loads and the room is closed to further
            // joins.
            p.Do("peer join bob", "wait 0.1");
            Assert.Equal("mainMap", p.Scene);
            Assert.False(PhotonNetwork.room.IsOpen);
            // Each player waiting for a side is listed with its own rating.
            var pick = p.Do("show");
            Assert.Contains("\"player (7)\"", pick);
            Assert.Contains("\"bob (0)\"", pick);
        }

        [Fact]
        public void StoppingTheSearchLeavesTheRoom()
        {
            var p = InMenu();
            // The 6.2 s wait lets the search pass the point where it creates its own room, so
            // stopping must leave that room.
            p.Do("click FindGame", "wait 6.2");
            Assert.True(PhotonNetwork.inRoom);
            Assert.Contains("nothing named FindingGame", p.Do("click StopFindingGame", "wait 0.1", "show FindingGame"));
            Assert.False(PhotonNetwork.inRoom);
            Assert.Equal("menuScene", p.Scene);
        }

        [Fact]
        public void QuickGameJoinsARoomThatAPeerOpened()
        {
            var room = Player.Unique("arena");
            var p = InMenu();
            // The peer opens the room before the search starts, so the search finds it and joins
            // within 1.5 s instead of creating its own.
            p.Do("peer room " + room, "click FindGame", "wait 1.5");
            Assert.Equal(room, PhotonNetwork.room.Name);
            Assert.Equal("mainMap", p.Scene);
        }

        [Fact]
        public void PrivateRoomIsCreatedWithNameAndPassword()
        {
            var p = InMenu("PrivateGame");
            p.Do("click FindGame", "wait 0.1", "click OpenCreateRoom", "type CreateRoomNameInputField friends", "type CreateRoomPassInputField pw",
                "click CreateAndJoinPrivateRoom", "wait 0.2");
            // A private room's name carries the PRIV_ROOM_ prefix, and its password sits in the
            // room's custom property PWD.
            Assert.Equal("PRIV_ROOM_friends", PhotonNetwork.room.Name);
            Assert.Equal("pw", PhotonNetwork.room.CustomProperties["PWD"]);
            Assert.Equal("mainMap", p.Scene);

            // Found in the lobby by another player, it asks for its password.
            p.Do("peer join bob", "click SetTeam1", "click PlayGame", "click HeroPudge", "click PickHeroButton", "wait 0.5",
                "click StartMenu", "wait 0.5", "click FindGame", "wait 0.2", "toggle friends on", "wait 0.1", "click JoinRoomByName", "wait 0.2");
            // Choosing the room by name only asks for the password, so the player is not in the
            // room until the password is typed.
            Assert.False(PhotonNetwork.inRoom);
            p.Do("type JoinRoomInputField pw", "click JoinRoomByPassword", "wait 0.2");
            Assert.Equal("PRIV_ROOM_friends", PhotonNetwork.room.Name);
        }

        [Fact]
        public void PrivateRoomsAreListedAndJoinedWithTheRightPasswordOnly()
        {
            string open = Player.Unique("open"), locked = Player.Unique("locked");
            var p = InMenu("PrivateGame");
            // The trailing word on the second peer command gives that room the password secret;
            // the first room has none.
            p.Do("peer room PRIV_ROOM_" + open, "peer room PRIV_ROOM_" + locked + " secret", "click FindGame", "wait 0.2");
            var list = p.Do("show RoomList");
            Assert.Contains(open, list);
            Assert.Contains(locked, list);

            p.Do("toggle " + locked + " on", "wait 0.1", "click JoinRoomByName", "wait 0.1");
            // A wrong password leaves the player outside the room, and the same prompt accepts a
            // second try.
            p.Do("type JoinRoomInputField wrong", "click JoinRoomByPassword", "wait 0.2");
            Assert.False(PhotonNetwork.inRoom);
            p.Do("type JoinRoomInputField secret", "click JoinRoomByPassword", "wait 0.2");
            Assert.Equal("PRIV_ROOM_" + locked, PhotonNetwork.room.Name);
            Assert.Equal("mainMap", p.Scene);

            // A fresh player joins the room without a password directly by name, with no password
            // prompt in between.
            p = InMenu("PrivateGame");
            p.Do("peer room PRIV_ROOM_" + open, "click FindGame", "wait 0.2", "toggle " + open + " on", "wait 0.1", "click JoinRoomByName", "wait 0.2");
            Assert.Equal("PRIV_ROOM_" + open, PhotonNetwork.room.Name);
        }

        [Fact]
        public void BotGameLoadsTheMapOffline()
        {
            var p = InMenu("BotsGame");
            // With BotsGame chosen, FindGame loads the map at once in Photon's offline mode and
            // stores Offline = 1 in PlayerPrefs.
            p.Do("click FindGame", "wait 0.1");
            Assert.Equal("mainMap", p.Scene);
            Assert.True(PhotonNetwork.offlineMode);
            Assert.Equal(1, PlayerPrefs.GetInt("Offline"));
        }

        [Fact]
        public void ARunningBattleCanBeRejoinedWhileTheServerKeepsTheSlot()
        {
            var p = InMenu();
            // The player waits past the room-creation time, lets bob join, and picks a side and
            // hero. It then waits 12 s into the battle before going back to the start menu.
            p.Do("click FindGame", "wait 6.2", "peer join bob", "wait 0.1",
                "click SetTeam1", "click PlayGame", "click HeroPudge", "click PickHeroButton", "wait 12", "click StartMenu", "wait 0.1");
            // The saved room is stored in PlayerPrefs under a key made from "Room_" and the saved
            // login.
            var key = "Room_" + PlayerPrefs.GetString("LOGIN");

            // Because the saved room is still running, the menu offers ReturnToRoom.
            Assert.Contains("ReturnToRoom: <button>", p.Do("wait 0.2", "show BattleIsOn"));
            var screen = p.Do("click ReturnToRoom", "wait 0.5", "show");
            Assert.Equal(PlayerPrefs.GetString(key), PhotonNetwork.room.Name);
            Assert.Equal("mainMap", p.Scene);
            // After rejoining, the hero's health bar, the side chosen with SetTeam1, the creeps
            // and the lane music all have to be restored.
            Assert.Contains("HB(Clone): 762/762", screen);
            Assert.True(Picker.MainCharacteristics.IsSentinel);
            Assert.Contains("Creep: at", screen);
            Assert.Contains("Music: playing lane_music", screen);

            // A private room keeps no slot (its PlayerTtl is 0): the rejoin fails and the saved name goes.
            p = InMenu("PrivateGame");
            p.Do("click FindGame", "wait 0.1", "click OpenCreateRoom", "type CreateRoomNameInputField club", "click CreateAndJoinPrivateRoom", "wait 0.2",
                "peer join bob", "peer join carol", "click SetTeam1", "click PlayGame", "click HeroPudge", "click PickHeroButton", "wait 0.5");
            key = "Room_" + PlayerPrefs.GetString("LOGIN");
            // The room name is saved by hand before the restart, so ReturnToRoom tries a room that
            // keeps no slot for this player.
            PlayerPrefs.SetString(key, PhotonNetwork.room.Name);
            p = MenuTests.Restarted(p);
            p.Do("wait 0.2", "click ReturnToRoom", "wait 0.2");
            Assert.False(PhotonNetwork.inRoom);
            // A failed rejoin overwrites the saved room name with the string NULL.
            Assert.Equal("NULL", PlayerPrefs.GetString(key));

            // Joined again as a new player: the hero of the player who left went with it.
            var again = p.Do("click FindGame", "wait 0.2", "toggle club on", "wait 0.1", "click JoinRoomByName", "wait 0.5", "show");
            Assert.Equal("PRIV_ROOM_club", PhotonNetwork.room.Name);
            // The new player's screen must not contain playerDefault.
            Assert.DoesNotContain("playerDefault", again);
        }
    }
}
