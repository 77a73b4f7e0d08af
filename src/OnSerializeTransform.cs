/// <summary>
/// Int-backed choice of which transform parts to serialize, from OnlyPosition to All.
/// </summary>
public enum OnSerializeTransform:int{OnlyPosition=0,OnlyRotation=1,OnlyScale=2,PositionAndRotation=3,All=4,}
