/*
 * Manages this client's Photon session during a match: it records the room, spawns the local
 * player, restores that player after a rejoin and retries the connection after a drop. A nonzero
 * MainPlayerViewId custom property, set by CreatePlayerObject, marks a rejoining client; Awake or
 * OnJoinedRoom then sets WaitingForReConnecting, and FixedUpdate calls ActivatePlayerObject until
 * the owned player is restored. Connection failures set _rejoin, and Update then ticks once per
 * second, showing messages in ConsoleDisplay, before it calls ReconnectAndRejoin.
 */
using Assets.Scripts.General.Helpers;
using Assets.Test;
using UnityEngine;
using UnityEngine.AI;

public class PhotonConnector : MonoBehaviour
{
    public GameObject MainGUI;
    /// <summary>
    /// Set in Awake to the newest instance, so other code can reach the connector without a
    /// reference.
    /// </summary>
    public static PhotonConnector Connector;

    public bool WaitingForReConnecting;

    private float _lastTimeSecs;
    private bool _startedGame;

    private string roomName;
    private bool _rejoin;
    private bool _isConnectedToMaster;

    /// <summary>
    /// Countdown in seconds before a rejoin attempt; Update lowers it by one each second while
    /// _rejoin is set.
    /// </summary>
    private int _secForRejoin = 5;

    void Awake()
    {
        Connector = this;

        // Read from the local player's custom properties with 0 as the default; a nonzero value
        // means a player object was already created and saved for this player.
        int mainPlayerViewId = PhotonHelper.GetCustomPropertyOrDefault(PhotonNetwork.player, "MainPlayerViewId", 0, -1);

        if (mainPlayerViewId != 0)
        {
            WaitingForReConnecting = true;
        }
    }

    void Start()
    {
        // In offline mode no room name is stored, and Update skips the reconnect logic as well.
        if (PhotonNetwork.offlineMode)
        {
            return;
        }

        if (PhotonNetwork.room != null)
        {
            roomName = PhotonNetwork.room.Name;
        }

        // The key is built from the saved login; for example, login "abc" gives "Room_abc", and a
        // missing login gives "Room_NULL".
        PlayerPrefs.SetString("Room_" + PlayerPrefs.GetString("LOGIN", "NULL"), roomName);

        ConsoleDisplay.ConsoleString = string.Empty;
    }

    public void CreatePlayerObject()
    {
        // Team index 0 spawns at SpawnSent and any other value at SpawnDire.
        GameObject spawn = Picker.TeamIndex == 0 ? GameObject.FindGameObjectWithTag("SpawnSent") : GameObject.FindGameObjectWithTag("SpawnDire");
        GameObject newPlayObj = spawn.GetComponent<ReSpawn>().SpawnDefaultPlayer(false);
        newPlayObj.transform.parent = GameObject.FindGameObjectWithTag("ZeroPointPlayers").transform;
        newPlayObj.transform.localPosition = Vector3.zero;

        NavMeshHit hit;
        // The player is moved and its NavMeshAgent enabled only if a navmesh point lies within 5
        // units of the spawn.
        if (NavMesh.SamplePosition(spawn.transform.position, out hit, 5.0f, NavMesh.AllAreas))
        {
            Transform photonPlayerDefault = newPlayObj.transform.Find("playerDefault");

            photonPlayerDefault.transform.position = hit.position;
            photonPlayerDefault.GetComponent<NavMeshAgent>().enabled = true;

            PhotonView playerPhotView = newPlayObj.GetComponent<PhotonView>();

            // Only the locally owned view is registered in Picker and has its view id saved in the
            // properties, which lets ActivatePlayerObject find it after a rejoin.
            if (playerPhotView.isMine)
            {
                Picker.MainPlayer = photonPlayerDefault.gameObject;
                Picker.MainCharacteristics = photonPlayerDefault.GetComponent<PlayerCharacteristics>();
                Picker.MainController = photonPlayerDefault.GetComponent<Controller>();

                PhotonHelper.UpdateCustomProperty(PhotonNetwork.player, "MainPlayerViewId", playerPhotView.viewID, -1);
            }
        }
    }

    void OnConnectionFail(DisconnectCause cause)
    {
        // A drop on the game server triggers an immediate rejoin: setting _lastTimeSecs one second
        // back and _secForRejoin to 0 makes the next Update attempt ReconnectAndRejoin at once.
        if (PhotonNetwork.Server == ServerConnection.GameServer)
        {
            ConsoleDisplay.ConsoleString = LocalizationManager.Instance.GetLocalizedValue("error_connecting");

            _lastTimeSecs = Time.time - 1;
            _secForRejoin = 0;
            _rejoin = true;
            _isConnectedToMaster = false;
        }
    }

    /// <summary>
    /// Takes the same path as a server timeout, so it has an effect only while connected to the
    /// game server.
    /// </summary>
    public void ImitateFailed()
    {
        OnConnectionFail(DisconnectCause.DisconnectByServerTimeout);
    }

    public virtual void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        // A failed connection waits instead: Update shows the error_reconnect countdown from 5 to
        // 1 on five one-second ticks and retries on the sixth.
        _rejoin = true;
        _lastTimeSecs = Time.time;

        _secForRejoin = 5;

        _isConnectedToMaster = false;
    }

    void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        if (PhotonNetwork.isMasterClient)
        {
            Picker.PickerScript.ChatScript.SendTextToChat("<color=yellow>" + player.NickName + "</color> " + LocalizationManager.Instance.GetLocalizedValue("player_connected"));
        }
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        if (PhotonNetwork.isMasterClient)
        {
            Picker.PickerScript.ChatScript.SendTextToChat("<color=yellow>" + player.NickName + "</color> " + LocalizationManager.Instance.GetLocalizedValue("player_disconnected"));
        }
    }

    public void OnJoinedRoom()
    {
        int mainPlayerViewId = PhotonHelper.GetCustomPropertyOrDefault(PhotonNetwork.player, "MainPlayerViewId", 0, -1);

        if (mainPlayerViewId != 0)
        {
            int teamId = PhotonHelper.GetCustomPropertyOrDefault(PhotonNetwork.player, "TeamID", 0, -1);
            // TeamID parity maps to the Picker team: an even id gives TeamIndex 1 and an odd id
            // gives 0.
            Picker.TeamIndex = teamId % 2 == 0 ? 1 : 0;

            WaitingForReConnecting = true;
        }
    }

    void FixedUpdate()
    {
        if (WaitingForReConnecting)
        {
            // Polled every physics step until ActivatePlayerObject restores the player and clears
            // the flag.
            ActivatePlayerObject();
        }
    }

    public void ActivatePlayerObject()
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        // Each Player-tagged object with a PhotonView is checked: the one matching the saved id is
        // restored as the local player, and the others are only moved to the positions stored in
        // their owners' properties.
        int mainPlayerViewId = PhotonHelper.GetCustomPropertyOrDefault(PhotonNetwork.player, "MainPlayerViewId", 0, -1);

        foreach (GameObject playerObject in players)
        {
            PhotonView playerView = playerObject.GetPhotonView();

            if (playerView == null)
            {
                continue;
            }

            Transform player = playerView.transform.Find("playerDefault");

            if (playerView.viewID == mainPlayerViewId)
            {
                MainGUI.SetActive(true);
                ReSpawn.KeptPhotonPlayer = playerView.gameObject;
                
                Picker.MainPlayer = player.gameObject;
                Picker.MainCharacteristics = player.GetComponent<PlayerCharacteristics>();
                Picker.MainController = player.GetComponent<Controller>();
                Picker.MainCharacteristics.IsSentinel = (Picker.TeamIndex == 0);

                // Team is re-sent as a buffered call, so clients that join later also apply it
                // through SyncData.
                playerView.RPC("SyncData", PhotonTargets.AllBuffered, "Team", false, (double)Picker.TeamIndex);

                // Restoration happens only when HealthCurrent.Equals(0) is false; otherwise
                // WaitingForReConnecting stays set and the next FixedUpdate checks again.
                if (!Picker.MainCharacteristics.Model.HealthCurrent.Equals(0))
                {
                    playerView.transform.parent = GameObject.FindGameObjectWithTag("ZeroPointPlayers").transform;
                    playerView.transform.localPosition = Vector3.zero;

                    GameObject spawn = Picker.TeamIndex == 0 ? GameObject.FindGameObjectWithTag("SpawnSent") : GameObject.FindGameObjectWithTag("SpawnDire");
                    // The saved position falls back to the team spawn position and the rotation to
                    // identity; the position is applied as a local position under
                    // ZeroPointPlayers.
                    Vector3 previousLocation = PhotonHelper.GetCustomPropertyOrDefault(PhotonNetwork.player, "CurrentPosition", spawn.transform.position, -1);
                    Quaternion restoreRotation = PhotonHelper.GetCustomPropertyOrDefault(PhotonNetwork.player, "CurrentRotation", Quaternion.identity, -1);

                    player.transform.rotation = restoreRotation;
                    player.transform.localPosition = previousLocation;
                    player.GetComponent<NavMeshAgent>().enabled = true;

                    Picker.MainPlayer.SetActive(true);

                    // Buffered, so remote copies, including those on later joiners, show this
                    // player through SetPlayerActive.
                    playerView.RPC("SetPlayerActive", PhotonTargets.AllBuffered, playerView.viewID);

                    // The hero name stored in the properties picks the skill set again; it is
                    // empty when the property is missing.
                    Picker.pickedHero = PhotonHelper.GetCustomPropertyOrDefault<string>(PhotonNetwork.player, "Hero", string.Empty, -1);
                    SkillPicker.SkillPickerScript.Pick(Picker.pickedHero);
                    GameObject.Find("Music").GetComponent<IngameMusic>().PlaySound("LiningMusic");

                    // Clearing both flags ends the polling and cancels any pending rejoin
                    // countdown.
                    _rejoin = false;
                    WaitingForReConnecting = false;
                }
            }
            else
            {
                // Other players fall back to the origin when they have stored no position.
                Vector3 lastPosition = PhotonHelper.GetCustomPropertyOrDefault(playerView.owner, "CurrentPosition", Vector3.zero, -1);
                Quaternion restoreRotation = PhotonHelper.GetCustomPropertyOrDefault(playerView.owner, "CurrentRotation", Quaternion.identity, -1);

                player.transform.rotation = restoreRotation;
                player.transform.localPosition = lastPosition;
            }
        }
    }

    public virtual void OnConnectedToMaster()
    {
        _isConnectedToMaster = true;
    }

    void Update()
    {
        if (PhotonNetwork.offlineMode)
        {
            return;
        }

        if (_rejoin && Time.time >= _lastTimeSecs + 1.0f)
        {
            if (_secForRejoin <= 0)
            {
                // A reconnect is tried only when fully disconnected and not back on the master. If
                // ReconnectAndRejoin returns false, the five-second countdown restarts.
                if (!_isConnectedToMaster && PhotonNetwork.connectionState == ConnectionState.Disconnected && !PhotonNetwork.connected)
                {
                    ConsoleDisplay.ConsoleString = LocalizationManager.Instance.GetLocalizedValue("connecting");

                    if (!PhotonNetwork.ReconnectAndRejoin())
                    {
                        OnFailedToConnectToPhoton(DisconnectCause.DisconnectByServerLogic);

                        return;
                    }

                    // Once an attempt has started, no further retries run until a failure callback
                    // sets _rejoin again.
                    _rejoin = false;
                }
            }
            else
            {
                if (_secForRejoin > 0)
                {
                    ConsoleDisplay.ConsoleString = LocalizationManager.Instance.GetLocalizedValue("error_reconnect") + _secForRejoin;
                }
            }

            // Runs once per elapsed second, so each tick lowers the countdown by one.
            _secForRejoin -= 1;
            _lastTimeSecs = Time.time;
        }
        else
        {
            // Once connected with no rejoin pending, leftover connecting or reconnect messages are
            // cleared from the console.
            if (!_rejoin && PhotonNetwork.connectionState == ConnectionState.Connected)
            {
                if (ConsoleDisplay.ConsoleString.Contains(LocalizationManager.Instance.GetLocalizedValue("connecting")) || ConsoleDisplay.ConsoleString.Contains(LocalizationManager.Instance.GetLocalizedValue("error_reconnect")))
                {
                    ConsoleDisplay.ConsoleString = string.Empty;
                }
            }
        }
    }
}
