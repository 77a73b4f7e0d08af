using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene switching for login, menu and match, plus the server endpoints.
/// </summary>
public class ConnectionCore : MonoBehaviour
{
    public string LoginURL = "http://sydario.example/login.php",
        RegisterURL = "http://sydario.example/register.php",
        CheckIMEI = "http://sydario.example/check_imei.php",
        SetUpdate = "http://sydario.example/updatePass.php",
        UpdateVer = "http://sydario.example/updateVer.php",
        UpdateCounter = "http://sydario.example/setTodaysCounter.php",
        PurchaseItem = "http://sydario.example/purchaseItem.php",
        GetPlayerInfo = "http://sydario.example/getPlayerInfo.php",
        SetNickname = "http://sydario.example/setNickname.php",
        SetWins = "http://sydario.example/setWins.php",
        SetCoins = "http://sydario.example/setCoins.php";


    public bool SuccessLogin;
    public Canvas SelectHeroCanvas;
    public GameObject LoadScreen;

    public void EnterRoom()
    {
        // The flag is consumed, so a second press cannot load the scene twice.
        if (SuccessLogin)
        {
            SuccessLogin = false;
            PhotonNetwork.offlineMode = true;
            PlayerPrefs.SetInt("Offline", 1);
            PhotonNetwork.JoinRandomRoom();
            PhotonNetwork.LoadLevel("mainMap");
        }
    }

    public void EnterMenu()
    {
        SuccessLogin = false;
        SceneManager.LoadScene("menuScene");

        // Disconnecting after LoadScene still runs this frame, because the load only takes effect
        // at the end of the frame.
        PhotonNetwork.Disconnect();
    }

    public void EnterMenuFromLogin()
    {
        if (SuccessLogin)
        {
            LoadScreen.SetActive(true);
            SuccessLogin = false;
            SceneManager.LoadScene("menuScene");
        }
    }

    public void Quit()
    {
        PhotonNetwork.Disconnect();
        Application.Quit();
    }
}
