/// <summary>
/// Int-backed authentication mode options: Auth, AuthOnce and AuthOnceWss, numbered 0 to 2.
/// </summary>
public enum AuthModeOption:int{Auth=0,AuthOnce=1,AuthOnceWss=2,}
