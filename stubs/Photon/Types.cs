// Stand-in for the Photon PUN client (not Photon itself): the data types the scripts use.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(IDictionary<object, object> other) : base(other) { }
        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }
        public override string ToString() { return "{" + string.Join(", ", this.Select(p => p.Key + "=" + p.Value)) + "}"; }
    }
}

namespace Photon
{
    /// <summary>A MonoBehaviour that knows its PhotonView.</summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum ServerConnection { MasterServer, GameServer, NameServer }

public enum DisconnectCause
{
    DisconnectByServerUserLimit, ExceptionOnConnect, DisconnectByServerTimeout, DisconnectByServerLogic,
    Exception, InvalidAuthentication, MaxCcuReached, InvalidRegion, SecurityExceptionOnConnect,
    DisconnectByClientTimeout, InternalReceiveException, AuthenticationTicketExpired
}

public static class ErrorCode
{
    public const short GameIdAlreadyExists = 32766;
    public const short GameFull = 32765;
    public const short GameClosed = 32764;
    public const short NoRandomMatchFound = 32760;
    public const short GameDoesNotExist = 32758;
    public const short JoinFailedWithRejoinerNotFound = 32748;
}

public class AuthenticationValues
{
    public string UserId { get; set; }
    public AuthenticationValues() { }
    public AuthenticationValues(string userId) { UserId = userId; }
}

public class TypedLobby
{
    public string Name;
    public LobbyType Type;
}

public class RoomOptions
{
    public byte MaxPlayers;
    public int PlayerTtl;
    public int EmptyRoomTtl;
    public bool IsVisible = true;
    public bool IsOpen = true;
    public ExitGames.Client.Photon.Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

/// <summary>A room as the lobby lists it. Two infos of the same room are equal.</summary>
public class RoomInfo
{
    internal readonly PhotonServer.ServerRoom Source;
    internal RoomInfo(PhotonServer.ServerRoom source) { Source = source; }

    public string Name { get { return Source.Name; } }
    public int PlayerCount { get { return Source.Players.Count; } }
    public byte MaxPlayers { get { return Source.MaxPlayers; } set { Source.MaxPlayers = value; } }
    public bool IsOpen { get { return Source.IsOpen; } set { Source.IsOpen = value; } }
    public bool IsVisible { get { return Source.IsVisible; } set { Source.IsVisible = value; } }
    /// <summary>Only the properties that the room lists in the lobby.</summary>
    public virtual ExitGames.Client.Photon.Hashtable CustomProperties
    {
        get
        {
            var listed = new ExitGames.Client.Photon.Hashtable();
            foreach (var key in Source.LobbyProperties) if (Source.Properties.ContainsKey(key)) listed[key] = Source.Properties[key];
            return listed;
        }
    }
    public bool removedFromList { get { return Source.Removed; } }

    public override bool Equals(object other) { return other is RoomInfo r && r.Name == Name; }
    public override int GetHashCode() { return Name.GetHashCode(); }
    public override string ToString() { return Name; }
}

/// <summary>The room this client is in.</summary>
public class Room : RoomInfo
{
    internal Room(PhotonServer.ServerRoom source) : base(source) { }
    public int PlayerTtl { get { return Source.PlayerTtl; } }
    public override ExitGames.Client.Photon.Hashtable CustomProperties { get { return Source.Properties; } }

    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable properties)
    {
        PhotonServer.Merge(Source.Properties, properties);
        // The listener's callback runs here before SetCustomProperties returns, with the changes
        // as given; online PUN raises it only when the server's property event comes back.
        PhotonNetwork.Callback("OnPhotonCustomRoomPropertiesChanged", properties);
        PhotonServer.RoomChanged(Source);
    }
}

public class PhotonPlayer
{
    public int ID { get; internal set; }
    public bool IsLocal { get; private set; }
    public bool isLocal { get { return IsLocal; } }
    public string UserId { get; internal set; }
    public bool IsInactive { get; internal set; }
    public ExitGames.Client.Photon.Hashtable CustomProperties { get; internal set; }
    string _nickName = "";

    public PhotonPlayer(bool isLocal, int id, string name)
    {
        IsLocal = isLocal;
        ID = id;
        _nickName = name;
        CustomProperties = new ExitGames.Client.Photon.Hashtable();
    }

    public string NickName
    {
        get { return _nickName; }
        set { _nickName = value; }
    }
    public string name { get { return _nickName; } set { _nickName = value; } }
    public bool IsMasterClient { get { return PhotonNetwork.room != null && PhotonNetwork.masterClient == this; } }
    public bool isMasterClient { get { return IsMasterClient; } }

    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable properties)
    {
        if (properties == null) return;
        PhotonServer.Merge(CustomProperties, properties);
        if (PhotonNetwork.inRoom) PhotonNetwork.Callback("OnPhotonPlayerPropertiesChanged", new object[] { this, properties });
    }

    /// <summary>Drops all custom properties of this player.</summary>
    public void WipeProps()
    {
        CustomProperties = new ExitGames.Client.Photon.Hashtable();
    }

    public override string ToString() { return "#" + ID + " " + NickName; }
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;
    public readonly double timestamp;
    public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
    {
        sender = player; this.timestamp = timestamp; photonView = view;
    }
}

/// <summary>The serialisation stream: values written by one side are read back in order.</summary>
public class PhotonStream
{
    readonly Queue<object> _data = new Queue<object>();
    public PhotonStream(bool write) { isWriting = write; }
    public bool isWriting { get; private set; }
    public bool isReading { get { return !isWriting; } }
    /// <summary>
    /// Unlike PUN, which throws when a stream in read mode is written or one in write mode is read,
    /// this stub queues and dequeues whatever isWriting says.
    /// </summary>
    public void SendNext(object obj) { _data.Enqueue(obj); }
    public object ReceiveNext() { return _data.Dequeue(); }
}

public static class PhotonExtensions
{
    public static PhotonView GetPhotonView(this GameObject go) { return go.GetComponent<PhotonView>(); }
}
