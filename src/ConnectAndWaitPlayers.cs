/*
 * Runs the menu's matchmaking over Photon. It connects and reconnects to the server and joins the
 * lobby. Once a public search starts, it joins an open room after one second or creates one after
 * five, then loads "mainMap" when the room holds the expected player count. A room name saved
 * under "Room_" plus the login lets the player rejoin a running match, which is offered through
 * the battle button. Flags shared between Update and the Photon callbacks keep the search from
 * sending overlapping join or create requests.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assets.Scripts.General.Helpers;

public class ConnectAndWaitPlayers : MonoBehaviour
{
    public static byte Version = 3; //Для создания разных пакетов и Relay памятки - есть глобальный Version для протокола связи.

    public bool AutoConnect = true;

    private int _emptyRoomTime = 5000;
    /// <summary>
    /// Passed as PlayerTtl in milliseconds, so a player who drops keeps a seat for 300000 ms, which
    /// is five minutes.
    /// </summary>
    private int _playerReconnectTime = 300000;

    private byte _maxRoomPlayers = 4;

    //Players Count
    private int _expectingPlayersCount = 2;

    public SettingsOpen SettingsOpenScript;

    public GameObject
        ErrorConnectingButton,
        ConnectingMessage,
        MainWindow,
        FindingGameButton,
        BattleIsOnButton;

    public Button StoreButton,
        FindGameButton,
        FindBotGameButton,
        SettingsButton,
        CoinsButton;

    public Text TimerText,
        TextOfConnectNote;

    public GameObject LoadingScreen;
    public GameObject PhotonViewObject;

    /// <summary>
    /// _isStartedGame makes the start sequence run once per room; _isTimerStart marks an active
    /// public search.
    /// </summary>
    private bool _isStartedGame,
        _isTimerStart;

    private float
        _timerTime,
        _timerSecs,
        _timerMins,
        _startedGettingRoomTime;

    /// <summary>
    /// _creatingRoom and _isUsualConnecting block new create and join calls while one is pending;
    /// _isInited makes the main window open only on the first master connection.
    /// </summary>
    private bool _creatingRoom,
        _isUsualConnecting,
        _lastPickedTeam,
        _isInited;

    public virtual void Start()
    {
        PhotonNetwork.offlineMode = false;
        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
        _isStartedGame = false;
        PhotonNetwork.autoJoinLobby = false;
        // When the master client loads a level, every client in the room loads it too.
        PhotonNetwork.automaticallySyncScene = true;
        FindGameButton.interactable = false;
        FindBotGameButton.interactable = false;
        StoreButton.interactable = false;
        SettingsButton.interactable = false;
        if (CoinsButton) CoinsButton.interactable = false;

        // Without a saved LOGIN a fresh GUID is used, and it isn't stored here, so the user id
        // then changes from one run to the next.
        PhotonNetwork.AuthValues = new AuthenticationValues(PlayerPrefs.GetString("LOGIN", Guid.NewGuid().ToString()));
    }

    public void LeaveCurrentRoom()
    {
        // "NULL" is the marker for "no value", both for the login and for the saved room name.
        if (PlayerPrefs.GetString("Room_" + PlayerPrefs.GetString("LOGIN", "NULL"), "NULL") != "NULL")
        {
            PlayerPrefs.SetString("Room_" + PlayerPrefs.GetString("LOGIN", "NULL"), "NULL");
        }
    }

    public void StopFindingGame()
    {
        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
        _isStartedGame = false;
        _isTimerStart = false;
        _timerSecs = 0;
        _timerMins = 0;
        _creatingRoom = false;
        FindingGameButton.SetActive(false);
    }

    public void ConnectToServer()
    {
        // The GameType pref picks the mode; a value that matches no case does nothing.
        switch (PlayerPrefs.GetInt("GameType", 0))
        {
            case (int)GameTypeSelector.GameTypes.PublicGame: //QUICKGAME
                SettingsOpenScript.OpenGameSettingsWindow();
                PlayerPrefs.SetInt("Offline", 1);
                // The timer started here gates the join and create steps in Update.
                _isTimerStart = true;
                FindingGameButton.SetActive(true);
                break;
            case (int)GameTypeSelector.GameTypes.PrivateGame: //PRIVATE


                PlayerPrefs.SetInt("Offline", 0);

                SettingsOpenScript.OpenGameSettingsWindow();
                SettingsOpenScript.PrivateLobbyOpen();
                break;
            case (int)GameTypeSelector.GameTypes.BotsGame: //OFFLINE

                // Leaves the online session before offline mode is switched on.
                if (PhotonNetwork.connected)
                {
                    PhotonNetwork.Disconnect();
                }

                PhotonNetwork.offlineMode = true;
                PlayerPrefs.SetInt("Offline", 1);
                // In offline mode this join contacts no server; Photon creates a local room, so
                // the level can load at once.
                PhotonNetwork.JoinRandomRoom();
                LoadingScreen.SetActive(true);
                PhotonNetwork.player.WipeProps();

                PhotonNetwork.LoadLevel("mainMap");

                break;
        }
    }

    public void ReturnToRoom()
    {
        string roomName = PlayerPrefs.GetString("Room_" + PlayerPrefs.GetString("LOGIN", "NULL"),
            "NULL");
        if (roomName != "NULL")
        {
            LoadingScreen.SetActive(true);
            PhotonNetwork.ReJoinRoom(roomName);
        }
    }


    #region Photon

    private void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        // A rejoin that the server can't match to this player means the saved room is gone, so its
        // name is cleared and the room is no longer offered.
        if (((short)codeAndMsg[0]).Equals((short)ErrorCode.JoinFailedWithRejoinerNotFound)
            && PlayerPrefs.GetString("Room_" + PlayerPrefs.GetString("LOGIN", "NULL"), "NULL") != "NULL")
        {
            PlayerPrefs.SetString("Room_" + PlayerPrefs.GetString("LOGIN", "NULL"), "NULL");
        }

        LoadingScreen.SetActive(false);
        // Frees the search in Update to try another room.
        _isUsualConnecting = false;
    }

    public virtual void OnJoinedLobby()
    {
        // The team is reset to -1 on every lobby join.
        PhotonHelper.UpdateCustomProperty<int>(PhotonNetwork.player, "TeamID", -1);
        _timerSecs = 0;
        _timerMins = 0;
        // The timer and search state restart, so the 1 s and 5 s thresholds count from entering
        // the lobby.
        _timerTime = Time.time;
        _startedGettingRoomTime = Time.time;
        _isUsualConnecting = false;
    }

    private void Update()
    {
        // Offline bot games skip all connection, timer and matchmaking work.
        if (PhotonNetwork.offlineMode) return;

        if (PhotonNetwork.insideLobby && !_isTimerStart && !PhotonNetwork.inRoom) //После того как залогинились
        {
            string savedRoomName =
                PlayerPrefs.GetString("Room_" + PlayerPrefs.GetString("LOGIN", "NULL"),
                    "NULL");

            bool canRejoin = false;
            if (savedRoomName != string.Empty)
            {
                RoomInfo[] roomsInfo = PhotonNetwork.GetRoomList();
                // Only a saved room that is listed and still has more than one player counts as a
                // running battle.
                canRejoin = roomsInfo.Any(x => x.Name == savedRoomName &&
                    x.PlayerCount > 1);
            }

            if (canRejoin && !BattleIsOnButton.activeSelf)
            {
                if (FindingGameButton.activeSelf)
                {
                    FindingGameButton.SetActive(false);
                }

                BattleIsOnButton.SetActive(true);
            }
            else if (!canRejoin && BattleIsOnButton.activeSelf)
            {
                BattleIsOnButton.SetActive(false);
            }
        }

        // Runs every frame while disconnected, so a failed or dropped connection is retried
        // automatically. Version is sent as the game version, so only clients with the same value
        // are matched.
        if (AutoConnect && !PhotonNetwork.connected && PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            ConnectingMessage.GetComponentInChildren<Text>().text =
                LocalizationManager.Instance.GetLocalizedValue("connecting_to_server");
            ErrorConnectingButton.SetActive(false);
            PhotonNetwork.ConnectUsingSettings(Version.ToString()); // Коннектимся
        }


        if (_isTimerStart)
        {
            // Adds one second whenever more than a second has passed since the last tick. At 60
            // seconds the count rolls into a minute, and the text shows unpadded values such as
            // 1:5.
            if (Time.time > _timerTime + 1) //на 1 секунду больше
            {
                _timerSecs++;
                _timerTime = Time.time;
            }

            if (_timerSecs >= 60) //если секунды больше 60 - опускаем и прибавляем к минутам
            {
                _timerSecs = 0;
                _timerMins++;
            }

            TimerText.text = _timerMins + ":" + _timerSecs;
        }

        // Checked every frame. Only the master client closes the room and loads the map; the other
        // clients follow through automatic scene sync.
        if (!_isStartedGame && PhotonNetwork.inRoom)
            if (PhotonNetwork.room.PlayerCount == _expectingPlayersCount)
            {
                _isStartedGame = true;
                LoadingScreen.SetActive(true);
                if (PhotonNetwork.isMasterClient)
                {
                    PhotonNetwork.room.IsOpen = false;

                    PhotonNetwork.LoadLevel(
                        "mainMap");
                }
            }

        bool foundAnyRoom = false;
        // After 1 s joins the first open public room, and waits for the answer before it tries
        // again. Rooms named with "PRIV_ROOM_" are private and skipped.
        if (PhotonNetwork.insideLobby && _timerSecs >= 1 && !_creatingRoom && !_isUsualConnecting)
        {
            RoomInfo[] rooms = PhotonNetwork.GetRoomList();
            foreach (RoomInfo room in rooms)
            {
                if (room.Name.StartsWith("PRIV_ROOM_"))
                {
                    continue;
                }

                // The first open, non-full room in list order is joined. _isUsualConnecting stays
                // set until that join fails or the lobby is entered again.
                if (room.IsOpen && room.PlayerCount < room.MaxPlayers)
                {
                    _isUsualConnecting = true;
                    LoadingScreen.SetActive(true);
                    PhotonNetwork.JoinRoom(room.Name);
                    foundAnyRoom = true;
                    break;
                }
            }
        }

        // Runs only when no join is pending and none was started this frame.
        if (PhotonNetwork.insideLobby && _timerSecs >= 5 && !_creatingRoom && !foundAnyRoom && !_isUsualConnecting) //If 5 sec room is not find - lets create it
        {
            var roomOptions = new RoomOptions
            {
                MaxPlayers = _maxRoomPlayers,
                PlayerTtl = _playerReconnectTime
            };
            // With a null name, the server assigns the room name.
            PhotonNetwork.CreateRoom(null, roomOptions, null);

            PhotonNetwork.player.WipeProps();

            // Set once, so a second room is never created during the same search; StopFindingGame
            // clears it.
            _creatingRoom = true;

            Debug.Log("The D2S: Creating match..");
        }
    }

    public virtual void OnConnectedToMaster()
    {
        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.LeaveRoom();
        }

        FindGameButton.interactable = true;
        FindBotGameButton.interactable = true;
        StoreButton.interactable = true;
        SettingsButton.interactable = true;
        if (CoinsButton) CoinsButton.interactable = true;
        ConnectingMessage.SetActive(false);
        // MainWindow is opened only on the first connection; reconnects leave the current window
        // state as it is.
        if (!_isInited)
        {
            MainWindow.SetActive(true);
            _isInited = true;
        }

        // Needed because automatic lobby joining is turned off in Start; OnJoinedLobby follows.
        PhotonNetwork.JoinLobby();
    }

    public void OnJoinedRoom()
    {
        Room currRoom = PhotonNetwork.room;
        Hashtable customProps = currRoom.CustomProperties;
        Debug.Log(customProps);
        if (customProps != null && customProps.ContainsKey("PWD"))
        {
            if (customProps.ContainsKey("PWD") && customProps["PWD"].Equals(string.Empty))
            {
            }
        }
    }

    public virtual void OnPhotonRandomJoinFailed()
    {
        // A failed random join ends the search and resets its state.
        StopFindingGame();
    }

    public virtual void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        // Update's reconnect loop hides this error again on its next attempt.
        ConnectingMessage.GetComponentInChildren<Text>().text =
            LocalizationManager.Instance.GetLocalizedValue("error_connecting");
        ErrorConnectingButton.SetActive(true);
    }

    #endregion
}
