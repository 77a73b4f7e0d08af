/// <summary>
/// Internal enum of room join kinds, implicitly numbered 0 to 3.
/// </summary>
internal enum JoinType:int{CreateRoom,JoinRoom,JoinRandomRoom,JoinOrCreateRoom,}
