/*
 * Syncs two integers through Photon's serialize callback: the writing side sends x then y, and the
 * reading side reads them back in the same order and logs each update.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class TestPhotonSerialize : Photon.MonoBehaviour
{
    public int x;
    public int y;

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            //send to stream
            stream.SendNext(x);
            stream.SendNext(y);
        }
        else
        {
            //recive from stream
            Debug.Log("Getting upd");

            // Reads must follow the write order; reading y first would swap the two values.
            x = (int)stream.ReceiveNext();
            y = (int)stream.ReceiveNext();
        }
    }
}
