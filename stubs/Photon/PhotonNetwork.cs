// Stand-in for the Photon PUN client and the Photon server (not Photon itself).
public static class PhotonNetwork
{
    public static bool connected { get; private set; }
    public static string playerName = "";
    public static int countOfPlayers { get { return connected ? 1 : 0; } }

    public static void Disconnect()
    {
        connected = false;
    }
}
