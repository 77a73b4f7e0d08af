// The host's part: the menu's matchmaking objects (find game, bot game, battle is on, the timer, the
// private rooms window, the loading screen), wired as ConnectAndWaitPlayers and PrivateRoomsManager expect.
using UnityEngine;
using UnityEngine.UI;

namespace GameStart
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds ConnectAndWaitPlayers on its own root object and copies the settings script, its
        /// main window and the three bar buttons onto it; then it adds the find buttons to the main
        /// window, the status screens under the canvas, and the private rooms under
        /// settings.PrivateRoomWindow. It reads settings.MainWindow and settings.PrivateRoomWindow,
        /// so the caller must set both before calling.
        /// </summary>
        static ConnectAndWaitPlayers Matchmaking(Transform canvas, SettingsOpen settings, Button storeButton, Button settingsButton, Button coinsButton)
        {
            var connect = With<ConnectAndWaitPlayers>(Node("ConnectAndWaitPlayers"), c =>
            {
                c.SettingsOpenScript = settings;
                c.MainWindow = settings.MainWindow;
                c.StoreButton = storeButton;
                c.SettingsButton = settingsButton;
                c.CoinsButton = coinsButton;
            });
            var main = settings.MainWindow.transform;
            // Both find buttons run the same ConnectToServer handler; they differ only in the
            // field each is stored in.
            connect.FindGameButton = Button("FindGame", main, connect.ConnectToServer, "find_game");
            connect.FindBotGameButton = Button("FindBotGame", main, connect.ConnectToServer, "find_bot_game");

            // ConnectingMessage is the only one of these screens created without passing false;
            // the error, finding, battle and loading screens are passed false.
            connect.ConnectingMessage = Node("ConnectingMessage", canvas);
            Label("ConnectingMessageText", connect.ConnectingMessage.transform);
            connect.ErrorConnectingButton = Node("ErrorConnecting", canvas, false);
            Localized("ErrorConnectingText", connect.ErrorConnectingButton.transform, "error_connecting");

            connect.FindingGameButton = Node("FindingGame", canvas, false);
            Localized("FindingGameText", connect.FindingGameButton.transform, "finding_game");
            // The timer is a child of FindingGame, so it is inactive whenever that screen is.
            connect.TimerText = Label("TimerText", connect.FindingGameButton.transform);
            Button("StopFindingGame", connect.FindingGameButton.transform, connect.StopFindingGame, "stop_finding_game");

            connect.BattleIsOnButton = Node("BattleIsOn", canvas, false);
            Localized("BattleIsOnText", connect.BattleIsOnButton.transform, "battle_is_on");
            Button("ReturnToRoom", connect.BattleIsOnButton.transform, connect.ReturnToRoom, "return_to_room");
            Button("LeaveCurrentRoom", connect.BattleIsOnButton.transform, connect.LeaveCurrentRoom, "leave_room");

            connect.LoadingScreen = Node("LoadingScreen", canvas, false);
            Localized("LoadingScreenText", connect.LoadingScreen.transform, "loading");

            // The rooms manager gets this connect object, which is why the private rooms are built
            // after it.
            PrivateRooms(settings.PrivateRoomWindow, connect);
            return connect;
        }

        /// <summary>
        /// Attaches PrivateRoomsManager to the given window and builds three panels under it: the
        /// lobby, created without passing false, and the create and join panels, created with
        /// false.
        /// </summary>
        static void PrivateRooms(GameObject window, ConnectAndWaitPlayers connect)
        {
            var rooms = With<PrivateRoomsManager>(window, r => r.ConnectAndWait = connect);
            rooms.Group = With<ToggleGroup>(Node("RoomsGroup", window.transform));

            rooms.LobbyAnim = Node("LobbyAnim", window.transform);
            var lobby = rooms.LobbyAnim.transform;
            var list = With<DynamicScrollView>(Node("RoomList", lobby), s => s.Group = rooms.Group);
            // The list uses its own transform as the content parent. The template is placed under
            // the window, not the list, and starts inactive.
            list.Content = list.transform;
            list.ElementTemplate = Node("RoomElementTemplate", window.transform, false);
            With<Toggle>(list.ElementTemplate);
            With<ScrollItem>(list.ElementTemplate);
            Label("RoomName", list.ElementTemplate.transform);
            rooms.ScrollView = list;
            rooms.JoinRoomButton = Button("JoinRoomByName", lobby, rooms.JoinRoomByName, "join_room");
            // Join starts non-interactable, and nothing in this builder turns it on.
            rooms.JoinRoomButton.interactable = false;

            rooms.CreateRoomAnim = Node("CreateRoomAnim", window.transform, false);
            rooms.JoinRoomAnim = Node("JoinRoomAnim", window.transform, false);
            // This button only swaps which panel is active: lobby off, create on. No button built
            // here opens JoinRoomAnim.
            Button("OpenCreateRoom", lobby, () => { rooms.LobbyAnim.SetActive(false); rooms.CreateRoomAnim.SetActive(true); }, "create_room");

            var create = rooms.CreateRoomAnim.transform;
            Localized("RoomNameLabel", create, "room_name");
            // The name and password fields take a null handler; the create button reads them when
            // it runs.
            rooms.CreateRoomNameInputField = Field("CreateRoomNameInputField", create, null);
            Localized("RoomPasswordLabel", create, "room_password");
            rooms.CreateRoomPassInputField = Field("CreateRoomPassInputField", create, null);
            rooms.CreateRoomCreateButton = Button("CreateAndJoinPrivateRoom", create, rooms.CreateAndJoinPrivateRoom, "create_room");

            var join = rooms.JoinRoomAnim.transform;
            Localized("JoinPasswordLabel", join, "room_password");
            rooms.JoinRoomInputField = Field("JoinRoomInputField", join, null);
            rooms.JoinRoomCreateButton = Button("JoinRoomByPassword", join, rooms.JoinRoomByPassword, "join_room");
        }
    }
}
