// Stand-in for the Photon PUN client (not Photon itself), talking to the in-process PhotonServer.
// Operations answer on the next frame, through PUN's callbacks sent to every active script.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class PhotonNetwork
{
    static ConnectionState _state;
    static bool _offlineMode, _busy;
    static Room _room;
    static string _lastRoomName;
    static int _lastViewSubId;
    static PhotonHandler _handler;
    static readonly List<Action> _queue = new List<Action>();

    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true, -1, "");
    public static bool autoJoinLobby = true;
    public static bool automaticallySyncScene;
    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;
    public static AuthenticationValues AuthValues;
    public static ServerConnection Server { get; private set; }
    public static bool insideLobby { get; private set; }
    /// <summary>Builds the objects that Instantiate names: the start hands in its prefab builders.</summary>
    public static IPunPrefabPool PrefabPool;

    public static bool offlineMode
    {
        get { return _offlineMode; }
        set
        {
            if (value == _offlineMode) return;
            if (value && _state == ConnectionState.Connected) { Debug.LogError("Disconnect before going offline."); return; }
            _offlineMode = value;
            if (!value) _room = null;
        }
    }

    public static bool connected { get { return _offlineMode || _state == ConnectionState.Connected; } }
    public static ConnectionState connectionState { get { return _offlineMode ? ConnectionState.Connected : _state; } }
    public static Room room { get { return _room; } }
    public static bool inRoom { get { return _room != null; } }
    internal static PhotonServer.ServerRoom ServerRoom { get { return _room == null ? null : _room.Source; } }
    internal static bool InRoom(PhotonServer.ServerRoom r) { return _room != null && _room.Source == r; }
    public static PhotonPlayer masterClient { get { return _room == null ? null : Player(_room.Source.MasterId); } }
    public static bool isMasterClient { get { return _offlineMode || (_room != null && _room.Source.MasterId == player.ID); } }
    public static PhotonPlayer[] playerList { get { return _room == null ? new PhotonPlayer[0] : _room.Source.Active.ToArray(); } }
    public static string playerName { get { return player.NickName; } set { player.NickName = value; } }
    public static int countOfPlayers { get { return (connected && !_offlineMode ? 1 : 0) + PhotonServer.OnlinePeers; } }

    internal static PhotonPlayer Player(int id)
    {
        if (_room == null) return id == player.ID ? player : null;
        return _room.Source.Players.FirstOrDefault(p => p.ID == id);
    }

    // ---- connection ------------------------------------------------------------------------

    public static bool ConnectUsingSettings(string gameVersion)
    {
        // In offline mode this stub returns false and stays offline, whereas PUN turns offline
        // mode off, logs a warning and connects.
        if (_offlineMode || _state != ConnectionState.Disconnected) return false;
        _state = ConnectionState.Connecting;
        Later(() =>
        {
            _state = ConnectionState.Connected;
            ToMaster();
        });
        return true;
    }

    static void ToMaster()
    {
        Server = ServerConnection.MasterServer;
        if (autoJoinLobby) JoinLobby();
        else Callback("OnConnectedToMaster");
    }

    public static bool JoinLobby()
    {
        if (!connected || _offlineMode || inRoom) return false;
        Later(() =>
        {
            insideLobby = true;
            Callback("OnJoinedLobby");
            Callback("OnReceivedRoomListUpdate");
        });
        return true;
    }

    public static void Disconnect()
    {
        if (_offlineMode)
        {
            _offlineMode = false;
            _room = null;
            Later(() => Callback("OnDisconnectedFromPhoton"));
            return;
        }
        if (_state == ConnectionState.Disconnected) return;
        Drop(true);
        _state = ConnectionState.Disconnected;
        Later(() => Callback("OnDisconnectedFromPhoton"));
    }

    /// <summary>Leaves the server's room at once: as a disconnect, or as a leave.</summary>
    static void Drop(bool keepSlot)
    {
        if (_room != null && !_room.Source.Offline)
        {
            _lastRoomName = _room.Name;
            PhotonServer.Remove(_room.Source, player, keepSlot);
            LocalCleanupAnythingInstantiated();
        }
        _room = null;
        insideLobby = false;
        _busy = false;
    }

    // ---- rooms -----------------------------------------------------------------------------

    public static RoomInfo[] GetRoomList()
    {
        return insideLobby ? PhotonServer.Listed.Select(r => new RoomInfo(r)).ToArray() : new RoomInfo[0];
    }

    static bool Ready()
    {
        if (_offlineMode) return !inRoom;
        if (_state != ConnectionState.Connected || inRoom || _busy)
        {
            Debug.LogError("Operation failed: the client is not on the master server or not yet ready.");
            return false;
        }
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!Ready()) return false;
        Operation(() =>
        {
            if (PhotonServer.Find(roomName) != null && !_offlineMode)
                Callback("OnPhotonCreateRoomFailed", new object[] { ErrorCode.GameIdAlreadyExists, "A game with this name exists already." });
            else Enter(PhotonServer.Create(roomName, roomOptions, _offlineMode), true);
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        // In offline mode this stub refuses to join (JoinOrCreateRoom below does too), whereas PUN
        // enters a local offline room under that name when no room is entered yet.
        if (_offlineMode || !Ready()) return false;
        Operation(() =>
        {
            var r = PhotonServer.Find(roomName);
            short error = r == null ? ErrorCode.GameDoesNotExist : !r.IsOpen ? ErrorCode.GameClosed : r.Full ? ErrorCode.GameFull : (short)0;
            if (error != 0) Callback("OnPhotonJoinRoomFailed", new object[] { error, "Joining " + roomName + " failed." });
            else Enter(r, false);
        });
        return true;
    }

    public static bool JoinRandomRoom()
    {
        if (_offlineMode) return CreateRoom(null, null, null);
        if (!Ready()) return false;
        Operation(() =>
        {
            var r = PhotonServer.Listed.FirstOrDefault(x => x.IsOpen && !x.Full);
            if (r == null) Callback("OnPhotonRandomJoinFailed", new object[] { ErrorCode.NoRandomMatchFound, "No match found" });
            else Enter(r, false);
        });
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (_offlineMode || !Ready()) return false;
        Operation(() =>
        {
            var r = PhotonServer.Find(roomName);
            if (r != null && r.IsOpen && !r.Full) Enter(r, false);
            else if (r != null) Callback("OnPhotonJoinRoomFailed", new object[] { r.IsOpen ? ErrorCode.GameFull : ErrorCode.GameClosed, "Joining " + roomName + " failed." });
            else Enter(PhotonServer.Create(roomName, roomOptions, false), true);
        });
        return true;
    }

    /// <summary>Takes this user's inactive slot in the room again.</summary>
    public static bool ReJoinRoom(string roomName)
    {
        if (_offlineMode || !Ready()) return false;
        Operation(() => Rejoin(roomName));
        return true;
    }

    public static bool ReconnectAndRejoin()
    {
        if (_offlineMode || _lastRoomName == null || _state != ConnectionState.Disconnected) return false;
        _state = ConnectionState.Connecting;
        var roomName = _lastRoomName;
        Later(() =>
        {
            _state = ConnectionState.Connected;
            Server = ServerConnection.GameServer;
            Rejoin(roomName);
        });
        return true;
    }

    static void Rejoin(string roomName)
    {
        var r = PhotonServer.Find(roomName);
        var userId = AuthValues == null ? null : AuthValues.UserId;
        var slot = r == null ? null : r.Players.FirstOrDefault(p => p.IsInactive && p.UserId == userId);
        if (slot == null)
        {
            Callback("OnPhotonJoinRoomFailed", new object[] { r == null ? ErrorCode.GameDoesNotExist : ErrorCode.JoinFailedWithRejoinerNotFound, "Rejoining " + roomName + " failed." });
            if (Server == ServerConnection.GameServer) ToMaster();
            return;
        }
        r.Players.Remove(slot);
        player.ID = slot.ID;
        player.CustomProperties = slot.CustomProperties;
        player.IsInactive = false;
        r.Players.Add(player);
        if (!r.Active.Any(p => p.ID == r.MasterId)) r.MasterId = player.ID;
        Joined(r, false);
    }

    public static bool LeaveRoom()
    {
        if (!inRoom) return false;
        bool offline = _room.Source.Offline;
        Drop(true);
        Later(() =>
        {
            Callback("OnLeftRoom");
            if (!offline) ToMaster();
        });
        return true;
    }

    static void Operation(Action answer)
    {
        _busy = true;
        Later(() =>
        {
            _busy = false;
            answer();
        });
    }

    static void Enter(PhotonServer.ServerRoom r, bool created)
    {
        player.UserId = AuthValues == null ? null : AuthValues.UserId;
        PhotonServer.Add(r, player);
        Joined(r, created);
    }

    static void Joined(PhotonServer.ServerRoom r, bool created)
    {
        insideLobby = false;
        Server = ServerConnection.GameServer;
        _room = new Room(r);
        _lastRoomName = r.Name;
        if (created) Callback("OnCreatedRoom");
        Callback("OnJoinedRoom");
        SyncScene(r);
        if (r.Cache.Count > 0) _replay = r;
    }

    /// <summary>A room joined with cached events: they are replayed once the room's level is loaded.</summary>
    static PhotonServer.ServerRoom _replay;

    /// <summary>
    /// The server's cached events, as a joining client gets them: each object instantiated and not
    /// destroyed is built again with its view ids, owner and data, and each buffered RPC runs again, in order.
    /// </summary>
    static void Replay(PhotonServer.ServerRoom r)
    {
        foreach (var e in r.Cache.ToList())
        {
            if (e.Prefab != null)
            {
                var go = PrefabPool.Instantiate(e.Prefab, e.Position, e.Rotation);
                if (go == null) continue;
                var views = go.GetComponentsInChildren<PhotonView>(true);
                for (int i = 0; i < views.Length && i < e.ViewIds.Length; i++)
                {
                    views[i].viewID = e.ViewIds[i];
                    views[i].ownerId = e.OwnerId;
                    views[i].instantiationData = e.Data;
                    views[i].isRuntimeInstantiated = true;
                }
                go.SetActive(true);
            }
            else
            {
                var view = PhotonView.Find(e.ViewId);
                if (view != null) view.ExecuteRpc(e.Method, e.Parameters, e.Sender);
            }
        }
    }

    /// <summary>As the client does when it leaves its room: every object instantiated over the network goes.</summary>
    static void LocalCleanupAnythingInstantiated()
    {
        foreach (var view in UnityEngine.Object.FindObjectsOfType<PhotonView>().Where(v => v.isRuntimeInstantiated).ToList())
            if (view) UnityEngine.Object.Destroy(view.gameObject);
    }

    /// <summary>With automaticallySyncScene, a client follows the level that the master client loaded.</summary>
    internal static void SyncScene(PhotonServer.ServerRoom r)
    {
        var level = r.Properties["curScn"] as string;
        if (automaticallySyncScene && InRoom(r) && !isMasterClient && level != null && SceneManager.GetActiveScene().name != level)
            SceneManager.LoadScene(level);
    }

    public static void LoadLevel(string levelName)
    {
        if (automaticallySyncScene && inRoom && isMasterClient) _room.Source.Properties["curScn"] = levelName;
        SceneManager.LoadScene(levelName);
    }

    // ---- objects and RPCs ------------------------------------------------------------------

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data = null)
    {
        if (!connected || !inRoom)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
            return null;
        }
        // PrefabPool has no default in this stub, whereas PUN falls back to a pool that loads the
        // prefab from Resources, so the start must set it before anything is instantiated.
        var go = PrefabPool.Instantiate(prefabName, position, rotation);
        if (go == null) return null;
        foreach (var view in go.GetComponentsInChildren<PhotonView>(true))
        {
            // Ids count up from player.ID × 1000 with no wrap-around or reuse of freed numbers, as
            // PUN's allocation has. For example, player 2's first view gets 2001, and the counter
            // carries on across rooms because nothing here resets it.
            view.viewID = player.ID * 1000 + ++_lastViewSubId;
            view.ownerId = player.ID;
            view.instantiationData = data;
            view.isRuntimeInstantiated = true;
        }
        if (!_room.Source.Offline)
            _room.Source.Cache.Add(new PhotonServer.CachedEvent
            {
                Prefab = prefabName, Position = position, Rotation = rotation, OwnerId = player.ID, Data = data,
                ViewIds = go.GetComponentsInChildren<PhotonView>(true).Select(v => v.viewID).ToArray()
            });
        go.SetActive(true);
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(player, Time.time, go.GetComponent<PhotonView>()));
        return go;
    }

    public static void Destroy(PhotonView view) { if (view != null) Destroy(view.gameObject); }

    /// <summary>Destroys the object here and for all: the server forgets its instantiation and its buffered RPCs.</summary>
    public static void Destroy(GameObject go)
    {
        if (go == null) return;
        if (inRoom)
        {
            // Here any client may destroy the object, whereas PUN logs an error and refuses when
            // the client is neither its owner nor the master client.
            var ids = go.GetComponentsInChildren<PhotonView>(true).Select(v => v.viewID).ToList();
            _room.Source.Cache.RemoveAll(e => e.Prefab != null ? e.ViewIds.Any(ids.Contains) : ids.Contains(e.ViewId));
        }
        if (PrefabPool != null) PrefabPool.Destroy(go);
        else UnityEngine.Object.Destroy(go);
    }

    internal static void RPC(PhotonView view, string method, PhotonTargets target, object[] parameters)
    {
        if (!connected) return;
        if (!inRoom)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + method + "\" is not executed.");
            return;
        }
        bool buffered = target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered || target == PhotonTargets.AllBufferedViaServer;
        // In this stub the only effects of an RPC are the local call and the server cache, unlike
        // PUN. Nothing is sent to any other client. The via-server target runs at once rather than
        // when the server echoes it back. A MasterClient call made by a client that is not the
        // master is dropped instead of being delivered to the master.
        bool here = target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered
                    && (target != PhotonTargets.MasterClient || isMasterClient);
        var sender = player;
        if (buffered && !_room.Source.Offline)
            _room.Source.Cache.Add(new PhotonServer.CachedEvent { ViewId = view.viewID, Method = method, Parameters = parameters, Sender = sender });
        if (here) view.ExecuteRpc(method, parameters, sender);
    }

    // ---- dispatch --------------------------------------------------------------------------

    static void Later(Action a)
    {
        Handler();
        _queue.Add(a);
    }

    static void Handler()
    {
        if (_handler == null)
        {
            var go = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _handler = go.AddComponent<PhotonHandler>();
        }
    }

    /// <summary>PUN's callbacks go to every active script that has the method.</summary>
    internal static void Callback(string name, object arg = null)
    {
        foreach (var go in Engine.Objects.ToList())
            if (go && go.activeInHierarchy) go.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
    }

    internal static void Dispatch()
    {
        PhotonServer.Tick(Time.deltaTime);
        var level = _replay == null ? null : _replay.Properties["curScn"] as string;
        if (_replay != null && (level == null || SceneManager.GetActiveScene().name == level))
        {
            var r = _replay;
            _replay = null;
            if (InRoom(r)) Replay(r);
        }
        var due = _queue.ToList();
        _queue.Clear();
        foreach (var a in due) a();
    }

    /// <summary>A new start of the game: the old client's connection is gone; its room slot waits for a rejoin.</summary>
    internal static void NewProcess()
    {
        if (_room != null && !_room.Source.Offline) PhotonServer.Remove(_room.Source, player, true);
        _room = null;
        _state = ConnectionState.Disconnected;
        _offlineMode = _busy = insideLobby = automaticallySyncScene = false;
        autoJoinLobby = true;
        _lastRoomName = null;
        _replay = null;
        _queue.Clear();
        AuthValues = null;
        player = new PhotonPlayer(true, -1, "");
    }
}

/// <summary>Runs the client's dispatch once a frame, as PUN's own handler object does.</summary>
public class PhotonHandler : UnityEngine.MonoBehaviour
{
    void Update() { PhotonNetwork.Dispatch(); }
}
