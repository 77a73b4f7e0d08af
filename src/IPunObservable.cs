/// <summary>
/// Callback contract taking a PhotonStream and a PhotonMessageInfo in OnPhotonSerializeView.
/// </summary>
public interface IPunObservable{void OnPhotonSerializeView(PhotonStream stream,PhotonMessageInfo info);}
