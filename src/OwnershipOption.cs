/// <summary>
/// Int-backed ownership options Fixed, Takeover and Request, numbered 0 to 2.
/// </summary>
public enum OwnershipOption:int{Fixed=0,Takeover=1,Request=2,}
