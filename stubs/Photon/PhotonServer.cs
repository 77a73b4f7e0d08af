// Stand-in for the Photon server (not Photon itself): rooms held in this process, and the other
// players ("peers"), who exist only through the start's `peer` commands. A peer acts as the game's own
// client would: a peer that holds the master client loads mainMap once its room is ready (a private
// room at once, a public one at two players).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

public static class PhotonServer
{
    public class ServerRoom
    {
        public string Name;
        public bool IsOpen = true, IsVisible = true, Removed, Offline;
        public byte MaxPlayers;
        public int PlayerTtl;
        public int MasterId;
        public int NextActor = 1;
        public readonly Hashtable Properties = new Hashtable();
        /// <summary>The properties that the lobby's room list shows.</summary>
        public string[] LobbyProperties = new string[0];
        /// <summary>Active and inactive players: an inactive one keeps its slot for PlayerTtl ms.</summary>
        public readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();
        public readonly Dictionary<int, double> InactiveSince = new Dictionary<int, double>();
        /// <summary>The room's event cache, in order: the objects instantiated and the buffered RPCs, replayed to a client that rejoins.</summary>
        public readonly List<CachedEvent> Cache = new List<CachedEvent>();

        public IEnumerable<PhotonPlayer> Active { get { return Players.Where(p => !p.IsInactive); } }
        public bool Full { get { return MaxPlayers > 0 && Players.Count >= MaxPlayers; } }
    }

    /// <summary>An Instantiate (Prefab set) or a buffered RPC (Method set) that the server keeps for the room.</summary>
    public class CachedEvent
    {
        public string Prefab;
        public UnityEngine.Vector3 Position;
        public UnityEngine.Quaternion Rotation;
        public int[] ViewIds;
        public int OwnerId;
        public object[] Data;
        public int ViewId;
        public string Method;
        public object[] Parameters;
        public PhotonPlayer Sender;
    }

    internal static readonly List<ServerRoom> Rooms = new List<ServerRoom>();
    /// <summary>The server's clock in seconds; it runs with the client's frames.</summary>
    public static double Clock { get; private set; }

    /// <summary>A server started anew: no rooms.</summary>
    public static void Reset() { Rooms.Clear(); }

    internal static IEnumerable<ServerRoom> Listed { get { return Rooms.Where(r => !r.Removed && !r.Offline && r.IsVisible); } }
    internal static ServerRoom Find(string name) { return Rooms.FirstOrDefault(r => !r.Removed && r.Name == name); }
    internal static int OnlinePeers { get { return Rooms.Where(r => !r.Removed).Sum(r => r.Active.Count(p => !p.IsLocal)); } }

    internal static ServerRoom Create(string name, RoomOptions options, bool offline)
    {
        options = options ?? new RoomOptions();
        var room = new ServerRoom
        {
            Name = name ?? Guid.NewGuid().ToString(),
            MaxPlayers = options.MaxPlayers,
            PlayerTtl = options.PlayerTtl,
            IsOpen = options.IsOpen,
            IsVisible = options.IsVisible,
            LobbyProperties = options.CustomRoomPropertiesForLobby ?? new string[0],
            Offline = offline
        };
        Merge(room.Properties, options.CustomRoomProperties);
        Rooms.Add(room);
        return room;
    }

    /// <summary>Applies changed properties; a null value removes its key.</summary>
    internal static void Merge(Hashtable target, Hashtable changes)
    {
        if (changes == null) return;
        foreach (var pair in changes.ToList())
            if (pair.Value == null) target.Remove(pair.Key);
            else target[pair.Key] = pair.Value;
    }

    internal static void Add(ServerRoom room, PhotonPlayer player)
    {
        player.ID = room.NextActor++;
        player.IsInactive = false;
        room.Players.Add(player);
        if (room.MasterId == 0 || room.Players.All(p => p.ID != room.MasterId || p.IsInactive)) room.MasterId = player.ID;
        PeerActs(room);
    }

    /// <summary>A player leaves: with a PlayerTtl its slot stays, inactive, for a rejoin.</summary>
    internal static void Remove(ServerRoom room, PhotonPlayer player, bool keepSlot)
    {
        room.Players.Remove(player);
        if (keepSlot && room.PlayerTtl != 0)
        {
            var slot = new PhotonPlayer(false, player.ID, player.NickName)
            {
                UserId = player.UserId, IsInactive = true, CustomProperties = new Hashtable(player.CustomProperties)
            };
            room.Players.Add(slot);
            room.InactiveSince[slot.ID] = Clock;
        }
        else Forget(room, player.ID);
        SwitchMaster(room);
        if (!room.Active.Any()) room.Removed = true;
    }

    /// <summary>A player gone for good: the room forgets its instantiations and buffered RPCs, and the others destroy its objects.</summary>
    static void Forget(ServerRoom room, int id)
    {
        room.Cache.RemoveAll(e => e.Prefab != null ? e.OwnerId == id : e.Sender.ID == id);
        if (PhotonNetwork.InRoom(room) && id != PhotonNetwork.player.ID)
            foreach (var view in UnityEngine.Object.FindObjectsOfType<PhotonView>().Where(v => v.ownerId == id).ToList())
                UnityEngine.Object.Destroy(view.gameObject);
    }

    static void SwitchMaster(ServerRoom room)
    {
        if (room.Active.Any(p => p.ID == room.MasterId)) return;
        var next = room.Active.OrderBy(p => p.ID).FirstOrDefault();
        room.MasterId = next == null ? 0 : next.ID;
        if (next != null && PhotonNetwork.InRoom(room)) PhotonNetwork.Callback("OnMasterClientSwitched", next);
        PeerActs(room);
    }

    /// <summary>Advances the server clock; inactive slots past their PlayerTtl are dropped.</summary>
    internal static void Tick(double seconds)
    {
        Clock += seconds;
        foreach (var room in Rooms.Where(r => !r.Removed))
            foreach (var slot in room.Players.Where(p => p.IsInactive && room.PlayerTtl > 0
                                                          && Clock >= room.InactiveSince[p.ID] + room.PlayerTtl / 1000.0).ToList())
                room.Players.Remove(slot);
    }

    internal static void RoomChanged(ServerRoom room)
    {
        PhotonNetwork.SyncScene(room);
    }

    /// <summary>What a peer that is master client does, as the game's client would.</summary>
    static void PeerActs(ServerRoom room)
    {
        var master = room.Active.FirstOrDefault(p => p.ID == room.MasterId);
        if (master == null || master.IsLocal || room.Properties["curScn"] != null) return;
        bool isPrivate = room.Name.StartsWith("PRIV_ROOM_");
        if (!isPrivate && room.Players.Count < 2) return;
        if (!isPrivate) room.IsOpen = false;
        room.Properties["curScn"] = "mainMap";
        RoomChanged(room);
    }

    // ---- the start's `peer` commands ------------------------------------------------------

    /// <summary>`peer room NAME [PASSWORD]`: a peer called "host" opens a room (PRIV_ROOM_… is private).</summary>
    public static string PeerRoom(string name, string password)
    {
        if (Find(name) != null) return "room " + name + " exists already";
        var room = Create(name, new RoomOptions { MaxPlayers = 4, PlayerTtl = 300000, CustomRoomPropertiesForLobby = new[] { "PWD" } }, false);
        if (!string.IsNullOrEmpty(password)) room.Properties["PWD"] = password;
        Add(room, Peer("host"));
        return "host opened room " + name;
    }

    /// <summary>`peer join NAME`: a peer joins the room this client is in.</summary>
    public static string PeerJoin(string name)
    {
        var room = PhotonNetwork.ServerRoom;
        if (room == null || room.Offline) return "not in an online room";
        if (!room.IsOpen || room.Full) return "the room is closed or full";
        var peer = Peer(name);
        Add(room, peer);
        PhotonNetwork.Callback("OnPhotonPlayerConnected", peer);
        return name + " joined " + room.Name;
    }

    /// <summary>`peer leave NAME`: a peer leaves the room this client is in.</summary>
    public static string PeerLeave(string name)
    {
        var room = PhotonNetwork.ServerRoom;
        var peer = room == null ? null : room.Active.FirstOrDefault(p => !p.IsLocal && p.NickName == name);
        if (peer == null) return "no player " + name + " in this room";
        Remove(room, peer, false);
        PhotonNetwork.Callback("OnPhotonPlayerDisconnected", peer);
        return name + " left " + room.Name;
    }

    /// <summary>A peer's player, with the team its own client sets in the lobby (none: -1).</summary>
    static PhotonPlayer Peer(string name)
    {
        var peer = new PhotonPlayer(false, 0, name) { UserId = name };
        peer.CustomProperties["TeamID"] = -1;
        return peer;
    }
}
