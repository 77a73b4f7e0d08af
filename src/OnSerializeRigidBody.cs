/// <summary>
/// Int-backed choice of which rigidbody velocities to serialize, numbered 0 to 2.
/// </summary>
public enum OnSerializeRigidBody:int{OnlyVelocity=0,OnlyAngularVelocity=1,All=2,}
