/// <summary>
/// Byte-backed join modes, from Default at 0 to RejoinOnly at 3.
/// </summary>
public enum JoinMode : byte
{
    Default = 0,
    CreateIfNotExists = 1,
    JoinOrRejoin = 2,
    RejoinOnly = 3
}
