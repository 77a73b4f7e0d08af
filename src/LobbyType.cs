/// <summary>
/// Byte-backed lobby types whose values skip 1, with SqlLobby at 2.
/// </summary>
public enum LobbyType:byte{Default=0,SqlLobby=2,AsyncRandomLobby=3,}
