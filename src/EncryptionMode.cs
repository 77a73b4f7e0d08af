/// <summary>
/// Two int-backed encryption modes: PayloadEncryption is 0 and DatagramEncryption is 10.
/// </summary>
public enum EncryptionMode:int{PayloadEncryption=0,DatagramEncryption=10,}
